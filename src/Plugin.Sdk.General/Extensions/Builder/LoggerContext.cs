using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Plugin.Sdk.Helpers;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace Plugin.Sdk.Extensions.Builder;

/// <summary>
/// Provides extension methods for setting up logging and error handling for a plugin with Autofac container.
/// </summary>
public static class LoggerContext
{
    /// <summary>
    /// Extension method for setting up logging and error handling for a plugin with Autofac container.
    /// </summary>
    /// <remarks>
    /// You can create/customize logger configuration based on the available services.
    /// <para>Example: you could use debug/release techniques to configure logging and error reporting in different environments.
    /// debug-env -> log each information to the Notepad;
    /// release-env -> log errors to the Sentry, with tags and only errors logging;
    /// </para>
    /// </remarks>
    /// <param name="builder">The Autofac container builder.</param>
    /// <param name="configuration">Logger configuration object</param>
    /// <param name="getTags">The dictionary of additional string tags for sending to the Sentry</param>
    /// <param name="onError">Actions for handling errors that have occurred</param>
    /// <param name="onWarning">Actions for handling warnings that have occurred</param>
    /// <param name="onInformation">Actions for handling information that have occurred</param>
    /// <param name="onVerbose">Actions for handling verbose information that have occurred</param>
    /// <param name="onDebug">Actions for handling debug messages that have occurred</param>
    /// <param name="onFatal">Actions for handling fatal messages that have occurred if application will be closed with any fatal</param>
    public static ContainerBuilder AddLogger(this ContainerBuilder builder,
        Func<LoggerConfiguration> configuration,
        Func<IComponentContext, Dictionary<string, string>> getTags,
        Action<string, Exception> onError,
        Action<string> onWarning,
        Action<string> onInformation,
        Action<string> onVerbose,
        Action<string> onDebug,
        Action<string> onFatal)
    {
        // One Logger for the whole container; getTags is invoked once, when that singleton is
        // first built.
        builder.Register(context => ConfigurationLogger(context, configuration, getTags.Invoke(context), onError,
                onWarning, onInformation, onVerbose, onDebug, onFatal))
            .AsSelf().SingleInstance();

        // No lifetime is set, so each resolve of ILogger builds a new ContextLogger over the
        // shared Logger, each with its own id.
        builder.Register((context, p) =>
            {
                var logger = context.Resolve<Logger>();

                // Guid format "N" gives 32 hex digits without hyphens; the first 6 are kept, so a
                // guid starting 3f2a9c... yields the id "3f2a9c".
                var componentId = string.Join(string.Empty, Guid.NewGuid().ToString("N").Take(6));
                return new ContextLogger(logger, typeof(object), componentId);
            })
            .As<ILogger>();

        return builder;
    }

    /// <summary>
    /// The configuration of logger. For this logger should be used Autofac Container.
    /// </summary>
    /// <param name="context">The resolve Autofac context.</param>
    /// <param name="configuration">The configuration object for logger.</param>
    /// <param name="tags">The dictionary of additional string tags for sending to the Sentry.</param>
    /// <param name="onError">Actions for handling errors that have occurred</param>
    /// <param name="onWarning">Actions for handling warnings that have occurred</param>
    /// <param name="onInformation">Actions for handling information that have occurred</param>
    /// <param name="onVerbose">Actions for handling verbose information that have occurred</param>
    /// <param name="onDebug">Actions for handling debug messages that have occurred</param>
    /// <param name="onFatal">Actions for handling fatal messages that have occurred if application will be closed with any fatal</param>
    /// <returns>Logger.</returns>
    private static Logger ConfigurationLogger(IComponentContext context, Func<LoggerConfiguration> configuration, Dictionary<string, string> tags,
        Action<string, Exception> onError,
        Action<string> onWarning,
        Action<string> onInformation,
        Action<string> onVerbose,
        Action<string> onDebug,
        Action<string> onFatal)
    {
        var constantsService = context.Resolve<IGeneralConstantsService>();
        var terminalInfo = context.Resolve<GeneralTerminalInfo>();
            
        // Runs before the Sentry options are built, because the same tags dictionary is then
        // passed to AddDefaultTags.
        LoggerHelpers.AddIikoTags(tags, terminalInfo);
        
        // The Sentry sink sits in a sub-logger so that its ExcludeFromSentry filter drops events
        // only there, while the custom sink still gets them. The root minimum is set to Verbose
        // because Serilog defaults to Information, which would stop Verbose and Debug from
        // reaching either sink.
        return configuration()
            .WriteTo.Logger(sentryLogger =>
            {
                sentryLogger.WriteTo.Sentry(item =>
                {
                    item.Dsn = constantsService.SentryDsn;
                    item.SendDefaultPii = true;
                    item.StackTraceMode = Sentry.StackTraceMode.Enhanced;
                    item.MaxBreadcrumbs = 150;
                    item.Environment = LoggerHelpers.PrettifyEnvironment(constantsService.ReleaseType);
                    item.Release = constantsService.ReleaseVersion;
                    item.MinimumBreadcrumbLevel = LogEventLevel.Verbose;
                    // Warnings and above are sent as events; every level down to Verbose is kept
                    // only as a breadcrumb, at most 150 of them.
                    item.MinimumEventLevel = LogEventLevel.Warning;
                    LoggerHelpers.AddDefaultTags(item, tags);
                }).Filter.ByExcluding(e => e.Properties.ContainsKey("ExcludeFromSentry"));
            })
            .WriteTo.CustomSink(onError, onWarning, onInformation, onVerbose, onDebug, onFatal)
            .MinimumLevel.Verbose()
            .CreateLogger();
    }
}
