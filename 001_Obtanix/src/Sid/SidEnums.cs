/*
 * Enumerations for parameter access rights, non-volatile storage protocols, the kinds of
 * difference found between two parameters, and security protocols.
 */
namespace Obtanix.Sid
{
    public enum AccessType
    {
        ReadOnly = 0,
        ReadWrite = 1,
        DeviceOnlyWrite = 2,
        ProgramOnlyWrite = 3,
        None = 4,
        External = 5,
    }

    /// <summary>
    /// Internal, and it shares values 0 to 2 with AccessType; values 3 to 5 carry different names.
    /// </summary>
    internal enum LegacyAccessType
    {
        ReadOnly = 0,
        ReadWrite = 1,
        DeviceOnlyWrite = 2,
        HiddenWrite = 3,
        HiddenRead = 4,
        DeviceOnlyHiddenWrite = 5,
    }

    public enum NonVolatileProtocolType
    {
        NonVolatileGroup = 1,
        ServlinkSaveValues = 2,
        None = 3,
        LegacyNonVolatileGroup1 = 4,
        LegacyNonVolatileGroup2 = 5,
        LegacyNonVolatileGroup3 = 6,
    }

    public enum ParameterDifferenceType
    {
        /// <summary>
        /// ParameterDifferenceTypeExtended lists these five names first with implicit values, so 0
        /// to 4 line up.
        /// </summary>
        AccessType = 0,
        DataType = 1,
        Expression = 2,
        RangeLimit = 3,
        Security = 4,
    }

    public enum SecurityProtocolType
    {
        Servlink = 1,
        DeviceAsPasswordDatabase = 2,
    }
}
