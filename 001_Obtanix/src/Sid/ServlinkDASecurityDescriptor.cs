using System.Xml;

namespace Obtanix.Sid
{
    /// <summary>
    /// Marks that a SID uses the Servlink data-access security protocol. The SID reader only
    /// records that the protocol is in use; the protocol's exchange belongs to the device
    /// communication, which is not part of this library.
    /// </summary>
    public class ServlinkDASecurityDescriptor
    {
        public ServlinkDASecurityDescriptor(string schemaVersion, XmlNode dataAccessNode)
        {
        }
    }
}
