/*
 * Filesystem helpers for clearing read-only flags, creating directory chains and granting the
 * current Windows user full control of a directory. TryCreateDirectoryWithFullAccess creates the
 * directory if needed, adds an access rule when none grants full control, then strips the
 * read-only bit from everything beneath it, logging rather than throwing on failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Serilog;

namespace TerminalService.Sdk.Extensions;

public static class DirectoryHelper
{
    /// <summary>
    /// Depth-first: the directory and its direct files are reset first, then each subdirectory is
    /// handled the same way by recursion.
    /// </summary>
    public static void ClearReadOnlyDeep(DirectoryInfo parentDirectory)
    {
        ClearReadOnly(parentDirectory);
        parentDirectory.GetDirectories().ToList().ForEach(ClearReadOnlyDeep);
    }

    private static void ClearReadOnly(DirectoryInfo parentDirectory)
    {
        // Assigning Normal replaces every attribute, so hidden or system flags are dropped too,
        // unlike RemoveAttribute, which clears only the read-only bit.
        parentDirectory.Attributes = FileAttributes.Normal;
        foreach (var fi in parentDirectory.GetFiles().ToList()) fi.Attributes = FileAttributes.Normal;
    }

    public static void CreateDirectoryRecursively(string path)
    {
        if (string.IsNullOrEmpty(path))
            throw new ArgumentException("Path cannot be null or empty.", nameof(path));

        if (Directory.Exists(path))
            return;

        // Walks upward until an existing ancestor or the root is reached, then creates each level
        // on the way back; for C:\a\b with only C:\ present, C:\a is created before C:\a\b.
        var parent = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(parent)) CreateDirectoryRecursively(parent);

        Directory.CreateDirectory(path);
    }


    public static void TryCreateDirectoryWithFullAccess(string directoryPath, ILogger logger)
    {
        try
        {
            if (!Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);

            // Rights are granted before attributes change, so the attribute updates run with the
            // new rule in place.
            SetFullAccessRights(directoryPath);
            RemoveReadOnlyAttribute(directoryPath);
        }
        catch (Exception e)
        {
            logger.Error(e, e.Message);
        }
    }

    private static void SetFullAccessRights(string directoryPath)
    {
        var dirInfo = Directory.GetAccessControl(directoryPath);
        var currentUser = WindowsIdentity.GetCurrent().User;
        // Both explicit and inherited rules are read, with identities as SIDs so they compare
        // directly with the current user's SID.
        var currentSecurity = dirInfo.GetAccessRules(true, true,
            typeof(SecurityIdentifier));
        var hasFullAccess = false;
        foreach (FileSystemAccessRule rule in currentSecurity)
            if (rule.AccessControlType == AccessControlType.Allow &&
                rule.FileSystemRights.HasFlag(FileSystemRights.FullControl) &&
                rule.IdentityReference == currentUser)
            {
                hasFullAccess = true;
                break;
            }

        if (!hasFullAccess)
        {
            // The new rule inherits to child folders and files, and is written only when no
            // existing allow rule gives this user full control.
            dirInfo.AddAccessRule(new FileSystemAccessRule(currentUser, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None, AccessControlType.Allow));
            Directory.SetAccessControl(directoryPath, dirInfo);
        }
    }

    private static void RemoveReadOnlyAttribute(string directoryPath)
    {
        var directory = new DirectoryInfo(directoryPath);
        RemoveAttribute(directory);

        var files = directory.GetFiles("*", SearchOption.AllDirectories);
        foreach (var file in files) RemoveAttribute(file);

        var directories = directory.GetDirectories("*", SearchOption.AllDirectories);
        foreach (var dir in directories) RemoveAttribute(dir);
    }

    private static void RemoveAttribute(FileSystemInfo fileSystemInfo)
    {
        if ((fileSystemInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            fileSystemInfo.Attributes &= ~FileAttributes.ReadOnly;
    }
}
