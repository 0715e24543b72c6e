/*
 * Reflection-based copying of values into configuration objects, and flattening of hardware
 * descriptions into string maps. The ApplyDiffValue overloads write values onto matching
 * properties, converting each to the target type and logging failures instead of throwing.
 * ToDictionary and ToKeyValuePairs turn every non-null device section into entries keyed by the
 * section's and the property's Win32Value names.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using Serilog;
using TerminalService.Sdk.Attributes;
using TerminalService.Sdk.Models.Devices;

#endregion

namespace TerminalService.Sdk.Extensions;

public static class ObjectExtension
{
    /// <summary>
    /// Produces keys such as Win32.BIOS.Manufacturer from the class-level and property-level names.
    /// </summary>
    private static readonly string AttrKeyTemplate = "Win32.{0}.{1}";

    /// <summary>
    ///     Применяет разницу
    /// </summary>
    public static TConf ApplyDiffValue<TConf>(this TConf config, object? newConfig)
    {
        // Properties match only when names agree ignoring case and the types are identical, so an
        // int? source never updates an int target; null source values never overwrite.
        PropertyInfo[]? propertyInfo = null;
        try
        {
            propertyInfo = config?.GetType().GetProperties();
            var propertiesNewConfig = newConfig.GetType().GetProperties();
            foreach (var propertyInfoNew in propertiesNewConfig)
            {
                var propertyForChange = propertyInfo?.FirstOrDefault(prop =>
                    prop.PropertyType == propertyInfoNew.PropertyType &&
                    prop.Name.ToLower().Equals(propertyInfoNew.Name.ToLower()));
                if (propertyForChange is not null)
                {
                    var propertyType = Nullable.GetUnderlyingType(propertyInfoNew.PropertyType) ??
                                       propertyInfoNew.PropertyType;
                    var currentValue = propertyForChange?.GetValue(config);
                    var newValue = propertyInfoNew.GetValue(newConfig);
                    if (currentValue != newValue && newValue is not null)
                        propertyForChange?.SetValue(config, Convert.ChangeType(newValue, propertyType));
                }
            }

            return config;
        }
        catch (Exception e)
        {
            // A null newConfig or a failed conversion ends the loop here, and properties already
            // written keep their new values.
            Log.Information(e, "[{Method}] is failed: {ExMessage}", nameof(ApplyDiffValue), e.Message);
            return config;
        }
    }

    /// <summary>
    ///     Применяет разницу
    /// </summary>
    public static TConf ApplyDiffValue<TConf>(this TConf config, List<KeyValuePair<string, object?>> newValues)
    {
        try
        {
            // Each pair goes through its own error handling, so one bad key does not stop the
            // rest.
            foreach (var newValue in newValues) config.ApplyDiffValue(newValue);

            return config;
        }
        catch
        {
            return config;
        }
    }

    public static Dictionary<string, string> ToDictionary(this DeviceInformation obj)
    {
        var attrs = new Dictionary<string, string>();
        // Add rather than the indexer means a key repeated across sections would throw; the six
        // section types carry distinct names, so their keys differ.
        obj.GetType().GetProperties().ToList().ForEach(property =>
        {
            var value = property.GetValue(obj);
            if (value == null)
                return;
            if (value is BaseDeviceData baseDevice)
                foreach (var keyValuePair in baseDevice.ToDictionary())
                    attrs.Add(keyValuePair.Key, keyValuePair.Value);
        });

        return attrs;
    }

    public static List<KeyValuePair<string, string>> ToKeyValuePairs(this DeviceInformation obj)
    {
        var attrs = new List<KeyValuePair<string, string>>();
        // Same flattening as ToDictionary, but into a list, so a repeated key would be kept
        // instead of rejected.
        obj.GetType().GetProperties().ToList().ForEach(property =>
        {
            var value = property.GetValue(obj);
            if (value == null)
                return;
            if (value is BaseDeviceData baseDevice)
                foreach (var keyValuePair in baseDevice.ToDictionary())
                    attrs.Add(keyValuePair);
        });

        return attrs;
    }

    public static Dictionary<string, string> ToDictionary(this BaseDeviceData data)
    {
        var attrs = new Dictionary<string, string>();
        if (data == null)
            return attrs;

        var type = data.GetType();

        type.GetProperties().ToList().ForEach(property =>
        {
            var value = property.GetValue(data);
            if (value == null)
                return;
            // Example: OperatingSystemData.OperatingSystem gives the key
            // Win32.OperatingSystem.Caption; the indexer lets a later duplicate overwrite an
            // earlier one.
            attrs[string.Format(AttrKeyTemplate, type.GetAttrValueOrName(), property.GetAttrValueOrName())] =
                value.ToString();
        });

        return attrs;
    }

    private static TConf ApplyDiffValue<TConf>(
        this TConf config, KeyValuePair<string, object?> newValue)
    {
        try
        {
            // The key is compared ignoring case with the Win32Value name or else the property
            // name; the key caption with value Windows sets OperatingSystemData.OperatingSystem.
            var property = config?.GetType().GetProperties().FirstOrDefault(entity =>
                entity.GetAttrValueOrName().ToLower().Equals(newValue.Key.ToLower()));
            if (property != null)
            {
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Nullable targets convert to their underlying type, so the string 42 becomes the
                // int 42 for an int? property; a null value for a value type throws and is logged
                // below.
                property.SetValue(config, Convert.ChangeType(newValue.Value, propertyType));
            }

            return config;
        }
        catch (Exception e)
        {
            Log.Warning(e, "[{Method}] is failed for {Key}: {ExMessage}", nameof(ApplyDiffValue), newValue.Key, e.Message);
            return config;
        }
    }
}
