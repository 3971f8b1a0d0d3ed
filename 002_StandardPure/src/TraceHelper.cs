/*
 * Forwards exception, info, popup and trace-history calls to handler delegates held in static
 * fields, which SetupMethods installs for the whole process. Before setup, or for any handler left
 * null, calls do nothing and the bool-returning ones yield false.
 */
using System;

namespace StandardPure
{
    public class TraceHelper
    {
        static Func<object, Type, bool, bool, bool> _MethodEx;
        static Action<object, Type> _MethodInfo;
        static Func<object, bool, bool> _MethodShowExceptionPopup;
        static Action<object> _MethodAppendTraceHistory;

        public static bool Ex(object exOrMsg, Type caller, bool showMsg = false, bool showDoNotShowAgain = false)
        {
            // The handler's bool result is passed through, and a missing handler makes the result
            // false rather than throwing.
            return _MethodEx?.Invoke(exOrMsg, caller, showMsg, showDoNotShowAgain) ?? false;
        }
        public static void Info(object exOrMsg, Type caller)
        {
            _MethodInfo?.Invoke(exOrMsg, caller);
        }
        public static bool ShowExceptionPopup(object exOrMsg, bool showDoNotShowAgain = false)
        {
            return _MethodShowExceptionPopup?.Invoke(exOrMsg, showDoNotShowAgain) ?? false;
        }

        /// <summary>Just Append to Trace History</summary>
        public static void AppendTraceHistory(object exOrMsg)
        {
            _MethodAppendTraceHistory?.Invoke(exOrMsg);
        }

        /// <summary>Configure TraceHelper to use custom methods that handle the trace events.</summary>
        public static void SetupMethods(Func<object, Type, bool, bool, bool> methodToHandleException, Action<object, Type> methodToHandleInfo, Func<object, bool, bool> methodToShowExceptionPopup = null, Action<object> methodToAppendTraceHistory = null)
        {
            // Every field is overwritten on each call, so omitting the optional arguments clears
            // any popup or history handler installed earlier.
            _MethodEx = methodToHandleException;
            _MethodInfo = methodToHandleInfo;
            _MethodShowExceptionPopup = methodToShowExceptionPopup;
            _MethodAppendTraceHistory = methodToAppendTraceHistory;
        }
    }
}
