/*
 * Groups the six device sections; any left null is skipped when the whole set is flattened into a
 * dictionary.
 */
namespace TerminalService.Sdk.Models.Devices;

public class DeviceInformation
{
    public Processor Processor { get; set; }

    public SystemEnclosure SystemEnclosure { get; set; }

    public DiskDrive DiskDrive { get; set; }

    public Bios Bios { get; set; }

    public ComputerSystem ComputerSystem { get; set; }

    public OperatingSystemData OperatingSystem { get; set; }
}
