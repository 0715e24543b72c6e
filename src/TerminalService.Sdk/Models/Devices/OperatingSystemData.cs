/*
 * Operating system details whose flattened keys use the Win32Value names, so the OperatingSystem
 * property appears as Win32.OperatingSystem.Caption and matches the key Caption in ApplyDiffValue;
 * the other attributes repeat the property names.
 */
using System.Management;
using TerminalService.Sdk.Attributes;
using TerminalService.Sdk.Extensions;

namespace TerminalService.Sdk.Models.Devices;

[Win32Value("OperatingSystem")]
public class OperatingSystemData : BaseDeviceData
{
    [Win32Value("Caption")]
    public string? OperatingSystem { get; set; }

    [Win32Value("Organization")]
    public string? Organization { get; set; }

    [Win32Value("BuildNumber")]
    public string? BuildNumber { get; set; }

    [Win32Value("RegisteredUser")]
    public string? RegisteredUser { get; set; }

    [Win32Value("SerialNumber")]
    public string? SerialNumber { get; set; }

    [Win32Value("Version")]
    public string? Version { get; set; }
}
