/*
 * Implements the DPS initialize interface by forwarding Close, Init and InitGtPhy each straight to
 * the matching static DPSInit call.
 */
using Teldetra.Dps;
using Ins.DriverSupportUtilities.IDps;
using System.Runtime.CompilerServices;

namespace Teldetra
{
	public class Dps8InitPI : IDpsInitialize
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close()
		{
			DPSInit.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Init()
		{
			DPSInit.Init();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InitGtPhy()
		{
			DPSInit.InitGtPhy();
		}
	}
}
