/*
 * Reads a command element whose children are FunctionReference elements, each naming a function in
 * its Ref attribute and listing in UseWith children the protocols it serves: XCP, Servlink or
 * CanOpen. For each listed protocol, the matching property is set to that name, so a later
 * reference for the same protocol replaces an earlier one. Any other element or attribute name
 * throws FormatException, while UseWith text matching none of the three is ignored.
 */
using System;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    public class FunctionCommandDescriptor
    {
        public FunctionCommandDescriptor(XmlNode commandNode)
        {
            foreach (XmlNode functionReference in commandNode.ChildNodes)
            {
                ParseFunctionReference(functionReference);
            }
        }

        /// <summary>
        /// Each of these stays null until a UseWith for its protocol is parsed.
        /// </summary>
        public ParameterName XcpFunctionReference { get; private set; }
        public ParameterName ServlinkFunctionReference { get; private set; }
        public ParameterName CanOpenFunctionReference { get; private set; }

        private void ParseFunctionReference(XmlNode functionRefNode)
        {
            string functionRefName = string.Empty;
            // Element, attribute and UseWith text comparisons are all case-sensitive.
            if (!functionRefNode.Name.Equals("FunctionReference"))
            {
                throw new FormatException("Unexpected Command element " + functionRefNode.Name);
            }

            foreach (XmlAttribute attribute in functionRefNode.Attributes)
            {
                if (!attribute.Name.Equals("Ref"))
                {
                    throw new FormatException("Unexpected attribute: " + attribute.Name + " in FunctionReference element");
                }
                functionRefName = attribute.Value;
            }

            foreach (XmlNode functionRefSubNode in functionRefNode.ChildNodes)
            {
                if (!functionRefSubNode.Name.Equals("UseWith"))
                {
                    throw new FormatException("Unexpected element: " + functionRefSubNode.Name + " in FunctionReference element");
                }

                // One reference may list several UseWith entries and so set several properties to
                // the same name.
                if (functionRefSubNode.InnerText.Equals("XCP"))
                {
                    XcpFunctionReference = new ParameterName(functionRefName);
                }
                if (functionRefSubNode.InnerText.Equals("Servlink"))
                {
                    ServlinkFunctionReference = new ParameterName(functionRefName);
                }
                if (functionRefSubNode.InnerText.Equals("CanOpen"))
                {
                    CanOpenFunctionReference = new ParameterName(functionRefName);
                }
            }
        }
    }
}
