using System;
using System.IO;
using System.Text.RegularExpressions;
using TerminalService.Sdk.Helpers;
using TerminalService.Sdk.Services;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.TerminalServiceSdk
{
    /// <summary>
    /// Tests use the machine-wide context file; the constructor saves and removes it and Dispose
    /// puts it back, so each test starts without one
    /// </summary>
    public class DeviceTests : IDisposable
    {
        private static readonly string ContextFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VersionControl", "data", "context");

        private readonly byte[] _savedContext;
        private readonly DeviceService _deviceService;

        public DeviceTests()
        {
            _savedContext = File.Exists(ContextFile) ? File.ReadAllBytes(ContextFile) : null;
            File.Delete(ContextFile);
            _deviceService = new DeviceService(Logger, new FileSystemService(Logger));
        }

        public void Dispose()
        {
            File.Delete(ContextFile);
            if (_savedContext != null)
            {
                File.WriteAllBytes(ContextFile, _savedContext);
            }
        }

        [Fact]
        public void DeviceGuid_IsCreatedOnce_AndReadFromContext()
        {
            Assert.Equal(Guid.Empty, _deviceService.TryReadDeviceGuidFromContext());
            // A directory at the file path makes saving fail, and TryGetDeviceGuid then gives
            // Guid.Empty instead of throwing
            Directory.CreateDirectory(ContextFile);
            var unsaved = _deviceService.TryGetDeviceGuid();
            Directory.Delete(ContextFile);
            Assert.Equal(Guid.Empty, unsaved);

            var created = _deviceService.TryGetDeviceGuid();

            Assert.NotEqual(Guid.Empty, created);
            // The context file holds the 16 bytes of the GUID
            Assert.Equal(16, new FileInfo(ContextFile).Length);
            Assert.Equal(created, _deviceService.TryGetDeviceGuid());
            Assert.Equal(created, _deviceService.TryReadDeviceGuidFromContext());
            Assert.Equal(created, ServiceContextDeviceGuidResolver.ResolveOrEmpty(_deviceService, Logger));
        }

        [Fact]
        public void Resolver_WithoutContext_GivesUpWithEmptyGuid()
        {
            Assert.Equal(Guid.Empty, ServiceContextDeviceGuidResolver.ResolveOrEmpty(_deviceService, Logger));
        }

        [Fact]
        public void DeviceInformation_UnderMono_ComesWithoutThrowing()
        {
            // Expected as six uppercase hex pairs separated by colons
            Assert.Matches(new Regex("^([0-9A-F]{2}:){5}[0-9A-F]{2}$"), _deviceService.TryGetMacAddress());

            var information = _deviceService.GetAllDeviceInformation();

            Assert.NotNull(information);
            // Processor data stays null here, and no exception escapes
            Assert.Null(information.Processor);
            Assert.False(_deviceService.CheckAccessToProcess());
        }
    }
}
