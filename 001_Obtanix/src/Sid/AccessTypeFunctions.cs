using System;
using System.Xml;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Obtanix.Sid
{
    /// <summary>
    /// Allows access to a parameter
    /// </summary>
    public static class AccessTypeFunctions
    {
        /// <summary>
        /// Returns the access to variable from the service
        /// </summary>
        /// <param name="context">A string that describes the context in which parsing takes place</param>
        public static AccessType Parse(XmlNode accessAttribute, string context, out bool accessHidden)
        {
            try
            {
                // A null attribute value also makes Enum.Parse throw ArgumentException, so it gets
                // the same ReadOnly fallback.
                switch (accessAttribute.Value)
                {
                    // Hidden variants map to their visible access type and set accessHidden.
                    // ProgramOnlyWrite is deliberately treated as ReadWrite.
                    case "HiddenWrite":
                        accessHidden = true;
                        return AccessType.ReadWrite;
                    case "HiddenRead":
                        accessHidden = true;
                        return AccessType.ReadOnly;
                    case "DeviceOnlyHiddenWrite":
                        accessHidden = true;
                        return AccessType.DeviceOnlyWrite;
                    case "ProgramOnlyWrite":
                        // Fix ProgramOnlyWrite so it's not as restrictive as read-only
                        accessHidden = false;
                        return AccessType.ReadWrite;
                    default:
                        accessHidden = false;
                        // An unknown name makes Enum.Parse throw ArgumentException. Instead of
                        // failing, the value falls back to visible ReadOnly and a trace line is
                        // written.
                        return (AccessType)Enum.Parse(typeof(AccessType), accessAttribute.Value);
                }
            }
            catch (ArgumentException)
            {
                Trace.WriteLine("Unsupported Access type (" + accessAttribute.Value + ") in " + context + " in SID file.", "SID Parser");
                accessHidden = false;
                return AccessType.ReadOnly;
            }
        }

        /// <summary>
        /// read a sid and fixes up the legacy access types
        /// </summary>
        /// <param name="legacyAccess">legacy access type</param>
        /// <param name="accessHidden">is the access hidden</param>
        /// <returns>access type</returns>
        internal static AccessType FixLegacyAccessType(LegacyAccessType legacyAccess, out bool accessHidden)
        {
            switch (legacyAccess)
            {
                case LegacyAccessType.HiddenRead:
                    accessHidden = true;
                    return AccessType.ReadOnly;
                case LegacyAccessType.HiddenWrite:
                    accessHidden = true;
                    return AccessType.ReadWrite;
                case LegacyAccessType.DeviceOnlyHiddenWrite:
                    accessHidden = true;
                    return AccessType.DeviceOnlyWrite;
                case LegacyAccessType.ReadOnly:
                    accessHidden = false;
                    return AccessType.ReadOnly;
                case LegacyAccessType.ReadWrite:
                    accessHidden = false;
                    return AccessType.ReadWrite;
                case LegacyAccessType.DeviceOnlyWrite:
                    accessHidden = false;
                    return AccessType.DeviceOnlyWrite;
                default:
                    throw new FormatException(string.Format("Unexpected access type: {0}", legacyAccess));
            }
        }

        /// <summary>
        /// Returns either LegacyAccessType or AccessType based on the SID/tool version.
        /// Legegacy access types are used for SIDs 191 and earlier.
        /// </summary>
        /// <param name="assemblyName">the full assembly name string</param>
        /// <returns>Legacy access type (191 and earlier) otherwise the new access type</returns>
        public static Type GetAccessType(string assemblyName)
        {
            var match = Regex.Match(assemblyName, @"^Sid,\sVersion=\d+\.\d+\.(\d+)\.");
            if (match.Success)
            {
                var buildNumber = int.Parse(match.Groups[1].Value);
                if (buildNumber <= 191)
                {
                    return typeof(LegacyAccessType);
                }
            }
            // Any other assembly name, or a later build, uses the current access type.
            return typeof(AccessType);
        }
    }
}
