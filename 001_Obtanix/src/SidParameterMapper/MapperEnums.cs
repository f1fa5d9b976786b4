/*
 * Enumerations for the parameter mapper: the kind of action a map element performs, serialized to
 * XML by name, and 64-bit identifiers for file formats.
 */
using System;
using System.Xml.Serialization;

namespace Obtanix.SidParameterMapper
{
    [Serializable]
    public enum ActionElementTypes
    {
        /// <summary>
        /// Each XmlEnum name equals its member name, so XML holds text such as MapValue rather than
        /// the number 3.
        /// </summary>
        [XmlEnum(Name = "TypeNotSet")]
        TypeNotSet = 0,
        [XmlEnum(Name = "Constant")]
        Constant = 1,
        [XmlEnum(Name = "Expression")]
        Expression = 2,
        [XmlEnum(Name = "MapValue")]
        MapValue = 3,
        [XmlEnum(Name = "MapEnumeration")]
        MapEnumeration = 4,
    }

    /// <summary>
    /// Backed by ulong because these values exceed the range of long; a smaller underlying type
    /// would not compile.
    /// </summary>
    public enum FormatTypesExtended : ulong
    {
        Setting = 14004345274117732884ul,
        ToolDocument = 14004345274117732885ul,
        GZipXmlSid = 14004345274117732886ul,
        Bindings = 14004345274117732887ul,
        ApplicationProperties = 14004345274117732888ul,
        SealedTool = 14004345274117732889ul,
        DataLog = 14004345274117732896ul,
        DataLogRecovery = 14004345274117732897ul,
        Application = 14004345274117732898ul,
        UpdatePackage = 14004345274117732899ul,
        UpdateProject = 14004345274117732900ul,
        GZipXmlMap = 14004345274117732928ul,
    }
}
