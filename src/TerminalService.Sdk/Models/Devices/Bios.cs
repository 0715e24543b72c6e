/*
 * BIOS details held as strings; the class-level Win32Value name makes flattened keys start with
 * Win32.BIOS.
 */
#region using

using TerminalService.Sdk.Attributes;

#endregion

namespace TerminalService.Sdk.Models.Devices;

[Win32Value("BIOS")]
public class Bios : BaseDeviceData
{
    public string? SMBIOSBIOSVersion { get; set; }

    public string? Manufacturer { get; set; }

    public string? Name { get; set; }

    public string? SerialNumber { get; set; }

    public string? Version { get; set; }
}
