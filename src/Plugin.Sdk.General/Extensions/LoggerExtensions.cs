using Serilog;

namespace Plugin.Sdk.Extensions
{
    public static class LoggerExtensions
    {
        /// <summary>
        /// Exclude from Sentry logger
        /// </summary>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static ILogger WithoutSentry(this ILogger logger)
        {
            // Returns a new context logger whose events carry ExcludeFromSentry = true. The
            // original logger is unchanged.
            return logger.ForContext("ExcludeFromSentry", true);
        }
    }
}
