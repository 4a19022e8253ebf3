/*
 * Raises one fixed alarm code with two strings: RaiseAlarm passes them to a shared static
 * AlarmReporter, which looks up the code's AlarmInfo and forwards the strings to AlarmService.
 */
using ErrorHandler.MyServices;
using ErrorHandler.Models;

namespace AlarmReporting {
	using System;
	using System.Text;
	internal class AlarmLog {
		private static AlarmLog.AlarmReporter reporter = new AlarmLog.AlarmReporter();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseAlarm(string first, string second) {
			AlarmLog.reporter.ProcessAlarm(0xC000000Au, first, second);
		}

		public class AlarmReporter : AlarmAgent {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public AlarmReporter() {
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			protected internal void ProcessAlarm(uint alarmcode, params object[] args) {
				AlarmInfo info = AlarmAgent.GetAlarmInfo(alarmcode);
				// A Behavior of zero drops the alarm; otherwise the strings go on in the order
				// given.
				if (info.Behavior != 0)
					AlarmService.SendAlarm(info, args);
			}
		}
	}
}
