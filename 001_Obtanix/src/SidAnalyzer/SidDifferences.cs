using Obtanix.Sid;

namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// Extends ParameterDifferenceType with SettingsGroup and RangeToCheck; the shared members are
    /// listed in the same order, but no numbers are assigned explicitly.
    /// </summary>
    public enum ParameterDifferenceTypeExtended
    {
        AccessType,
        DataType,
        Expression,
        RangeLimit,
        Security,
        SettingsGroup,
        RangeToCheck,
    }

    public enum ParameterExistenceState
    {
        OutsideCurrentSettingsGroup,
        /// <summary>
        /// the parameter exist on the device and the device includes a command on the same settings group
        /// </summary>
        InSource,
        NotInSource,
        /// <summary>
        /// the base parameters exist on the device and the device includes a command on the same settings group.
        /// The command on the base settings group must be executed on the target device
        /// </summary>
        BaseInSource,
        BaseNotInSource
    }

    public enum ParameterRangeLimitType
    {
        Minimum,
        Maximum,
    }

    /// <summary>
    /// Different kinds of types of SID properties.
    /// </summary>
    public enum ParameterDescriptorType
    {
        Unknown = 0,
        Other = 10,
        /// <summary>
        /// Setting, which is the base value of a calculated value.
        /// </summary>
        BaseNumeric = 20,
        /// <summary>
        /// Calculated settings by the SID (in the case of GAP and Servlink this would be %Scaled). Calclulated parameters can not be changed:
        /// HMI: In the Field Device Configuration application the user should not be able to change the value.
        /// Converter: The converter should ignore changes of the calculated values.
        /// </summary>
        CalculatedNumeric = 30,
        /// <summary>
        /// Setting that is not calculated and has a minimum or maximum.
        /// </summary>
        NotCalculatedNumeric = 40,
        Enumeration = 50,
        BitField = 60,
        String = 70,
    }
}
