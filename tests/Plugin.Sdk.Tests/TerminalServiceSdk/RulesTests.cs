/*
 * Covers TerminalService.Sdk helpers: applying attribute-named diffs to device models, flattening
 * device data into Win32-style keys, FileSystemService operations in a temp directory, and
 * recursive directory creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TerminalService.Sdk.Extensions;
using TerminalService.Sdk.Models.Devices;
using TerminalService.Sdk.Services;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.TerminalServiceSdk
{
    public class RulesTests
    {
        [Fact]
        public void ApplyDiffValue_ByAttributeName_ConvertsAndSkipsUnknown()
        {
            var os = new OperatingSystemData { OperatingSystem = "old", Version = "1" };

            // A key matches either the property's attribute name (caption for OperatingSystem) or
            // the property name itself. The int 2 is converted for the string property, and the
            // unknown key is skipped without error.
            os.ApplyDiffValue(new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("caption", "Linux"),
                new KeyValuePair<string, object>("Version", 2),
                new KeyValuePair<string, object>("Unknown", "x")
            });

            Assert.Equal("Linux", os.OperatingSystem);
            Assert.Equal("2", os.Version);
        }

        [Fact]
        public void DeviceData_KeysUseWin32Names()
        {
            var attributes = new DeviceInformation
            {
                OperatingSystem = new OperatingSystemData { OperatingSystem = "Linux" },
                Processor = new Processor { Name = "cpu" }
            }.ToDictionary();

            Assert.Equal("Linux", attributes["Win32.OperatingSystem.Caption"]);
            Assert.Equal("cpu", attributes["Win32.Processor.Name"]);
            // Only the two assigned values appear, so null properties and null sub-objects add no
            // keys.
            Assert.Equal(2, attributes.Count);
        }

        [Fact]
        public void FileSystemService_WritesReadsAndDeletes()
        {
            var fileSystem = new FileSystemService(Logger);
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var file = Path.Combine(directory, "data.bin");
            fileSystem.CreateDirectory(directory);

            Assert.True(fileSystem.WriteFile(file, new byte[] { 1, 2, 3 }));
            // At most the given count is read: 2 of the 3 bytes here, and later the single byte
            // despite a limit of 100.
            Assert.Equal(new byte[] { 1, 2 }, fileSystem.ReadByteArray(file, 2));
            fileSystem.GetFileStream(file, out var stream);
            Assert.Equal(3, stream.Length);
            // Writing again replaces the content instead of appending, which shrinks the file to
            // one byte.
            Assert.True(fileSystem.WriteFile(file, new byte[] { 9 }));
            Assert.Equal(new byte[] { 9 }, fileSystem.ReadByteArray(file, 100));
            var text = Path.Combine(directory, "text.txt");
            fileSystem.SaveFile(text, "Касса Пробы");
            Assert.Equal("Касса Пробы", fileSystem.ReadFile(text));
            fileSystem.DeleteFile(text);
            Assert.Single(fileSystem.GetFiles(directory, "*.bin"));
            // A write into a missing directory is reported by returning false instead of throwing.
            Assert.False(fileSystem.WriteFile(Path.Combine(directory, "missing", "x.bin"), new byte[1]));

            fileSystem.DeleteFile(file);
            fileSystem.DeleteDirectory(directory);
            Assert.False(fileSystem.DirectoryExists(directory));
        }

        [Fact]
        public void CreateDirectoryRecursively_CreatesParents_AndRefusesEmptyPath()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var nested = Path.Combine(root, "a", "b");

            DirectoryHelper.CreateDirectoryRecursively(nested);

            Assert.True(Directory.Exists(nested));
            Assert.Throws<ArgumentException>(() => DirectoryHelper.CreateDirectoryRecursively(string.Empty));
            Directory.Delete(root, true);
        }
    }
}
