/*
 * Reads the attributes of a SID root element into read-only properties. Defaults are set first, so
 * absent attributes leave a new ApplicationIdentifier and a handle size of 4. Attributes are
 * matched by local name, so a prefixed attribute is recognised. Namespace declarations are ignored
 * silently and other unknown attributes are only traced. Equality and hashing cover all eight
 * properties.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid
{
    /// <summary>
    /// The attributes of a SID file's root element. Numbers and flags are read with XmlConvert, so
    /// a malformed one throws FormatException or OverflowException.
    /// </summary>
    public class SidAttributesDescriptor
    {
        /// <summary>
        /// Passed to ApplicationIdentifier.CreateFromSidFile together with the text of the
        /// Identifier attribute.
        /// </summary>
        private const string SidFileExtension = ".sid";

        public SidAttributesDescriptor(XmlNode serviceInterfaceDefinitionNode)
        {
            // Defaults come before the loop so that an attribute present on the element overwrites
            // them.
            Identifier = new ApplicationIdentifier();
            HandleSize = 4;

            foreach (XmlAttribute attribute in serviceInterfaceDefinitionNode.Attributes)
            {
                // LocalName drops any prefix, so "xsi:noNamespaceSchemaLocation" reaches the first
                // case.
                switch (attribute.LocalName)
                {
                    case "noNamespaceSchemaLocation":
                        Schema = attribute.Value;
                        break;
                    case "Specification":
                        Specification = attribute.Value;
                        break;
                    case "Identifier":
                        Identifier = ApplicationIdentifier.CreateFromSidFile(attribute.Value, SidFileExtension);
                        break;
                    case "IdentifierAddress":
                        IdentifierAddress = XmlConvert.ToUInt32(attribute.Value);
                        break;
                    case "ApplicationDescription":
                        ApplicationDescription = attribute.Value;
                        break;
                    case "HandleSize":
                        HandleSize = XmlConvert.ToInt32(attribute.Value);
                        break;
                    case "IsMostSignificantByteFirst":
                        IsMostSignificantByteFirst = XmlConvert.ToBoolean(attribute.Value);
                        break;
                    case "StrictSpecificationCompatibility":
                        StrictSpecificationCompatibility = XmlConvert.ToBoolean(attribute.Value);
                        break;
                    default:
                        // Skips both the default namespace declaration (xmlns) and prefixed ones
                        // such as xmlns:xsi.
                        if (attribute.Prefix != "xmlns" && attribute.Name != "xmlns")
                        {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Service Interface Definition in SID file.", attribute.Name), "SID Parser");
                        }
                        break;
                }
            }
        }

        public string Specification { get; }

        public ApplicationIdentifier Identifier { get; }

        /// <summary>
        /// Null when the root has no IdentifierAddress attribute, which lets Equals tell an absent
        /// address from an address of 0.
        /// </summary>
        public uint? IdentifierAddress { get; }

        /// <summary>
        /// The schema file name, e.g. "Sid21.xsd"; null when the root names none.
        /// </summary>
        public string Schema { get; }

        public string ApplicationDescription { get; }

        /// <summary>
        /// Bytes in a parameter handle; 4 when the root does not say.
        /// </summary>
        public int HandleSize { get; }

        public bool IsMostSignificantByteFirst { get; }

        public bool StrictSpecificationCompatibility { get; }

        public override bool Equals(object obj)
        {
            SidAttributesDescriptor other = obj as SidAttributesDescriptor;
            return other != null &&
                   Specification == other.Specification &&
                   Identifier.Equals(other.Identifier) &&
                   IdentifierAddress == other.IdentifierAddress &&
                   Schema == other.Schema &&
                   ApplicationDescription == other.ApplicationDescription &&
                   HandleSize == other.HandleSize &&
                   IsMostSignificantByteFirst == other.IsMostSignificantByteFirst &&
                   StrictSpecificationCompatibility == other.StrictSpecificationCompatibility;
        }

        public override int GetHashCode()
        {
            // HashCode.Combine takes at most eight values, and the eight properties fill all of
            // them, so one more property would need a different way to combine.
            return HashCode.Combine(Specification, Identifier, IdentifierAddress, Schema, ApplicationDescription, HandleSize, IsMostSignificantByteFirst, StrictSpecificationCompatibility);
        }
    }
}
