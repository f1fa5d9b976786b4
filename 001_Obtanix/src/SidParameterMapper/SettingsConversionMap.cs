using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Obtanix.SidParameterMapper
{
    /// <summary>
    /// The conversion map of a target SID: an XML document whose Conversion elements group the
    /// conversion elements by the source specification they apply to.
    /// <code>&lt;SettingsConversionMap&gt;&lt;Conversion SourceSpecification="..."&gt;&lt;ConversionElement&gt;...&lt;/ConversionElement&gt;&lt;/Conversion&gt;&lt;/SettingsConversionMap&gt;</code>
    /// </summary>
    [XmlRoot("SettingsConversionMap")]
    public class SettingsConversionMap
    {
        public class Conversion
        {
            [XmlAttribute("SourceSpecification")]
            public string SourceSpecification { get; set; }

            [XmlElement("ConversionElement")]
            public List<ConversionElement> Elements { get; set; } = new List<ConversionElement>();
        }

        [XmlElement("Conversion")]
        public List<Conversion> Conversions { get; set; } = new List<Conversion>();

        public static SettingsConversionMap Load(string mapFilePath)
        {
            using (var stream = File.OpenRead(mapFilePath))
            {
                return (SettingsConversionMap)new XmlSerializer(typeof(SettingsConversionMap)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The elements for a target parameter when converting from the given source
        /// specification, or null when there are none: a parameter without elements, or a source
        /// specification without a group, converts by parameter name alone.
        /// </summary>
        public List<ConversionElement> GetConversionElements(string sourceSpecification, string targetParameterName)
        {
            var elements = Conversions.Where(conversion => conversion.SourceSpecification == sourceSpecification)
                .SelectMany(conversion => conversion.Elements)
                .Where(element => element.TargetParameter.Name == targetParameterName)
                .ToList();
            return elements.Count > 0 ? elements : null;
        }
    }
}
