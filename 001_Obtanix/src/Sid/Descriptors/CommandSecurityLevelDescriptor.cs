/*
 * Reads the security level required for each named command from a CommandSecurityLevels XML
 * element. `ParseCommandSecurityLevels` builds one descriptor per Command child in document order.
 * Each descriptor needs a Name and a Level attribute. A bad number ends parsing but keeps the
 * entries already read, while a missing attribute throws to the caller.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    public class CommandSecurityLevelDescriptor
    {
        public static List<CommandSecurityLevelDescriptor> ParseCommandSecurityLevels(XmlNode commandSecurityLevelsNode)
        {
            // The list is returned even when parsing stops part way, so callers may get fewer
            // entries than the file has.
            List<CommandSecurityLevelDescriptor> commandSecurityLevels = new List<CommandSecurityLevelDescriptor>();
            try
            {
                foreach (XmlNode currentElement in commandSecurityLevelsNode.ChildNodes)
                {
                    // Comment and text nodes are not Command elements either, so they are only
                    // traced.
                    if (currentElement.Name.Equals("Command"))
                    {
                        commandSecurityLevels.Add(new CommandSecurityLevelDescriptor(currentElement));
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("Unexpected child node ({0}) in CommandSecurityLevels in SID file.", currentElement.Name), "SID Parser");
                    }
                }
            }
            catch (System.FormatException e)
            {
                Trace.WriteLine("FormatException in CommandSecurityLevels: " + e.Message);
            }
            return commandSecurityLevels;
        }

        public CommandSecurityLevelDescriptor(XmlNode commandNode)
        {
            bool levelFound = false;
            foreach (XmlNode childNode in commandNode.Attributes)
            {
                if (childNode.Name.Equals("Name"))
                {
                    // `XmlConvert.DecodeName` turns escaped sequences of the form `_xHHHH_` in the
                    // attribute back into the characters they encode.
                    Name = XmlConvert.DecodeName(childNode.Value);
                }
                else if (childNode.Name.Equals("Level"))
                {
                    // A negative or non-numeric Level throws `FormatException`.
                    Level = XmlConvert.ToUInt32(childNode.Value);
                    levelFound = true;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in CommandSecurityLevelDescriptor {1} in SID file.", childNode.Name, Name == null ? string.Empty : Name), "SID Parser");
                }
            }
            // Both attributes are required, and if both are missing, Name is checked first.
            if (Name == null)
            {
                throw new XmlException("Missing required attribute(s)");
            }
            if (!levelFound)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        public string Name { get; }

        public uint Level { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
