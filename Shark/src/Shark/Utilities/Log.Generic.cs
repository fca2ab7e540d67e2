/*
 * Gives each owner type T a short logging front end that forwards to Log.Write with T as the owner
 * and a stack-skip count.
 */
using System;

namespace Shark.Utilities
{
    public static class Log<T>
    {
        private static Type Type = typeof(T);

        public static void Information(params string[] messages)
        {
            // Passing 1 makes Log.Write read StackFrame(2): frame 0 is Write, frame 1 is this
            // method, frame 2 is its caller.
            Log.Write(Type, LogType.Information, 1, messages);
        }

        public static void Information(int skipTrace, params string[] messages)
        {
            // The caller's skipTrace gets one added for this wrapper's own frame, so passing 0
            // behaves like the overload without a count.
            Log.Write(Type, LogType.Information, skipTrace + 1, messages);
        }

        public static void Warning(params string[] messages)
        {
            Log.Write(Type, LogType.Warning, 1, messages);
        }

        public static void Warning(int skipTrace, params string[] messages)
        {
            Log.Write(Type, LogType.Warning, skipTrace + 1, messages);
        }

        public static void Error(params string[] messages)
        {
            Log.Write(Type, LogType.Error, 1, messages);
        }

        public static void Error(int skipTrace, params string[] messages)
        {
            Log.Write(Type, LogType.Error, skipTrace + 1, messages);
        }
    }
}
