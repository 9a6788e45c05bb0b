using DriveV4.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZLogger;
using ZLogger.Providers;

namespace DriveV4.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Logs through ZLogger into one file a day in logFolder (e.g. 2026-12-13_000.log, a new number
    /// past 10 MB), and to Trace. LogFilterService decides the level (Debug when verbose, else
    /// Information) and can be switched while the app runs. Registers ILoggerFactory, ILogger&lt;T&gt;
    /// and LogFilterService.
    /// </summary>
    public static IServiceCollection AddLoggingService(this IServiceCollection services, string logFolder, bool verbose)
    {
        var logFilterService = new LogFilterService(verbose);
        services.AddSingleton(logFilterService);

        services.AddLogging(logging =>
        {
            logging.ClearProviders();
            logging.SetMinimumLevel(LogLevel.Trace);
            logging.AddFilter((_, _, level) => logFilterService.Filter(level));
            logging.AddZLoggerRollingFile(options =>
            {
                options.FilePathSelector = (timestamp, sequenceNumber) => Path.Combine(logFolder, $"{timestamp.ToLocalTime():yyyy-MM-dd}_{sequenceNumber:000}.log");
                options.RollingInterval = RollingInterval.Day;
                options.RollingSizeKB = 10 * 1024;
                options.UsePlainTextFormatter(formatter =>
                    formatter.SetPrefixFormatter($"{0:yyyy-MM-dd HH:mm:ss.fff} [{1:short}] ", (in MessageTemplate template, in LogInfo info) => template.Format(info.Timestamp, info.LogLevel)));
            });
            logging.AddZLoggerLogProcessor(options => new VisualStudioLogProcessor(options));
        });

        return services;
    }
}
