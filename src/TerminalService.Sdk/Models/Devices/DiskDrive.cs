/*
 * Disk drive details, all as strings even for size and partitions; flattened keys start with
 * Win32.DiskDrive.
 */
using TerminalService.Sdk.Attributes;

namespace TerminalService.Sdk.Models.Devices;

[Win32Value("DiskDrive")]
public class DiskDrive : BaseDeviceData
{
    public string? Partitions { get; set; }

    public string? DeviceID { get; set; }

    public string? Model { get; set; }

    public string? Size { get; set; }

    public string? Caption { get; set; }

    public string? SerialNumber { get; set; }
}
