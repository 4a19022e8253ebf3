using System;
using System.Collections.Generic;
using System.Linq;

using ErrorHandler.Models;
using Diagnostics;
using Ins.GtPhy;


namespace HardwareAccess
{
    internal class RegisterAccessor
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ReadRegister(int handle, int address, out int value)
        {
            // -1 is what the caller sees when a non-SITE exception is reported, but a register can
            // also legitimately hold -1.
            value = -1;
            try
            {
                //单寄存器读，返回结果。注释:ReadSingleReg
                uint[] handles = { (uint)handle };
                uint[] counts = { 1 };
                uint[] addresses = { (uint)address };
                // The driver fills results by ref, so one slot must already exist for the single
                // value.
                List<uint> values = new List<uint>() { 0 };
                List<List<uint>> results = new List<List<uint>>() { values };
                GT.RegisterRead(handles, 1, addresses, counts, ref results);
                // The unsigned register value is cast to int, so values of 0x80000000 and above
                // come back negative.
                value = (int)results[0][0];
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteRegister(int handle, int address, int value)
        {
            try
            {
                //单寄存器写。注释:WriteSingleReg
                uint[] handles = { (uint)handle };
                uint[] addresses = { (uint)address };
                uint[] counts = { 1 };
                List<uint> values = new List<uint>() { (uint)value };
                List<List<uint>> data = new List<List<uint>>() { values };

                // The handle count matches the one-element arrays, so exactly one register on one
                // handle is written.
                GT.RegisterWrite(handles, (uint)handles.Count(), addresses, counts, data);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Writes the same value to the same address on each listed card, one driver call per card.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteRegisters(List<uint> handles, uint address, int value)
        {
            try
            {
                //单寄存器写。注释:WriteSingleReg
                for (int i = 0; i < handles.Count; i++)
                {
                    uint[] handleList = { handles[i] };
                    uint[] counts = { 1 };
                    uint[] addresses = { address };
                    // Negative values are cast to their unsigned bit pattern. For example, -1 is
                    // written as 0xFFFFFFFF.
                    List<uint> values = new List<uint>() { (uint)value };
                    List<List<uint>> data = new List<List<uint>>() { values };
                    GT.RegisterWrite(handleList, 1, addresses, counts, data);
                }
            }
            catch (SITEException)
            {
                // A SITEException stops the loop, so handles after the failing one are not written.
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }//try-catch
        }//public
    }
}
