/*
 * Forwards debug text to Trace.WriteLine, so it reaches whichever trace listeners are registered.
 */
using System.Diagnostics;

namespace Common.Log
{
    public static class LogUtility
    {
        public static void Debug(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
