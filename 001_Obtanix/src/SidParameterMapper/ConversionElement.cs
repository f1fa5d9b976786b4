using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obtanix.SidParameterMapper
{
    /// <summary>
    /// One entry of the conversion map: how a target parameter (or, by SubName, one bit of a bit
    /// field) gets its value when converting from a source revision. An element that the map leaves
    /// out reads as empty and a SubName as ""; the other attributes it leaves out read as null.
    /// </summary>
    public class ConversionElement
    {
        [XmlElement("SourceParameter")]
        public ParameterElement SourceParameter { get; set; } = new ParameterElement();

        [XmlElement("TargetParameter")]
        public ParameterElement TargetParameter { get; set; } = new ParameterElement();

        [XmlElement("Action")]
        public ActionElement Action { get; set; } = new ActionElement();

        [XmlElement("Mappings")]
        public MappingsElement Mappings { get; set; } = new MappingsElement();

        [XmlElement("Default")]
        public DefaultElement Default { get; set; } = new DefaultElement();
    }

    /// <summary>
    /// A parameter by its escaped name; SubName names a bit field's field ("" for the whole
    /// parameter).
    /// </summary>
    public class ParameterElement
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("SubName")]
        public string SubName { get; set; } = "";
    }

    /// <summary>
    /// What to do: take a constant, the source value, or the source value through Mappings.
    /// </summary>
    public class ActionElement
    {
        [XmlAttribute("Type")]
        public ActionElementTypes Type { get; set; }

        [XmlAttribute("ConstantValue")]
        public string ConstantValue { get; set; }
    }

    public class MappingsElement
    {
        [XmlElement("Mapping")]
        public List<MappingElement> List { get; set; } = new List<MappingElement>();
    }

    /// <summary>
    /// A source value (as text) and the target value it becomes.
    /// </summary>
    public class MappingElement
    {
        [XmlAttribute("SourceValue")]
        public string SourceValue { get; set; }

        [XmlAttribute("TargetValue")]
        public string TargetValue { get; set; }
    }

    /// <summary>
    /// The value used when the action cannot be applied: OverrideValue when FromSid is "No",
    /// otherwise the target SID's initial value.
    /// </summary>
    public class DefaultElement
    {
        [XmlAttribute("FromSid")]
        public string FromSid { get; set; }

        [XmlAttribute("OverrideValue")]
        public string OverrideValue { get; set; }
    }
}
