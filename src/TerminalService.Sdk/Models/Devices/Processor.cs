/*
 * Processor details held as strings, clock speed included; flattened keys take the form
 * Win32.Processor.Name and so on.
 */
using System.Management;
using TerminalService.Sdk.Attributes;
using TerminalService.Sdk.Extensions;

namespace TerminalService.Sdk.Models.Devices;

[Win32Value("Processor")]
public class Processor : BaseDeviceData
{
    public string? Caption { get; set; }

    public string? DeviceID { get; set; }

    public string? Manufacturer { get; set; }

    public string? MaxClockSpeed { get; set; }

    public string? Name { get; set; }

    public string? SocketDesignation { get; set; }
}
