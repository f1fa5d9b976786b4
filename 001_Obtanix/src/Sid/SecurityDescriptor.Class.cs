/*
 * Builds the security description of a SID file from one XML node and picks the parse path from
 * that node's element name. A SecurityProtocols node is walked child by child: Authorization fills
 * the level list, Servlink and Authentication children set the Servlink authentication type, and
 * XCP or KeyLibrary children load the seed-key library into the shared XCP configuration object
 * that is passed in. The older single-element forms set one type straight from their element name.
 * Results are kept in private-set properties, and the two Supports flags are derived from the two
 * authentication types.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class SecurityDescriptor
    {
        /// <summary>
        /// commandSecuirtyLevelDescriptors seeds CommandSecurityLevelDescriptors before parsing, so
        /// a CommandSecurityLevels child of a Servlink node replaces it. On the seed-key paths the
        /// xcpApplicationProtocolConfiguration argument is changed in place, and sidDirectory is
        /// passed along with it to ParseSeedKeyDll. An element name that matches no branch leaves
        /// both authentication types at None and raises no error.
        /// </summary>
        public SecurityDescriptor(string schemaVersion, XmlNode securityNode, string sidDirectory,
                                  XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration,
                                  List<CommandSecurityLevelDescriptor> commandSecuirtyLevelDescriptors = null)
        {
            this.CommandSecurityLevelDescriptors = commandSecuirtyLevelDescriptors;
            // Set first so the branches below only need to overwrite it; XcpAuthenticationType
            // keeps the enum default, None, unless an XCP branch sets it.
            this.ServlinkAuthenticationType = AuthenticationTypes.None;

            if (securityNode.Name.Equals("SecurityProtocols"))
            {
                this.ParseSecurityProtocolNode(schemaVersion, securityNode, sidDirectory, xcpApplicationProtocolConfiguration);
            } //  Version 2.0
            else if (securityNode.Name.Equals("SecurityProtocol") ||
                     securityNode.Name.Equals("SecurityProtocol-ServlinkMsg")) // Version 1.0
            {
                // In this form the element itself holds the Level children, whereas the newer form
                // keeps them under Authorization/Levels.
                this.ParseLevels(securityNode);
                this.ServlinkAuthenticationType = AuthenticationTypes.Password;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-ServlinkDA"))
            {
                this.ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, securityNode);
                this.ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-AccountBased"))
            {
                // Only the type is recorded; account-based security reads nothing more from the
                // node.
                this.ServlinkAuthenticationType = AuthenticationTypes.Accounts;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-Seed-Key"))
            {
                this.XcpAuthenticationType = AuthenticationTypes.SeedKey;
                // Loads the seed-key library details into the shared XCP configuration and passes
                // sidDirectory along.
                xcpApplicationProtocolConfiguration.ParseSeedKeyDll(securityNode, sidDirectory);
            }
        }


        /// <summary>
        /// Children are handled in document order, and the order matters: a Password child under
        /// Servlink or Authentication calls ValidateSecurityLevels, which fails unless an earlier
        /// Authorization child has already filled SecurityLevels. A later child can also overwrite
        /// the type that an earlier child set. Unknown child names are only traced.
        /// </summary>
        private void ParseSecurityProtocolNode(string schemaVersion, XmlNode securityProtocolsNode, string sidDirectory,
                                               XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
        {
            foreach (XmlNode securityProtocol in securityProtocolsNode.ChildNodes)
            {
                switch (securityProtocol.Name)
                {
                    case "Authorization":
                        this.ParseAuthorization(securityProtocol);
                        break;
                    case "Servlink":
                        this.ParseServlinkSecurity(securityProtocol, schemaVersion);
                        break;
                    case "XCP":
                        xcpApplicationProtocolConfiguration.ParseSeedKeyDll(securityProtocol, sidDirectory);
                        this.XcpAuthenticationType = AuthenticationTypes.SeedKey;
                        break;
                    case "Authentication":
                        this.ParseAuthenticationNode(securityProtocol, schemaVersion, xcpApplicationProtocolConfiguration, sidDirectory);
                        break;
                    default:
                        System.Diagnostics.Trace.WriteLine(
                            "Unexpected node (" + securityProtocol.Name + ") in Security Protocol definition in SID file.",
                            "SID Parser");
                        break;
                }
            }

            // Once all children are read, at least one protocol must be set up: either a Servlink
            // type, or a non-empty seed-key DLL path left by an XCP or KeyLibrary child. For
            // example, a SecurityProtocols node whose only child is Authorization gets its levels
            // but no type, so it is rejected here.
            if ((this.ServlinkAuthenticationType == AuthenticationTypes.None)
                && string.IsNullOrEmpty(xcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath))
            {
                throw new System.FormatException("Invalid SecurityProtocols definition.");
            }
        }


        #region Properties hanging off this descriptor.
        

        public AuthenticationTypes ServlinkAuthenticationType { get; private set; }
        public AuthenticationTypes XcpAuthenticationType { get; private set; }
        public ServlinkDASecurityDescriptor ServlinkDASecurityDescriptor { get; private set; }
        public SecurityLevelDescriptor[] SecurityLevels { get; private set; }
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors { get; private set; }

        /// <summary>
        /// True for any Servlink type other than None, including Accounts, which reads no further
        /// data.
        /// </summary>
        public bool SupportsServlinkSecurity
        {
            get { return this.ServlinkAuthenticationType != AuthenticationTypes.None; }
        }

        public bool SupportsXcpSecurity
        {
            get { return this.XcpAuthenticationType != AuthenticationTypes.None; }
        }

        #endregion


        /// <summary>
        /// Only the first Levels child is parsed, and the method returns right after it. Any
        /// children before it are traced, and if the end is reached with no Levels child a
        /// FormatException is thrown, so an empty Authorization element is rejected.
        /// </summary>
        private void ParseAuthorization(XmlNode authorizationNode)
        {
            foreach (XmlNode authorization in authorizationNode.ChildNodes)
            {
                if (authorization.Name.Equals("Levels"))
                {
                    this.ParseLevels(authorization);
                    return;
                }

                System.Diagnostics.Trace.WriteLine(
                    "Unexpected node (" + authorization.Name + ") in Security Protocol definition in SID file.", "SID Parser");
            }

            throw new System.FormatException("Invalid SecurityProtocols Authorization definition.");
        }


        /// <summary>
        /// Builds SecurityLevels from the Level children in document order and replaces any earlier
        /// array. Other children are traced and skipped, so a node without Level children yields an
        /// empty array, and ValidateSecurityLevels later rejects that if a Password type is
        /// requested.
        /// </summary>
        private void ParseLevels(XmlNode multiLevelNode)
        {
            List<SecurityLevelDescriptor> descriptors = new List<SecurityLevelDescriptor>();

            foreach (XmlNode levelNode in multiLevelNode.ChildNodes)
            {
                if (levelNode.Name.Equals("Level"))
                {
                    descriptors.Add(this.ParseLevelDescriptor(levelNode));
                    continue;
                }

                System.Diagnostics.Trace.WriteLine(
                    "Unexpected node (" + levelNode.Name + ") in Security Protocol definition in SID file.", "SID Parser");
            }

            this.SecurityLevels = descriptors.ToArray();
        }


        /// <summary>
        /// Reads the Name and Number attributes. If either is missing, only a trace is written and
        /// the descriptor is still built, with a null name or with number 0. A Number such as "2"
        /// becomes 2 through XmlConvert.ToInt32, and text that is not an integer makes that call
        /// throw.
        /// </summary>
        private SecurityLevelDescriptor ParseLevelDescriptor(XmlNode levelNode)
        {
            string name = null;
            int value = 0;
            bool levelParsed = false;

            foreach (XmlNode attribute in levelNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    name = attribute.Value;
                    continue;
                }
                else if (attribute.Name.Equals("Number"))
                {
                    value = System.Xml.XmlConvert.ToInt32(attribute.Value);
                    levelParsed = true;
                    continue;
                }

                System.Diagnostics.Trace.WriteLine(
                    "Unexpected attribute (" + attribute.Name + ") in Security Protocol Level definition in SID file.", "SID Parser");
            }

            if ((name == null) || (!levelParsed))
            {
                System.Diagnostics.Trace.WriteLine(
                    "Missing Security Protocol Level attribute(s) in Security Protocol element in SID file.", "SID Parser");
            }

            return new SecurityLevelDescriptor(value, name);
        }


        /// <summary>
        /// Looks for the first authentication child and returns as soon as it sets the Servlink
        /// type. CommandSecurityLevels is the only child that does not end the loop, so it is read
        /// only when it comes before the authentication child. A node with no Accounts, DataAccess
        /// or Password child ends in FormatException, even if it holds CommandSecurityLevels.
        /// </summary>
        private void ParseServlinkSecurity(XmlNode servlinkSecurityNode, string schemaVersion)
        {
            foreach (XmlNode servlinkSecurity in servlinkSecurityNode.ChildNodes)
            {
                if (servlinkSecurity.Name.Equals("Accounts"))
                {
                    this.ServlinkAuthenticationType = AuthenticationTypes.Accounts;
                    return;
                }
                else if (servlinkSecurity.Name.Equals("DataAccess"))
                {
                    this.ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, servlinkSecurity);
                    this.ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
                    return;
                }
                else if (servlinkSecurity.Name.Equals("Password"))
                {
                    // Validation runs before the type is set, so a failure leaves
                    // ServlinkAuthenticationType unchanged.
                    this.ValidateSecurityLevels();
                    this.ServlinkAuthenticationType = AuthenticationTypes.Password;
                    return;
                }
                else if (servlinkSecurity.Name.Equals("CommandSecurityLevels"))
                {
                    this.CommandSecurityLevelDescriptors = CommandSecurityLevelDescriptor.ParseCommandSecurityLevels(servlinkSecurity);
                    continue;
                }

                System.Diagnostics.Trace.WriteLine(
                    "Unexpected node (" + servlinkSecurity.Name + ") in Servlink Security Protocol definition in SID file.", "SID Parser");
            }

            throw new System.FormatException("Invalid Servlink Security Protocol definition.");
        }


        /// <summary>
        /// Throws when SecurityLevels was never filled (null) or is empty; with one or more levels
        /// it returns and does nothing else.
        /// </summary>
        private void ValidateSecurityLevels()
        {
            if ((this.SecurityLevels == null) || (this.SecurityLevels.Length < 1))
            {
                throw new System.FormatException("Missing or invalid security 'Levels' definition.");
            }
        }


        /// <summary>
        /// Parses the Authentication node for Servlink and XCP authentication types.
        /// </summary>
        /// <param name="authenticationNode">The authentication node.</param>
        /// <param name="xcpApplicationProtocolConfiguration">The XCP application protocol configuration.</param>
        /// <param name="sidDirectory">The sid directory.</param>
        private void ParseAuthenticationNode(XmlNode authenticationNode, string schemaVersion, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, string sidDirectory)
        {
            // Every child is handed on, so one Authentication node can set both a Servlink type
            // and the XCP type, and a later Servlink child overrides an earlier one.
            foreach (XmlNode authenticationType in authenticationNode.ChildNodes)
            {
                this.ParseAuthenticationType(authenticationType, schemaVersion, xcpApplicationProtocolConfiguration, sidDirectory);
            }
        }


        /// <summary>
        /// Parses the authentication type node for Servlink and XCP security protocols
        /// </summary>
        /// <param name="authenticationTypeNode">The authentication type node.</param>
        /// <param name="schemaVersion">The schema version.</param>
        /// <param name="xcpApplicationProtocolConfiguration">The XCP application protocol configuration.</param>
        /// <param name="sidDirectory">The sid directory.</param>
        private void ParseAuthenticationType(XmlNode authenticationTypeNode, string schemaVersion, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration, string sidDirectory)
        {
            // Unlike the other child loops in this class, an unrecognised name here throws
            // FormatException instead of being traced. Password again depends on SecurityLevels
            // having been filled by an Authorization child earlier in the SecurityProtocols node.
            switch (authenticationTypeNode.Name)
            {
                case "Accounts":
                    this.ServlinkAuthenticationType = AuthenticationTypes.Accounts;
                    break;
                case "Password":
                    this.ValidateSecurityLevels();
                    this.ServlinkAuthenticationType = AuthenticationTypes.Password;
                    break;
                case "DataAccess":
                    this.ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, authenticationTypeNode);
                    this.ServlinkAuthenticationType = AuthenticationTypes.DataAccess;
                    break;
                case "KeyLibrary":
                    xcpApplicationProtocolConfiguration.ParseSeedKeyDll(authenticationTypeNode, sidDirectory);
                    this.XcpAuthenticationType = AuthenticationTypes.SeedKey;
                    break;
                default:
                    throw new FormatException(string.Format("Unexpected authentication type {0} in SID file.", authenticationTypeNode.Name));
            }
        }

        #region Nested Type: AuthenticationTypes

        /// <summary>
        /// None is the first member and therefore the default value, which is why an unset
        /// XcpAuthenticationType reads as None. In the parsing above, SeedKey is used only for XCP
        /// and the other values only for Servlink.
        /// </summary>
        public enum AuthenticationTypes
        {
            None,
            DataAccess,
            Password,
            Accounts,
            SeedKey
        }

        #endregion
    }
}
