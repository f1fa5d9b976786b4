/*
 * Holds the address of a parameter on up to three links: a Servlink handle, a CANopen multiplexor
 * and an XCP address, each optional. When parsed from XML, at least one of them must be present.
 * `Parse` turns any format error into a null result, while the XML constructor throws.
 * `InsertIntoSid` and `Write` produce the same element structure, one builds it in a DOM and the
 * other streams it. Two instances are equal when all three optional values match, with absent
 * matching absent.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class CommunicationProperties
    {
        /// <summary>
        /// All three addresses are set to 0, so the object has values rather than absent ones.
        /// </summary>
        public static CommunicationProperties TestCommunicationProperties()
        {
            return new CommunicationProperties(0U, 0U, 0U);
        }

        /// <summary>
        /// Returns null when no address is present or a number cannot be parsed, so callers must
        /// check for null. Only `FormatException` is caught.
        /// </summary>
        public static CommunicationProperties Parse(XmlNode communicationPropertiesNode)
        {
            try
            {
                return new CommunicationProperties(communicationPropertiesNode);
            }
            catch (System.FormatException e)
            {
                Trace.WriteLine("FormatException in CommunicationProperties: " + e.Message);
                return null;
            }
        }

        private uint? _servlinkHandle = null;
        private uint? _canOpenMultiplexor = null;
        private uint? _xcpAddress = null;

        private CommunicationProperties()
        {}

        public CommunicationProperties(XmlNode communicationPropertiesNode)
        {
            // Child elements other than Servlink, CANopen and XCP are traced and skipped. A
            // repeated element overwrites the earlier value.
            foreach (XmlNode currentNode in communicationPropertiesNode.ChildNodes)
            {
                if (currentNode.Name.Equals("Servlink"))
                {
                    foreach (XmlNode currentServlinkNode in currentNode.Attributes)
                    {
                        if (currentServlinkNode.Name.Equals("Handle"))
                        {
                            _servlinkHandle = XmlConvert.ToUInt32(currentServlinkNode.Value);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Servlink in SID file.", currentServlinkNode.Name), "SID Parser");
                        }
                    }
                }
                else if (currentNode.Name.Equals("CANopen"))
                {
                    foreach (XmlNode currentCanopenNode in currentNode.Attributes)
                    {
                        if (currentCanopenNode.Name.Equals("Multiplexor"))
                        {
                            _canOpenMultiplexor = XmlConvert.ToUInt32(currentCanopenNode.Value);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in CANopen in SID file.", currentCanopenNode.Name), "SID Parser");
                        }
                    }
                }
                else if (currentNode.Name.Equals("XCP"))
                {
                    foreach (XmlNode currentXcpNode in currentNode.Attributes)
                    {
                        if (currentXcpNode.Name.Equals("Address"))
                        {
                            _xcpAddress = XmlConvert.ToUInt32(currentXcpNode.Value);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Unexpected attribute ({0}) in XCP in SID file.", currentXcpNode.Name), "SID Parser");
                        }
                    }
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in CommunicationProperties in SID file.", currentNode.Name), "SID Parser");
                }
            }
            // An element with none of the three addresses is refused.
            if (!_servlinkHandle.HasValue && !_canOpenMultiplexor.HasValue && !_xcpAddress.HasValue)
            {
                throw new System.FormatException("Missing required communication properties");
            }
        }

        /// <summary>
        /// Unlike the XML constructor, this one allows all three values to be null.
        /// </summary>
        public CommunicationProperties(uint? servlinkHandle, uint? canOpenMultiplexor, uint? xcpAddress)
        {
            _servlinkHandle = servlinkHandle;
            _canOpenMultiplexor = canOpenMultiplexor;
            _xcpAddress = xcpAddress;
        }

        /// <summary>
        /// Only the addresses that are present are written, in the order Servlink, CANopen, XCP.
        /// The new element is both appended to `parentNode` and returned.
        /// </summary>
        public XmlElement InsertIntoSid(XmlDocument sid, XmlElement parentNode)
        {
            XmlElement communicationProperties = sid.CreateElement("CommunicationProperties");
            if (_servlinkHandle.HasValue)
            {
                XmlElement servlink = sid.CreateElement("Servlink");
                servlink.SetAttribute("Handle", XmlConvert.ToString(_servlinkHandle.Value));
                communicationProperties.AppendChild(servlink);
            }
            if (_canOpenMultiplexor.HasValue)
            {
                XmlElement canOpen = sid.CreateElement("CANopen");
                canOpen.SetAttribute("Multiplexor", XmlConvert.ToString(_canOpenMultiplexor.Value));
                communicationProperties.AppendChild(canOpen);
            }
            if (_xcpAddress.HasValue)
            {
                XmlElement xcp = sid.CreateElement("XCP");
                xcp.SetAttribute("Address", XmlConvert.ToString(_xcpAddress.Value));
                communicationProperties.AppendChild(xcp);
            }
            parentNode.AppendChild(communicationProperties);
            return communicationProperties;
        }

        public void Write(XmlTextWriter fileWriter)
        {
            // The default element name matches the one `InsertIntoSid` creates and the XML
            // constructor reads.
            Write("CommunicationProperties", fileWriter);
        }

        /// <summary>
        /// Writes the Servlink, CANopen and XCP addresses that are present, as InsertIntoSid does.
        /// </summary>
        public void Write(string elementName, XmlTextWriter fileWriter)
        {
            fileWriter.WriteStartElement(elementName);
            if (_servlinkHandle.HasValue)
            {
                fileWriter.WriteStartElement("Servlink");
                fileWriter.WriteAttributeString("Handle", XmlConvert.ToString(_servlinkHandle.Value));
                fileWriter.WriteEndElement();
            }
            if (_canOpenMultiplexor.HasValue)
            {
                fileWriter.WriteStartElement("CANopen");
                fileWriter.WriteAttributeString("Multiplexor", XmlConvert.ToString(_canOpenMultiplexor.Value));
                fileWriter.WriteEndElement();
            }
            if (_xcpAddress.HasValue)
            {
                fileWriter.WriteStartElement("XCP");
                fileWriter.WriteAttributeString("Address", XmlConvert.ToString(_xcpAddress.Value));
                fileWriter.WriteEndElement();
            }
            fileWriter.WriteEndElement();
        }

        public uint? ServlinkHandle
        {
            get { return _servlinkHandle; }
        }

        public uint? CANopenMultiplexor
        {
            get { return _canOpenMultiplexor; }
        }

        public uint? XcpAddress
        {
            get { return _xcpAddress; }
        }

        public override bool Equals(object other)
        {
            CommunicationProperties otherCommunicationProperties = other as CommunicationProperties;
            // Nullable comparison treats two absent values as equal and an absent value as
            // different from any number, including 0.
            return otherCommunicationProperties != null && 
                   _servlinkHandle == otherCommunicationProperties._servlinkHandle &&
                   _canOpenMultiplexor == otherCommunicationProperties._canOpenMultiplexor &&
                   _xcpAddress == otherCommunicationProperties._xcpAddress;
        }

        /// <summary>
        /// Only the Servlink handle and CANopen multiplexor are listed, joined by "; ". The XCP
        /// address is not included. For example, handle 5 and multiplexor 8192 give "Servlink
        /// Handle: 5; CanOpen Multiplexor: 8192", and an instance with neither gives "".
        /// </summary>
        public override string ToString()
        {
            var communicationProperties = string.Empty;
            if (_servlinkHandle.HasValue)
            {
                communicationProperties = "Servlink Handle: " + _servlinkHandle;
            }
            if (_canOpenMultiplexor.HasValue)
            {
                if (_servlinkHandle.HasValue)
                {
                    communicationProperties += "; ";
                }
                communicationProperties += "CanOpen Multiplexor: " + _canOpenMultiplexor;
            }
            return communicationProperties;
        }

        public override int GetHashCode()
        {
            // An absent value hashes to 0. Equal instances have the same three values and so the
            // same hash.
            return _servlinkHandle.GetHashCode() ^ _canOpenMultiplexor.GetHashCode() ^ _xcpAddress.GetHashCode();
        }
    }
}
