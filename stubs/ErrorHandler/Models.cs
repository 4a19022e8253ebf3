// Stand-in for the tester framework's error models (ErrorHandler.Models): the exception type that
// the driver lets pass to the test program, and the looked-up behaviour of an error or alarm code.
using System;

namespace ErrorHandler.Models
{
    /// <summary>
    /// The tester's exception; a report whose code raises ends in one.
    /// </summary>
    public class SITEException : Exception
    {
        public SITEException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// What the tester does with an error code: 0 drop, ErrorBehavior.Log or ErrorBehavior.Raise.
    /// </summary>
    public class ErrorInfo
    {
        public uint Code;
        public int Behavior;
    }

    public class AlarmInfo
    {
        public uint Code;
        public int Behavior;
    }

    public static class ErrorBehavior
    {
        public const int Log = 1;
        public const int Raise = 2;
    }
}
