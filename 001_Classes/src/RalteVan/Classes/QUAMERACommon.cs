/*
 * Small shared helpers: shutting the machine down, choosing one of two values by a condition, a CR
 * LF line break and a blocking sleep.
 */
using System;


namespace QUAMERA
{
    public static class QUAMERACommon
    {
        public static void shutdownWindows()
        {
            // Starts the shutdown command with /s /t 0, asking Windows to power off with no delay;
            // it does not wait for the process to end.
            System.Diagnostics.Process.Start("shutdown", "/s /t 0");
        }
    }

    public static class QUAMERAFunctions
    {
        public static string IfThen(bool check, string valueTrue, string valueFalse)
        {
            if (check) return valueTrue; else return valueFalse;

        }
        public static int IfThen(bool check, int valueTrue, int valueFalse)
        {
            if (check) return valueTrue; else return valueFalse;

        }
        public static System.Object IfThen(bool check, Object valueTrue, Object valueFalse)
        {
            if (check) return valueTrue; else return valueFalse;

        }
        public static string newLine()
        {
            return "\r\n";
        }
        public static void attendre_ms(int ms)
        {
            System.Threading.Thread.Sleep(ms);
        }

    }
}
