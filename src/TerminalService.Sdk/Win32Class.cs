/*
 * Wraps a WMI class name in an immutable object and provides a static instance for each class the
 * device service queries. The static fields are built through the implicit string conversion, and
 * both the conversion and the constructor reject blank names.
 */
using System;

namespace TerminalService.Sdk
{
    public class Win32Class
    {
        private Win32Class(string className)
        {
            if (string.IsNullOrWhiteSpace(className))
            {
                throw new ArgumentNullException(nameof(className));
            }

            Value = className; 
        }
        public string Value { get; }
        /// <summary>
        /// A null, empty or whitespace string throws ArgumentException here, before the constructor
        /// is reached.
        /// </summary>
        public static implicit operator Win32Class(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"incorrect value {value}", value);
            }

            return new Win32Class(value);
        }

        public static readonly Win32Class Processor = "Win32_Processor";
        public static readonly Win32Class SystemEnclosure = "Win32_SystemEnclosure";
        public static readonly Win32Class ComputerSystem = "Win32_ComputerSystem";
        public static readonly Win32Class OperatingSystem = "Win32_OperatingSystem";
        public static readonly Win32Class DiskDrive = "Win32_DiskDrive";
        public static readonly Win32Class Bios = "Win32_BIOS";
        public static readonly Win32Class Process = "Win32_Process";
    }
}
