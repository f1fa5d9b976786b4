/*
 * Holds the XCP timing limits and the seed-and-key library path, read from the attributes of XML
 * nodes. The constructor gives every timeout a default, and the two Parse methods overwrite
 * properties from attributes. ParseCommunicationProperties throws unless both the T1 and T7
 * attributes are present. ParseSeedKeyDll throws if no library path results.
 */
namespace Obtanix.Sid
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    public class XcpApplicationProtocolConfiguration
    {
        /// <summary>
        /// Default for every timeout except program start.
        /// </summary>
        internal static TimeSpan DefaultTimeout = TimeSpan.FromSeconds(2);

        internal static TimeSpan DefaultProgramStartTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Every limit starts at two seconds except MaxProgramStartTime, which starts at ten, so
        /// attributes that are left out keep these values.
        /// </summary>
        public XcpApplicationProtocolConfiguration()
        {
            MaxResponseTime = DefaultTimeout;
            MaxBuildChecksumTime = DefaultTimeout;
            MaxProgramStartTime = DefaultProgramStartTimeout;
            MaxProgramClearTime = DefaultTimeout;
            MaxProgramTime = DefaultTimeout;
            MaxConnectTime = DefaultTimeout;
            MinBusyDelay = DefaultTimeout;
        }

        public TimeSpan MaxResponseTime { get; private set; }
        public TimeSpan MaxBuildChecksumTime { get; private set; }
        public TimeSpan MaxProgramStartTime { get; private set; }
        public TimeSpan MaxProgramClearTime { get; private set; }
        public TimeSpan MaxProgramTime { get; private set; }
        public TimeSpan MaxConnectTime { get; private set; }
        public TimeSpan MinBusyDelay { get; private set; }
        public string SeedAndKeyFunctionDllPath { get; private set; }

        /// <summary>
        /// Attribute values are whole milliseconds; for example, MaxResponseMilliSecT1="500" gives
        /// a MaxResponseTime of 0.5 seconds.
        /// </summary>
        public void ParseCommunicationProperties(XmlNode xcpCommunicationPropertiesNode)
        {
            var foundT1 = false;
            var foundT7 = false;
            foreach (XmlAttribute xmlAttribute in xcpCommunicationPropertiesNode.Attributes)
            {
                if (xmlAttribute.Name.Equals("MaxResponseMilliSecT1"))
                {
                    MaxResponseTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(xmlAttribute.Value));
                    foundT1 = true;
                }
                else if (xmlAttribute.Name.Equals("MinBusyDelayMilliSecT7"))
                {
                    // Unlike the other attributes, this one is read as an unsigned integer, so a
                    // negative value makes XmlConvert throw.
                    MinBusyDelay = TimeSpan.FromMilliseconds(XmlConvert.ToUInt32(xmlAttribute.Value));
                    foundT7 = true;
                }
                else if (xmlAttribute.Name.Equals("MaxProgramStartMilliSecT3"))
                {
                    MaxProgramStartTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(xmlAttribute.Value));
                }
                else if (xmlAttribute.Name.Equals("MaxProgramClearMilliSecT4"))
                {
                    MaxProgramClearTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(xmlAttribute.Value));
                }
                else if (xmlAttribute.Name.Equals("MaxProgramMilliSecT5"))
                {
                    MaxProgramTime = TimeSpan.FromMilliseconds(XmlConvert.ToInt32(xmlAttribute.Value));
                }
                else
                {
                    // An unknown attribute is only traced and does not stop parsing.
                    Trace.WriteLine(
                        string.Format("Unexpected attribute ({0}) in XCP CommunicationProperties in SID file.", xmlAttribute.Name),
                        "SID Parser");
                }
            }

            // The check runs after the loop, so values parsed before the exception stay set on the
            // object.
            if (!(foundT1 && foundT7))
            {
                // Not needed for ProgramStart
                throw new FormatException("Missing required xcp communication properties");
            }
        }

        public void ParseSeedKeyDll(XmlNode xcpElementNode, string fileDirectory)
        {
            foreach (XmlAttribute xmlAttribute in xcpElementNode.Attributes)
            {
                if (xmlAttribute.Name.Equals("SecurityKeyLibrary") || xmlAttribute.Name.Equals("Name"))
                {
                    // The first matching attribute wins, and its value is joined to the directory
                    // with a backslash, so "k.dll" under "C:\sid" gives "C:\sid\k.dll".
                    SeedAndKeyFunctionDllPath = fileDirectory + "\\" + xmlAttribute.Value;
                    break;
                }
            }

            // A path kept from an earlier call also passes this check.
            if (string.IsNullOrEmpty(SeedAndKeyFunctionDllPath))
            {
                throw new FormatException("Missing required SecurityKeyLibrary attribute in XCP Security");
            }
        }
    }
}
