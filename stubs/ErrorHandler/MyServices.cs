// Stand-in for the tester framework's error and alarm services (ErrorHandler.MyServices). The
// codes of ErrorLog's Raise... reports raise a SITEException carrying the report's text; every
// other code, and every alarm, is written to the log.
using System;
using System.Linq;
using ErrorHandler.Models;
using LogManagement;

namespace ErrorHandler.MyServices
{
    public class ErrorAgent
    {
        private static readonly uint[] RaisingCodes = { 0xC0000009u, 0xC000000Bu };

        public static ErrorInfo GetErrorInfo(uint errorcode)
        {
            return new ErrorInfo
            {
                Code = errorcode,
                Behavior = RaisingCodes.Contains(errorcode) ? ErrorBehavior.Raise : ErrorBehavior.Log
            };
        }
    }

    public class AlarmAgent
    {
        public static AlarmInfo GetAlarmInfo(uint alarmcode)
        {
            return new AlarmInfo { Code = alarmcode, Behavior = ErrorBehavior.Log };
        }
    }

    public static class ErrorService
    {
        public static void ThrowError(ErrorInfo info, object[] args, Exception ex)
        {
            string text = Describe(info.Code, args, ex);
            if (info.Behavior == ErrorBehavior.Raise)
            {
                throw new SITEException(text, ex);
            }
            LogHelper.WriteError(text);
        }

        public static void ThrowInternalError(ErrorInfo info, object[] args, Exception ex)
        {
            LogHelper.WriteError(Describe(info.Code, args, ex));
        }

        internal static string Describe(uint code, object[] args, Exception ex)
        {
            string text = string.Format("0x{0:X8} {1}", code, string.Join(" : ", args ?? new object[0]));
            return ex == null ? text : text + " : " + ex;
        }
    }

    public static class AlarmService
    {
        public static void SendAlarm(AlarmInfo info, object[] args)
        {
            LogHelper.WriteError("ALARM " + ErrorService.Describe(info.Code, args, null));
        }
    }
}
