namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// The program's default logger factory, as SerilogFactory.SetDefaultFactory set it.
    /// </summary>
    public static class AppLogger
    {
        public static IAppLoggerFactory DefaultFactory => SerilogFactory.DefaultFactory;
    }
}
