namespace UIApplication.Models.BrarozoLogger
{
    /// <summary>
    /// Levels the --log-level= argument accepts by name; BrarozoLoggerConfig maps each to NLog.
    /// </summary>
    public enum BRAROZOLogLevel
    {
        Info,
        Debug,
        Trace
    }
}
