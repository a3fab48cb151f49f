/*
 * Handles failed checks. Each failure is logged with a stack trace and may break into an attached
 * debugger. With no debugger attached it may also send an alert mail and throw, as the two static
 * flags decide. Assert exists only in DEBUG builds. Verify and VerifyFails run in every build and
 * return whether the condition held, so callers can branch on the result.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace SolvoVia.Common
{
	public static class AlpDebug
	{
		/// <summary>
		/// When true, a failure with no debugger attached throws VerifyFailedException after the
		/// log and mail.
		/// </summary>
		public static bool throwOnAssertionFailure = false;
		public static bool verifyAlertEnabled = true;

		public class VerifyFailedException : Exception
		{
			public VerifyFailedException(string message) : base(message)
			{
			}
		}

		[DebuggerHidden]
		static void OnAssertionFailed(Callstack callstack, string message)
		{
			// Shown callers pass null, so the stack is captured here, inside the failure handler.
			callstack = callstack ?? new Callstack();

			Logger.AssertFailed(message + "\n" + Platform.GetStackTrace());
			Break();
			// With a debugger attached, the failure stops at the break, and no mail is sent and
			// nothing is thrown.
			if (IsDebuggerAttached)
			{
				return;
			}

			if (verifyAlertEnabled)
			{
				var callstackArray = callstack.callstack;
				// Takes the innermost kept frame and uses the regexes to cut it to "at Method in"
				// plus "File.cs:line N" for a short mail subject.
				var failSource = callstackArray.Any() ? callstackArray.First() : "";
				var failSourceSmall = string.IsNullOrEmpty(failSource) ? "" : Regex.Match(failSource, "at .*? in") + " " + Regex.Match(failSource, "\\w+\\.cs:line \\d+");
				var fatalErrorStr = "\n" + message + "\n" + Platform.GetStackTrace();
				Logger.SendMail(null, "Assertion failed " + failSourceSmall + " {0}", fatalErrorStr);
			}

			if (throwOnAssertionFailure)
			{
				throw new VerifyFailedException("Assertion failed: " + message);
			}
		}

		public class Callstack
		{
			public readonly ImmutableArray<string> callstack;
			public Callstack()
			{
				// Keeps only frames that have a file and line under a backend source folder. It
				// drops the platform implementation and this class's own failure frames, so the
				// first entry is the caller's code.
				callstack = Platform.GetStackTrace().ToStringOrDefault(Environment.NewLine).Split('\n')
					.Where(n => (n.Contains("\\backend\\") || n.Contains("/backend/")) &&
								n.Contains(".cs:line ") &&
								!n.Contains("JallatiaPlatform.Common.PlatformImplementation") &&
								!n.Contains("SolvoVia.Common.AlpDebug.OnAssertionFailed") &&
								!n.Contains("SolvoVia.Common.AlpDebug.Verify")
					).ToImmutableArray();
			}
		}

		/// <summary>
		/// Conditional("DEBUG") removes calls from other builds, so the condition and arguments are
		/// not evaluated there. Format is applied only when args are given, so braces in a message
		/// with no args stay as written.
		/// </summary>
		[DebuggerHidden]
		[AssertionMethod, StringFormatMethod("format")]
		[Conditional("DEBUG")]
		public static void Assert([AssertionCondition(AssertionConditionType.IS_TRUE)] bool valid, string format = "", params object[] args)
		{
			if (!valid)
			{
				var message = args != null && args.Any() ? string.Format(format, args) : format;
				OnAssertionFailed(null, message);
			}
		}

		[DebuggerHidden, AssertionMethod]
		public static bool VerifyFails([AssertionCondition(AssertionConditionType.IS_TRUE)] bool isValid, string message = null)
		{
			return !Verify(isValid, message);
		}

		[DebuggerHidden, AssertionMethod]
		public static bool VerifyFails([AssertionCondition(AssertionConditionType.IS_TRUE)] bool isValid, [InstantHandle]Expression<Func<bool>> validExpression, Expression<Func<string>> message = null)
		{
			return !Verify(isValid, validExpression, message);
		}
	    
		[DebuggerHidden]
		public static bool isDebug
		{
			get
			{
				return false;
			}
		}

	    
		[DebuggerHidden, AssertionMethod]
		public static bool Verify([AssertionCondition(AssertionConditionType.IS_TRUE)] bool isValid, string message = null)
		{
			if (isValid)
			{
				return true;
			}

			OnAssertionFailed(null, message);
			return false;
		}

		/// <summary>
		/// The expressions become text only on failure: the message's text comes first, then a
		/// newline, then the condition's text.
		/// </summary>
		[DebuggerHidden]
		[AssertionMethod]
		public static bool Verify([AssertionCondition(AssertionConditionType.IS_TRUE)] bool isValid, [InstantHandle] Expression<Func<bool>> validExpression, Expression<Func<string>> message = null)
		{
			if (isValid)
			{
				return true;
			}
            
			var validExpr = ExpressionToString.ToString(validExpression);
			OnAssertionFailed(null, ExtensionMethods.Append(ExpressionToString.ToString(message), "\n", validExpr));
			return false;
		}
	    
		
		[DebuggerHidden]
		public static void Break(bool condition = true)
		{
			if (condition)
			{
				// isDebug is always false, so this breaks only with a debugger attached and
				// otherwise logs that the request was ignored.
				if (isDebug || IsDebuggerAttached)
				{
					Debugger.Break();
				}
				else
				{
					Logger.Info("Break request ignored because this is a release build");
				}
			}
		}

		[DebuggerHidden]
		public static bool IsDebuggerAttached => Debugger.IsAttached;
	}
}
