/*
 * Helpers that prepare values for Sentry logging: they collapse an environment name to dev or
 * prod, copy a tag dictionary into Serilog Sentry options, and add terminal tags.
 */
using System.Collections.Generic;
using Plugin.Sdk.Models;
using Sentry;
using Sentry.Serilog;

namespace Plugin.Sdk.Helpers;

public static class LoggerHelpers
{
    public static string PrettifyEnvironment(string environment)
    {
        // Lowercasing makes the check case-insensitive, so "Development" and "DEV_Test" give
        // "dev", while "Release" or "staging" give "prod".
        environment = environment.ToLower();

        if (environment.Contains("dev"))
        {
            return "dev";
        }

        return "prod";
    }

    public static void AddDefaultTags(SentrySerilogOptions item, Dictionary<string, string> tags)
    {
        foreach (var keyValuePair in tags)
        {
            item.DefaultTags.Add(keyValuePair.Key, keyValuePair.Value);
        }
    }

    public static void AddIikoTags(Dictionary<string, string> tags, GeneralTerminalInfo terminalInfo)
    {
        tags.Add("TerminalId", terminalInfo.TerminalId.ToString());
        tags.Add("FrontVersion", terminalInfo.FrontVersion!);
    }
}
