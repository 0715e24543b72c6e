/*
 * Empty base class marking device sections that ObjectExtension flattens into key/value maps.
 */
using System.Management;
using TerminalService.Sdk.Attributes;
using TerminalService.Sdk.Extensions;

namespace TerminalService.Sdk.Models.Devices;

public class BaseDeviceData
{
}
