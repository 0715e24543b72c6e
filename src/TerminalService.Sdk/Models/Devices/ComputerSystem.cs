/*
 * Computer system details held as strings, total physical memory included; flattened keys start
 * with Win32.ComputerSystem.
 */
using TerminalService.Sdk.Attributes;

namespace TerminalService.Sdk.Models.Devices;

[Win32Value("ComputerSystem")]
public class ComputerSystem : BaseDeviceData
{
    public string? Domain { get; set; }

    public string? Manufacturer { get; set; }

    public string? Model { get; set; }

    public string? Name { get; set; }

    public string? PrimaryOwnerName { get; set; }

    public string? TotalPhysicalMemory { get; set; }
}
