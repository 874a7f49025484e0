namespace EvsaLix.Extensions.Diagnostics
{
    /// <summary>
    /// Writes a line to the trace listeners that the program's .config file sets up.
    /// </summary>
    public static class Log
    {
        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
