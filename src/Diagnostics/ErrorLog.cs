/*
 * Turns typed error reports into numbered error codes and hands them to the error service. Callers
 * use ErrorLog's static methods, and each one forwards to the one shared ErrorReporter. The
 * reporter picks a fixed code for each report shape, asks ErrorAgent.GetErrorInfo for that code's
 * entry, and passes the entry, the argument list and any exception to ErrorService.ThrowError, or
 * to ThrowInternalError for stack traces. Overloads without an exception pass null along. Every
 * method is marked NoInlining, so each one keeps its own frame in a stack trace.
 */
using System;

using ErrorHandler.MyServices;
using ErrorHandler.Models;

namespace Diagnostics {
	using System;
	using System.Text;
	/// <summary>
	/// Static facade over one shared ErrorReporter. Each overload forwards its arguments unchanged,
	/// so the error code chosen depends only on which overload the caller picks.
	/// </summary>
	internal class ErrorLog {
		/// <summary>
		/// Created once when the class is first touched and shared by every caller. Initialize does
		/// no setup of its own.
		/// </summary>
		private static ErrorLog.ErrorReporter reporter = new ErrorLog.ErrorReporter();
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void Initialize() {
		}

		/// <summary>
		/// Both pair overloads end at the same code. The exception only travels along with the two
		/// strings and never changes which entry GetErrorInfo returns.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportStringPair(string first, string second) {
			ErrorLog.reporter.ReportStringPair(first, second);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportStringPair(string first, string second, System.Exception ex) {
			ErrorLog.reporter.ReportStringPair(first, second, ex);
		}

		/// <summary>
		/// Unlike the Report wrappers, the Raise wrappers call internal, non-virtual reporter
		/// methods, so a subclass of ErrorReporter cannot change what they do.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseFourStrings(string first, string second, string third, string fourth) {
			ErrorLog.reporter.RaiseFourStrings(first, second, third, fourth);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseFourStringsWithException(string first, string second, string third, string fourth, System.Exception ex) {
			ErrorLog.reporter.RaiseFourStringsWithException(first, second, third, fourth, ex);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseThreeStrings(string first, string second, string third) {
			ErrorLog.reporter.RaiseThreeStrings(first, second, third);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseThreeStringsWithException(string first, string second, string third, System.Exception ex) {
			ErrorLog.reporter.RaiseThreeStringsWithException(first, second, third, ex);
		}

		/// <summary>
		/// ReportSingle("text") gives an argument list of exactly one string. The exception
		/// overload adds nothing to that list.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportSingle(string text) {
			ErrorLog.reporter.ReportSingle(text);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportSingle(string text, System.Exception ex) {
			ErrorLog.reporter.ReportSingle(text, ex);
		}

		/// <summary>
		/// ReportMeasurement("A", "B", 3.4, "C", 3.0, 3.3) builds the argument list A, B, 3.4, C,
		/// 3.0, 3.3, in parameter order, with the three doubles boxed.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportMeasurement(string first, string second, double value, string third, double limit1, double limit2) {
			// Calls the reporter's exception overload with null rather than its six-parameter
			// form. Both end at the same code.
			ErrorLog.reporter.ReportMeasurement(first, second, value, third, limit1, limit2, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportMeasurement(string first, string second, double value, string third, double limit1, double limit2, System.Exception ex) {
			ErrorLog.reporter.ReportMeasurement(first, second, value, third, limit1, limit2, ex);
		}

		/// <summary>
		/// As with ReportMeasurement, the form without an exception passes null straight to the
		/// reporter's exception overload.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportFourStrings(string first, string second, string third, string fourth) {
			ErrorLog.reporter.ReportFourStrings(first, second, third, fourth, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportFourStrings(string first, string second, string third, string fourth, System.Exception ex) {
			ErrorLog.reporter.ReportFourStrings(first, second, third, fourth, ex);
		}

		/// <summary>
		/// Sends no arguments, only the exception (null here), so the entry receives an empty
		/// argument list.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportException() {
			ErrorLog.reporter.ReportException(null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportException(System.Exception ex) {
			ErrorLog.reporter.ReportException(ex);
		}

		/// <summary>
		/// index is boxed as an int and sits second in the argument list, between first and second.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportIndexed(string first, int index, string second, string third) {
			ErrorLog.reporter.ReportIndexed(first, index, second, third, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportIndexed(string first, int index, string second, string third, System.Exception ex) {
			ErrorLog.reporter.ReportIndexed(first, index, second, third, ex);
		}

		/// <summary>
		/// The two-string Raise wrappers pass their strings in the same order as ReportStringPair,
		/// but under a different code.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseTwoStrings(string first, string second) {
			ErrorLog.reporter.RaiseTwoStrings(first, second);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void RaiseTwoStringsWithException(string first, string second, System.Exception ex) {
			ErrorLog.reporter.RaiseTwoStringsWithException(first, second, ex);
		}

		/// <summary>
		/// Each call captures a fresh trace. The call into the reporter happens after capture, so
		/// the reporter's own frames never appear in it.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportStackTrace() {
			// Skipping one frame leaves this method out of the trace, so the trace starts at the
			// caller. Passing true asks for file and line details where symbols exist.
			string callstack = new System.Diagnostics.StackTrace(1, true).ToString().Trim();
			// DateTime.Now.ToString() uses the current culture, so the format of the time text
			// depends on the machine's settings.
			string time = System.DateTime.Now.ToString();
			ErrorLog.reporter.ReportStackTrace(callstack, time, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public static void ReportStackTrace(System.Exception ex) {
			// Same frame skip as the overload above, so the trace starts at the code that caught
			// the exception.
			string callstack = new System.Diagnostics.StackTrace(1, true).ToString().Trim();
			string time = System.DateTime.Now.ToString();
			ErrorLog.reporter.ReportStackTrace(callstack, time, ex);
		}

		/// <summary>
		/// Maps each report shape to a fixed numeric code that ErrorAgent.GetErrorInfo looks up.
		/// The numbers are keys into that lookup, so changing one changes which entry is used.
		/// </summary>
		public class ErrorReporter : ErrorAgent {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public ErrorReporter() {
			}

			/// <summary>
			/// args is the params array built from the caller's values. With none, as from
			/// ReportException, it is an empty array, not null.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			protected internal void RaiseError(uint errorcode, System.Exception __ex, params object[] args) {
				// When the looked-up Behavior is 0, the call returns silently. Callers must not
				// assume every report reaches ErrorService or throws.
				ErrorInfo info = ErrorAgent.GetErrorInfo(errorcode);
				if (info.Behavior != 0)
					ErrorService.ThrowError(info, args, __ex);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			protected internal void RaiseInternalError(uint errorcode, System.Exception __ex, params object[] args) {
				// Same Behavior gate as RaiseError, but it goes to the internal-error path. Only
				// the stack-trace reports use this path.
				ErrorInfo info = ErrorAgent.GetErrorInfo(errorcode);
				if (info.Behavior != 0)
					ErrorService.ThrowInternalError(info, args, __ex);
			}

			/// <summary>
			/// These methods are virtual, and each shorter overload calls the exception overload
			/// through this. Overriding only the exception overload therefore also changes what the
			/// shorter one does.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportStringPair(string first, string second) {
				this.ReportStringPair(first, second, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportStringPair(string first, string second, System.Exception ex) {
				// The two strings go in as first and then second. Swapping them changes which
				// value the looked-up entry sees in each place.
				this.RaiseError(0xC0000007u, ex, first, second);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportSingle(string text) {
				this.ReportSingle(text, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportSingle(string text, System.Exception ex) {
				// One string under its own code. The static ReportSingle overloads are the only
				// callers shown.
				this.RaiseError(0xC0000002u, ex, text);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportMeasurement(string first, string second, double value, string third, double limit1, double limit2) {
				this.ReportMeasurement(first, second, value, third, limit1, limit2, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportMeasurement(string first, string second, double value, string third, double limit1, double limit2, System.Exception ex) {
				// value, limit1 and limit2 are boxed doubles placed between the strings in
				// parameter order, so the entry sees six arguments of mixed types.
				this.RaiseError(0xC0000003u, ex, first, second, value, third, limit1, limit2);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportFourStrings(string first, string second, string third, string fourth) {
				this.ReportFourStrings(first, second, third, fourth, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportFourStrings(string first, string second, string third, string fourth, System.Exception ex) {
				// Four strings in parameter order. The internal four-string Raise shape uses a
				// different code, so the two shapes do not reach the same entry.
				this.RaiseError(0xC0000004u, ex, first, second, third, fourth);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportException() {
				this.ReportException(null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportException(System.Exception ex) {
				// With the empty params list and ex possibly null, only the code itself may reach
				// ErrorService.
				this.RaiseError(0xC0000005u, ex);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportIndexed(string first, int index, string second, string third) {
				this.ReportIndexed(first, index, second, third, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportIndexed(string first, int index, string second, string third, System.Exception ex) {
				// This code is also used by RaiseFourStringsWithException, so both shapes resolve
				// to the same entry. Here the index is passed as an int inside the argument list,
				// not as a string.
				this.RaiseError(0xC0000006u, ex, first, index, second, third);
			}

			/// <summary>
			/// The static ErrorLog.ReportStackTrace overloads call the three-parameter form
			/// directly, so this overload is reached only by code that calls the reporter itself.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportStackTrace(string callstack, string time) {
				this.ReportStackTrace(callstack, time, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			public virtual void ReportStackTrace(string callstack, string time, System.Exception ex) {
				// The argument order is callstack, then time. The entry this code selects receives
				// them in that order.
				this.RaiseInternalError(0xC0000001u, ex, callstack, time);
			}

			/// <summary>
			/// Internal and not virtual, unlike the Report methods, so these shapes cannot be
			/// overridden.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal void RaiseFourStrings(string first, string second, string third, string fourth) {
				this.RaiseFourStringsWithException(first, second, third, fourth, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal void RaiseFourStringsWithException(string first, string second, string third, string fourth, System.Exception ex) {
				// Shares its code with ReportIndexed, but the second argument is a string, not an
				// int.
				this.RaiseError(0xC0000006u, ex, first, second, third, fourth);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal void RaiseThreeStrings(string first, string second, string third) {
				this.RaiseThreeStringsWithException(first, second, third, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal void RaiseThreeStringsWithException(string first, string second, string third, System.Exception ex) {
				// Three strings in order, under a code that no other report shape in this class
				// uses.
				this.RaiseError(0xC0000009u, ex, first, second, third);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal void RaiseTwoStrings(string first, string second) {
				this.RaiseTwoStringsWithException(first, second, null);
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal void RaiseTwoStringsWithException(string first, string second, System.Exception ex) {
				// Two strings in order, under a code that no other report shape in this class
				// uses.
				this.RaiseError(0xC000000Bu, ex, first, second);
			}
		}
	}
}
