// Stand-in for the tester's log (LogManagement.LogHelper): one timestamped line on standard error.
using System;

namespace LogManagement
{
    public static class LogHelper
    {
        public static void WriteLog(string message)
        {
            Write("LOG", message);
        }

        public static void WriteError(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string kind, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, kind, message);
        }
    }
}
