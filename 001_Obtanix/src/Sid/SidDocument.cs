/*
 * Reads an ECM characteristics SID file, given as plain XML or GZip-compressed XML, and exposes
 * its attributes and descriptor tables through lazily evaluated properties. Construction only
 * opens the stream and sets up an XML reader. The first property that needs attributes calls
 * ParseSidAttributes, which reads the declaration and the whole root element into memory and then
 * closes the reader. The first property that needs descriptors calls ParseDescriptors, which
 * parses the attributes if that has not happened yet, walks the root's children once to fill
 * shared tables, and then prunes entries whose dependencies cannot be met. XML, format and
 * overflow errors during parsing surface as a FormatException wrapping the cause, and Compare
 * reports added, removed and changed parameters between two documents through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using IFunctionDescriptor = Obtanix.Sid.Descriptors.IFunctionDescriptor;

namespace Obtanix.Sid
{
    /// <summary>
    /// This class parses an ECM characteristics SID input file, and exposes the data read from the SID file.
    /// </summary>
    public class SidDocument : ISidDocument, IDisposable
    {
        /// <summary>
        /// Supported versions of SID files. Note this does not include legacy versions of the SID file format (version 1.xx).
        /// </summary>
        public static readonly int[] SupportedSidVersions = { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 };
        /// <summary>
        /// The pattern is anchored and has a named group, so "Sid15.xsd" matches with ver = 15.
        /// "Sid15.xsd.bak" and "sid15.xsd" do not match, because the match is anchored and
        /// case-sensitive.
        /// </summary>
        private const string SidSchemaPattern = @"^Sid(?<ver>\d+)\.xsd$";

        #region descriptors

        /// <summary>
        /// Each descriptor table below stays null until ParseContent creates it. The public
        /// accessors call ParseDescriptors before returning a table, while the fields themselves
        /// are used directly only during parsing.
        /// </summary>
        private Hashtable _lookupTableDescriptors;
        private Hashtable _arrayDescriptors;
        private Hashtable _parameterDescriptors;
        private Hashtable _constantDescriptors;
        private Hashtable _enumerationDescriptors;
        private Dictionary<string, StructureDescriptor> _structureDescriptors;
        private Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        private Hashtable _groupDescriptors;
        private Hashtable _functionDescriptors;
        private IDictionary _eventStatusDescriptors;
        private IDictionary _bitVectorEventDescriptors;
        private IDictionary _logicMgrDescriptors;
        /// <summary>
        /// ParseSidAttributes fills this from the root element. The SidAttributes property treats
        /// null as "attributes not parsed yet".
        /// </summary>
        private SidAttributesDescriptor _sidAttributes;
        private SecurityDescriptor _securityDescriptor;
        /// <summary>
        /// Starts as an empty list so that Commands elements can append to it. A
        /// CommandSecurityLevels element replaces the list object instead of adding to it.
        /// </summary>
        private List<CommandSecurityLevelDescriptor> _commandSecurityLevelDescriptors = new List<CommandSecurityLevelDescriptor>();
        /// <summary>
        /// Only ParseSettingsPolicies sets these two functions, and it requires that they appear
        /// together. Both are also stored in the function table under their own names.
        /// </summary>
        private FunctionDescriptor _preSettingsLoadFunction;
        private FunctionDescriptor _postSettingsLoadFunction;
        #endregion

        #region private fields
        /// <summary>
        /// Starts as None. During parsing it can be set by a NonVolatileProtocol element, then by a
        /// SaveValues command, and last by ValidateNonVolatileProtocol, which derives the exact
        /// type from the kind of save function it finds.
        /// </summary>
        private NonVolatileProtocolType _nonVolatileProtocol = NonVolatileProtocolType.None;
        #endregion
        /// <summary>
        /// Name under which the save function is looked up. A SaveValues command replaces it with
        /// the Ref of its FunctionReference. ValidateNonVolatileProtocol and
        /// NonVolatileGroupSaveFunction both use the current value.
        /// </summary>
        public string NonVolatileSaveProtocolFunctionName { get; private set; } = "SaveValues";
        public const string NonVolatilePrepareProtocolFunctionName = "PrepareValues";
        /// <summary>
        /// Root element held in memory by ParseSidAttributes. ParseContent iterates its children
        /// after the reader has already been closed.
        /// </summary>
        private XmlNode _serviceIntDefNode;
        /// <summary>
        /// Created once in InitializeXMLReader and closed by ParseSidAttributes after the root
        /// element is read, so it supplies data for a single pass only.
        /// </summary>
        private XmlTextReader _xmlReader;

        /// <summary>
        /// These defaults apply when there is no SettingsPolicies element, or when that element
        /// lacks the matching attribute.
        /// </summary>
        private bool _allowSettingsGroupCombinations = true;
        private bool _enforceStrictSettingsConversion = false;
        private bool _allowPartialSettingsCreation = false;
        /// <summary>
        /// Set at the start of ParseDescriptors, so content parsing is attempted at most once per
        /// document.
        /// </summary>
        private bool _contentHasBeenParsed;
        /// <summary>
        /// Created together with the document so that the security descriptor and the
        /// CommunicationProperties element receive and fill the same instance.
        /// </summary>
        private XcpApplicationProtocolConfiguration _xcpApplicationProtocolConfiguration = new XcpApplicationProtocolConfiguration();
        /// <summary>
        /// Folder of the SID file, which is passed to SecurityDescriptor during content parsing.
        /// The constructor that takes only a stream leaves it at its initial value.
        /// </summary>
        string _sidDirectory = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public SidDocument(Stream inStream)
        {
            // Only prepares the reader. Nothing is parsed until a property is first read.
            InitializeXMLReader(inStream);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SidDocument(Stream inStream, string sidFolderPath)
        {
            // The caller supplies the folder path here, in place of one derived from a file name.
            // SecurityDescriptor receives it during content parsing.
            _sidDirectory = sidFolderPath;
            InitializeXMLReader(inStream);
        }

        /// <summary>
        /// Constructor which creates an XML reader for the specified SID file.
        /// </summary>
        /// <param name="sidFilePath">The file name and path of the SID document to parse.</param>
        public SidDocument(string sidFilePath)
        {
            // Keeps the file's folder for SecurityDescriptor, which receives it while the content
            // is parsed.
            _sidDirectory = Path.GetDirectoryName(sidFilePath);

            // Declared outside the try so the catch can close the file if reader setup fails after
            // the file was opened.
            Stream inStream = null;
            try
            {
                inStream = new FileStream(sidFilePath, FileMode.Open, FileAccess.Read);
                InitializeXMLReader(inStream);
            }
            catch (Exception e)
            {
                // The stream is still null when the FileStream constructor itself threw, so there
                // is nothing to close.
                if (inStream != null)
                {
                    inStream.Close();
                }
                throw e;
            }
        }

        /// <summary>
        /// Closes the XML reader. ParseSidAttributes may already have closed it after reading the
        /// root element.
        /// </summary>
        public void Dispose()
        {
            _xmlReader.Close();
        }

        /// <summary>
        /// Initializes the XML reader.
        /// </summary>
        /// <param name="inStream"></param>
        private void InitializeXMLReader(Stream inStream)
        {
            try
            {
                // Yields either a decompressing stream or the original stream rewound to its
                // start, depending on the detected format.
                Stream sidStream = GetSidStream(inStream);

                _xmlReader = new XmlTextReader(sidStream);
                // Without whitespace nodes, the two ReadNode calls in ParseSidAttributes get the
                // declaration and then the root element, not the whitespace text between them.
                _xmlReader.WhitespaceHandling = WhitespaceHandling.None;
                // With no resolver set, external entities and DTDs referenced by the file are not
                // loaded.
                _xmlReader.XmlResolver = null;
            }
            catch (Exception e)
            {
                // The error is traced and passed on, so the caller sees its cause.
                Trace.WriteLine("Error initializing SID document. " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the SID file that should be parsed
        /// </summary>
        /// <param name="inStream">The stream to the original file. If the file is GZIP, this stream should be <b>not</b> be decompressed before calling.</param>
        /// <returns>The decompressed stream if it is GZip, otherwise the original stream</returns>
        private Stream GetSidStream(Stream inStream)
        {
            // Both wrappers are declared before the try so the catch can close whichever one was
            // created when detection or setup throws.
            GZipStream gZipStr = null;
            FormattedStream xmlFstream = null;
            try
            {
                xmlFstream = new FormattedStream(inStream);

                // The decompressor is built before the format is known. It is returned only when
                // the format check reports compressed SID XML.
                gZipStr = new GZipStream(xmlFstream, CompressionMode.Decompress);
                if (xmlFstream.FormatType == FormattedStream.FormatTypes.GZipXmlSid)
                {
                    return gZipStr;
                }
                else
                {
                    // Rewinding lets the XML reader start at the first byte. Setting Position
                    // requires a seekable stream and throws NotSupportedException otherwise.
                    inStream.Position = 0;
                    return inStream;
                }
            }
            catch (Exception e)
            {
                // By default, closing a GZipStream also closes the stream beneath it.
                if (gZipStr != null)
                {
                    gZipStr.Close();
                }
                if (xmlFstream != null)
                {
                    xmlFstream.Close();
                }
                throw e;
            }
        }

        #region Properties
        /// <summary>
        /// Parsed lazily on first read. If parsing fails because the schema is unsupported, the
        /// attributes object has already been assigned, so later reads return it without parsing
        /// again.
        /// </summary>
        private SidAttributesDescriptor SidAttributes
        {
            get
            {
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }
                return _sidAttributes;
            }
        }

        /// <summary>
        /// Extracts the number from the schema name; for example, "Sid21.xsd" gives 21. int.Parse
        /// throws when the name has no part matching this pattern.
        /// </summary>
        private int SchemaVersion => int.Parse(Regex.Match(SidSchema, @"Sid(\d+).xsd").Groups[1].Value);

        public string Specification => SidAttributes.Specification;

        public ApplicationIdentifier Identifier => SidAttributes.Identifier;

        public uint? IdentifierAddress => SidAttributes.IdentifierAddress;

        public string SidSchema => SidAttributes.Schema;

        /// <summary>
        /// When the file gives no description, the identifier's text is used instead.
        /// </summary>
        public string ApplicationDescription => SidAttributes.ApplicationDescription == null ? SidAttributes.Identifier.ToString() : SidAttributes.ApplicationDescription;

        public int HandleSize => SidAttributes.HandleSize;

        public bool IsMostSignificantByteFirst => SidAttributes.IsMostSignificantByteFirst;

        public bool StrictSpecificationCompatibility => SidAttributes.StrictSpecificationCompatibility;

        /// <summary>
        /// NonVolatileProtocol property.
        /// </summary>
        public NonVolatileProtocolType NonVolatileProtocol
        {
            // Reading the protocol forces full content parsing first, so the value returned
            // reflects the file's elements and the validation step.
            get
            {
                ParseDescriptors();
                return _nonVolatileProtocol;
            }
            // A value set before the first read can be overwritten, because the getter then parses
            // the content, and parsing may assign this field.
            set
            {
                _nonVolatileProtocol = value;
            }
        }

        /// <summary>
        /// XcpProtocolProperties property
        /// </summary>
        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get
            {
                this.ParseDescriptors();
                return this._xcpApplicationProtocolConfiguration;
            }
        }

        /// <summary>
        /// AllowSettingsGroupCombinations property.
        /// </summary>
        public bool AllowSettingsGroupCombinations
        {
            get
            {
                ParseDescriptors();
                return _allowSettingsGroupCombinations;
            }
        }

        /// <summary>
        /// Determines if partial settings creation from partial settings groups is allowed with loaded settings.
        /// </summary>
        public bool AllowPartialSettingsCreation
        {
            get
            {
                ParseDescriptors();
                return _allowPartialSettingsCreation;
            }
        }

        public bool EnforceStrictSettingsConversion
        {
            get
            {
                // Example: a SID with at least one group and AllowPartial false returns true even
                // when StrictConversion was false. With AllowPartial true, only the strict flag
                // decides.
                ParseDescriptors();
                // With groups we have to have strict conversion.
                return _enforceStrictSettingsConversion || (SupportsGroups && !AllowPartialSettingsCreation);
            }
        }

        /// <summary>
        /// The settings pre-load function.
        /// </summary>
        public FunctionDescriptor PreSettingsLoadFunction
        {
            get
            {
                ParseDescriptors();
                return _preSettingsLoadFunction;
            }
        }

        /// <summary>
        /// The settings post-load function.
        /// </summary>
        public FunctionDescriptor PostSettingsLoadFunction
        {
            get
            {
                ParseDescriptors();
                return _postSettingsLoadFunction;
            }
        }

        /// <summary>
        /// Indicate if the ECM can pass settings created completely from default values. This means that all settings must have default values. 
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                ParseDescriptors();
                // Example: when AllowPartial is true, this returns true without checking defaults.
                // Otherwise every relevant setting must support creation from defaults.
                return AllowPartialSettingsCreation || CanCreateAllSettingsFromDefaultValues;
            }
        }

        private bool CanCreateAllSettingsFromDefaultValues
        {
            get
            {
                // Each table is filtered to its settings, and All returns true on an empty
                // selection, so a SID with no settings counts as creatable from defaults. Derived
                // parameters are skipped, and every logic manager is checked regardless of whether
                // it is a setting.
                return ParameterDescriptors.Values.Cast<ParameterDescriptor>().Where(paramDesc => paramDesc.IsSetting && !paramDesc.IsDerived).All(paramDesc => paramDesc.AllowSettingsCreationFromDefaultValues) &&
                       ArrayDescriptors.Values.Cast<ParameterDescriptor>().Where(arrayDesc => arrayDesc.IsSetting).All(arrayDesc => arrayDesc.AllowSettingsCreationFromDefaultValues) &&
                       LookupTableDescriptors.Values.Cast<LookupTableDescriptor>().Where(arrayDesc => arrayDesc.IsSetting).All(lookupTableDesc => lookupTableDesc.AllowSettingsCreationFromDefaultValues) &&
                       LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>().All(logicMgrDesc => logicMgrDesc.AllowSettingsCreationFromDefaultValues) &&
                       StructureParameterDescriptors.Values.Cast<StructureParameterDescriptor>().Where(structureDesc => structureDesc.IsSetting).All(structureDesc => structureDesc.AllowSettingsCreationFromDefaultValues);
            }
        }

        /// <summary>
        /// LookupTableDescriptors property.
        /// </summary>
        public IDictionary LookupTableDescriptors
        {
            get
            {
                ParseDescriptors();
                return _lookupTableDescriptors;
            }
        }

        /// <summary>
        /// ArrayDescriptors property.
        /// </summary>
        public IDictionary ArrayDescriptors
        {
            get
            {
                ParseDescriptors();
                return _arrayDescriptors;
            }
        }

        /// <summary>
        /// ParameterDescriptors property.
        /// </summary>
        public IDictionary ParameterDescriptors
        {
            get
            {
                ParseDescriptors();
                return _parameterDescriptors;
            }
        }

        /// <summary>
        /// ConstantDescriptors property.
        /// </summary>
        public IDictionary ConstantDescriptors
        {
            get
            {
                ParseDescriptors();
                return _constantDescriptors;
            }
        }

        /// <summary>
        /// All setting descriptors in the SID
        /// </summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get
            {
                // Union removes duplicates by default equality, so a descriptor that appears in
                // two tables is returned once. All logic managers are included without a setting
                // filter. The filtering runs only when the result is enumerated.
                return
                (
                    (from structureDesc in StructureParameterDescriptors.Values where structureDesc.IsSetting select (IParameterDescriptor) structureDesc).Union
                        ((from paramDesc in ParameterDescriptors.Values.Cast<ParameterDescriptor>() where paramDesc.IsSetting select (IParameterDescriptor) paramDesc)
                    ).Union((from arrayDesc in ArrayDescriptors.Values.Cast<ParameterDescriptor>() where arrayDesc.IsSetting select (IParameterDescriptor) arrayDesc)
                    ).Union((from lookupDesc in LookupTableDescriptors.Values.Cast<LookupTableDescriptor>() where lookupDesc.IsSetting select (IParameterDescriptor) lookupDesc)
                    ).Union(LogicManagerDescriptors.Values.Cast<IParameterDescriptor>())
                );
            }
        }

        /// <summary>
        /// SecurityDescriptors property.
        /// </summary>
        public SecurityDescriptor SecurityDescriptor
        {
            // Null when the SID has no security protocol element.
            get
            {
                ParseDescriptors();
                return _securityDescriptor;
            }
        }

        /// <summary>
        /// Command security level descriptors.
        /// </summary>
        public List<CommandSecurityLevelDescriptor> CommandSecurityLevelDescriptors => SecurityDescriptor?.CommandSecurityLevelDescriptors;


        /// <summary>
        /// Supports the servlink security protocol.
        /// </summary>
        public bool SupportsServlinkSecurity => SecurityDescriptor != null && SecurityDescriptor.SupportsServlinkSecurity;

        /// <summary>
        /// Supports the XCP security protocol.
        /// </summary>
        public bool SupportsXcpSecurity => SecurityDescriptor != null && SecurityDescriptor.SupportsXcpSecurity;

        /// <summary>
        /// GroupDescriptors property.
        /// </summary>
        public IDictionary GroupDescriptors
        {
            get
            {
                ParseDescriptors();
                return _groupDescriptors;
            }
        }

        /// <summary>
        /// Determines if the ECM supports settings groups.
        /// </summary>
        public bool SupportsGroups
        {
            get
            {
                ParseDescriptors();
                // The null check covers reads made after a failed parse left this table uncreated.
                return (_groupDescriptors != null) && (_groupDescriptors.Count > 0);
            }
        }

        /// <summary>
        /// FunctionDescriptors property.
        /// </summary>
        public IDictionary FunctionDescriptors
        {
            get
            {
                ParseDescriptors();
                return _functionDescriptors;
            }
        }

        /// <summary>
        /// EventStatusDescriptors property.
        /// </summary>
        public IDictionary EventStatusDescriptors
        {
            get
            {
                ParseDescriptors();
                return _eventStatusDescriptors;
            }
        }

        /// <summary>
        /// BitVectorEventDescriptors property.
        /// </summary>
        public IDictionary BitVectorEventDescriptors
        {
            get
            {
                ParseDescriptors();
                return _bitVectorEventDescriptors;
            }
        }

        /// <summary>
        /// SaveValues function, described in the settings group protocol. Only valid if NonVolatileProtocol is NonVolatileGroup.
        /// </summary>
        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get
            {
                ParseDescriptors();
                // Looks the function up under the current save function name, which a SaveValues
                // command may have replaced. The Hashtable indexer returns null for a missing key,
                // so the result is null when no such function was parsed.
                return (IFunctionDescriptor)_functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)];
            }
        }

        /// <summary>
        /// PrepareValues function, described in the settings group protocol. Only valid if NonVolatileProtocol is NonVolatileGroup.
        /// </summary>
        public FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get
            {
                ParseDescriptors();
                // Uses the fixed name PrepareValues and returns null when no function has that
                // name. A function stored under that name with a type other than
                // FunctionDescriptor makes the cast throw InvalidCastException.
                return (FunctionDescriptor)_functionDescriptors[new ParameterName(NonVolatilePrepareProtocolFunctionName)];
            }
        }

        /// <summary>
        /// StructureParameterDescriptors property.
        /// </summary>
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get
            {
                ParseDescriptors();
                return _structureParameterDescriptors;
            }
        }

        /// <summary>
        /// NonVolatileGroupIds property.
        /// A unique collection of all known nonVolatileGroupIds found in the SID.
        /// </summary>
        public uint[] NonVolatileGroupIds
        {
            get
            {
                // Collects each distinct group id, first from parameters and then from arrays, in
                // first-seen order. For example, ids 3, 1, 3 from parameters and 1, 7 from arrays
                // give [3, 1, 7]. Reading ParameterDescriptors triggers parsing.
                List<uint> groupIds = new List<uint>();
                foreach (ParameterDescriptor parameterDescriptor in ParameterDescriptors.Values)
                {
                    if (!groupIds.Contains(parameterDescriptor.NonVolatileGroupId))
                    {
                        groupIds.Add(parameterDescriptor.NonVolatileGroupId);
                    }
                }

                foreach (ParameterDescriptor arrayDescriptor in ArrayDescriptors.Values)
                {
                    if (!groupIds.Contains(arrayDescriptor.NonVolatileGroupId))
                    {
                        groupIds.Add(arrayDescriptor.NonVolatileGroupId);
                    }
                }

                return groupIds.ToArray();
            }
        }

        /// <summary>
        /// LogicManagerDescriptors property.
        /// </summary>
        public IDictionary LogicManagerDescriptors
        {
            get
            {
                ParseDescriptors();
                return _logicMgrDescriptors;
            }
        }

        /// <summary>
        /// Flag to indicate whether the shutdown definition is supported.
        /// </summary>
        public bool SupportsShutdownDefinition => SchemaVersion >= 22;

        /// <summary>
        /// Lock IO command descriptor.
        /// </summary>
        public FunctionCommandDescriptor LockIOCommand { get; private set; }
        #endregion

        #region Difference detection (for SIDs without CDF versions)

        /// <summary>
        /// Detect any incompatibilities or difference in parameters. This method uses a callback scheme to allow for WPF commands to dynamically update 
        /// so the user can see progress.
        /// </summary>
        /// <param name="otherSidDocument">The other/loaded SID document.</param>
        /// <param name="differencesCallback">A callback that will update a user interface with any detected incompatibilities.</param>
        public void Compare(SidDocument otherSidDocument, ISidDifferencesCallback differencesCallback)
        {
            // Added items are this document's names that are absent from the other document;
            // removed items are the other document's names absent from this one. Changes are
            // looked for only from this document's side.
            GetMissingParameters(otherSidDocument, differencesCallback.ParameterAdded);
            otherSidDocument.GetMissingParameters(this, differencesCallback.ParameterRemoved);
            // Each descriptor of this document is compared with the same-named descriptor in the
            // other document's matching table. When the name lives in a different table there, it
            // is reported as a data type change instead.
            GetParameterDifferences(otherSidDocument, differencesCallback);
        }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            // Equality depends only on the SID attributes, so two documents with the same
            // attributes are equal even if their content differs. Evaluating it parses the
            // attributes of both documents.
            SidDocument otherDocument = obj as SidDocument;
            if (otherDocument == null)
            {
                return false;
            }
            return SidAttributes.Equals(otherDocument.SidAttributes);
        }

        /// <summary>
        /// Uses the same attributes as Equals, so equal documents hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return SidAttributes.GetHashCode();
        }
        #endregion

        
        /// <summary>
        /// Determines if a schema is supported.
        /// </summary>
        /// <param name="schema">The schema to validate.</param>
        /// <returns>True, if the schema is supported; otherwise false.</returns>
        private bool IsSupportedSchema(string schema)
        {
            Match schemaMatch = Regex.Match(schema, SidSchemaPattern);
            int schemaVersion;
            // A digit string too long for int fails TryParse, so the schema is reported as
            // unsupported rather than an exception being thrown.
            if (!schemaMatch.Success ||
                !int.TryParse(schemaMatch.Result("${ver}"), out schemaVersion))
            {
                return false;
            }
            // Version 1 and any version above 21 are missing from the list and are rejected.
            if (Array.IndexOf(SupportedSidVersions, schemaVersion) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Explicitly parses the SID attributes. Call when only the attributes are needed, and the rest of the content does not need
        /// to be parsed. The framework will parse the SID attributes when they are needed, this is for times when the full content is
        /// not needed.
        /// </summary>
        private void ParseSidAttributes()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The first node must be the XML declaration. A file that starts with a comment,
                // or directly with an element, is rejected here.
                if (doc.ReadNode(_xmlReader).NodeType != XmlNodeType.XmlDeclaration)
                {
                    throw new XmlException("Missing declaration element in SID file.");
                }
                // Reads the entire root element and its subtree into memory. All later content
                // parsing works from this node.
                _serviceIntDefNode = doc.ReadNode(_xmlReader);

                // Assigned before the schema check, so an unsupported schema still leaves these
                // attributes in place.
                _sidAttributes = new SidAttributesDescriptor(_serviceIntDefNode);
                if (_sidAttributes.Schema == null ||
                    !IsSupportedSchema(_sidAttributes.Schema))
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }
                    // The XmlException thrown here is caught below and turned into a
                    // FormatException by HandleException.
                    throw new XmlException(String.Format("Invalid SID file. Unsupported schema version({0}).", _sidAttributes.Schema));
                }
            }
            catch (XmlException ex)
            {
                // Each of these three exception types is rethrown as a FormatException with the
                // original as its inner exception. Other exception types pass through unchanged.
                HandleException(ex);
            }
            catch (FormatException ex)
            {
                HandleException(ex);
            }
            catch (OverflowException ex)
            {
                HandleException(ex);
            }
            finally
            {
                // The reader is closed whether or not parsing succeeded, so the file can be read
                // only once per document.
                _xmlReader.Close();
            } 
        }

        /// <summary>
        /// Explicitly parses the SID attributes and content. Call to explicitly parse the SID. This will happen when descriptors
        /// are needed to determine if the SID is compatible with an ECM, and when descriptors are needed for a complete image of the SID.
        /// See the API explicit parsing functions and SID validation concepts for more information.
        /// </summary>
        private void ParseDescriptors()
        {
            // Later calls return at once, whether the first parse succeeded or threw.
            if (_contentHasBeenParsed)
            {
                return;
            }

            // The flag is set before parsing, so an exception does not cause a retry. Properties
            // read afterwards return whatever tables existed when the failure happened.
            _contentHasBeenParsed = true;
            try
            {
                // Attributes are parsed here only if no earlier property read has done so. The
                // root node read at that point is what ParseContent iterates.
                if (_sidAttributes == null)
                {
                    ParseSidAttributes();
                }
                ParseContent();
            }
            catch (XmlException ex)
            {
                // A failure inside ParseSidAttributes arrives here already turned into a
                // FormatException by HandleException, so it is wrapped a second time.
                HandleException(ex);
            }
            catch (FormatException ex)
            {
                HandleException(ex);
            }
            catch (OverflowException ex)
            {
                HandleException(ex);
            } 
        }

        /// <summary>
        /// Never returns normally: it always traces the message under the "SID Parser" category and
        /// then throws.
        /// </summary>
        private void HandleException(Exception e)
        {
            Trace.WriteLine("Exception thrown while parsing SID file. Exception: " + e.Message, "SID Parser");
            throw new FormatException("Invalid SID format.", e);
        }

        /// <summary>
        /// Handle the parsing of all document attributes after initial ECM communications in order to determine communications
        /// protocol.
        /// </summary>
        private void ParseContent()
        {
            // All tables are created fresh before the loop. Several parsers below add into the
            // same tables they are passed.
            _lookupTableDescriptors = new Hashtable();
            _arrayDescriptors = new Hashtable();
            _parameterDescriptors = new Hashtable();
            _constantDescriptors = new Hashtable();
            _enumerationDescriptors = new Hashtable();
            _functionDescriptors = new Hashtable();
            _groupDescriptors = new Hashtable();
            _eventStatusDescriptors = new HybridDictionary();
            _bitVectorEventDescriptors = new HybridDictionary();
            _logicMgrDescriptors = new HybridDictionary();
            _structureDescriptors = new Dictionary<string, StructureDescriptor>();
            _structureParameterDescriptors = new Dictionary<ParameterName, StructureParameterDescriptor>();

            // Children are handled in document order, and each parser sees only what earlier
            // elements have already added to the shared tables.
            foreach (XmlNode childNode in _serviceIntDefNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    // A data item can add entries to the array, parameter and enumeration tables.
                    case "DataItem":
                        new DataItemParser(_sidAttributes.Schema, childNode, _arrayDescriptors, _parameterDescriptors, _enumerationDescriptors)
                            .ParseDataItem();
                        break;

                    case "Constant":
                        ConstantDescriptor.Parse(_sidAttributes.Schema, childNode, _constantDescriptors, String.Empty);
                        break;

                    case "Function":
                        FunctionDescriptor.Parse(_sidAttributes.Schema, childNode, _functionDescriptors);
                        break;

                    // A namespace receives nearly all shared tables, plus a fresh, empty Stack for
                    // each top-level namespace.
                    case "Namespace":
                        new NamespaceParser(_sidAttributes.Schema, childNode, _lookupTableDescriptors, _arrayDescriptors,
                            _parameterDescriptors, _constantDescriptors, _enumerationDescriptors, _eventStatusDescriptors,
                            _bitVectorEventDescriptors, _logicMgrDescriptors, _structureDescriptors, _structureParameterDescriptors, new Stack())
                            .ParseNamespace();
                        break;

                    // Top-level structure definitions go into the structure table that
                    // StructureItem elements are later given.
                    case "Structure":
                        StructureDescriptor.Parse(childNode, _sidAttributes.Schema, _structureDescriptors, _enumerationDescriptors, string.Empty);
                        break;

                    case "LookupTable":
                        new LookupTableParser(childNode, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors).ParseTable();
                        break;

                    case "Enumeration":
                        EnumerationDescriptor.Parse(childNode, _enumerationDescriptors, null);
                        break;

                    case "EventStatus":
                        EventStatusDescriptor.Parse(_sidAttributes.Schema, childNode, _eventStatusDescriptors, _enumerationDescriptors);
                        break;

                    // Command children go to ParseCommands, which may change the non-volatile
                    // protocol and the save function name.
                    case "Commands":
                        ParseCommands(childNode);
                        break;

                    case "SettingsPolicies":
                        ParseSettingsPolicies(childNode);
                        break;

                    case "NonVolatileProtocol":
                        ParseNonVolatileProtocol(childNode);
                        break;

                    case "LegacyFunction1":
                        LegacyFunction1Descriptor.Parse(_sidAttributes.Schema, childNode, _functionDescriptors);
                        break;

                    case "LegacyFunction2":
                        LegacyFunction2Descriptor.Parse(_sidAttributes.Schema, childNode, _functionDescriptors);
                        break;

                    case "LegacyFunction3":
                        LegacyFunction3Descriptor.Parse(_sidAttributes.Schema, childNode, _functionDescriptors);
                        break;

                    case "CommunicationProperties":
                        // Only the first child of CommunicationProperties is passed on. It
                        // configures the shared XCP configuration that security parsing also
                        // receives.
                        _xcpApplicationProtocolConfiguration.ParseCommunicationProperties(childNode.ChildNodes[0]);
                        break;

                    // Each of these element names builds a new security descriptor, so when
                    // several appear, the last one parsed is kept.
                    case "SecurityProtocols":
                    case "SecurityProtocol":
                    case "SecurityProtocol-AccountBased":
                    case "SecurityProtocol-Seed-Key":
                    case "SecurityProtocol-ServlinkDA":
                    case "SecurityProtocol-ServlinkMsg":
                        // The descriptor receives the command security level list as it stands at
                        // this point in the document.
                        _securityDescriptor = new SecurityDescriptor(_sidAttributes.Schema, childNode, _sidDirectory, _xcpApplicationProtocolConfiguration, _commandSecurityLevelDescriptors);
                        break;

                    case "CommandSecurityLevels":
                        // Replaces the list rather than adding to it, so entries that Commands
                        // elements added earlier are no longer in the field.
                        _commandSecurityLevelDescriptors = CommandSecurityLevelDescriptor.ParseCommandSecurityLevels(childNode);
                        break;

                    case "Group":
                        GroupDescriptor.Parse(childNode, _groupDescriptors);
                        break;

                    // Both momentary element kinds share one parser and go into the function table
                    // alongside ordinary functions.
                    case "MomentaryFunction":
                    case "MomentaryBooleanFunction":
                        MomentaryFunctionDescriptor.Parse(_sidAttributes.Schema, childNode, _functionDescriptors, _enumerationDescriptors);
                        break;

                    case "LogicManager":
                        LogicManagerDescriptor.Parse(childNode, _logicMgrDescriptors, _enumerationDescriptors);
                        break;

                    // Structure items receive the structure and parameter tables as filled so far.
                    case "StructureItem":
                        StructureParameterDescriptor.Parse(childNode, _structureParameterDescriptors, _structureDescriptors, _parameterDescriptors, string.Empty);
                        break;

                    // Unknown elements are traced and skipped rather than failing the parse.
                    default:
                        Trace.WriteLine(string.Format("Unsupported element ({0}) found in Service Interface Definition in SID File.", childNode.Name), "SID Parser");
                        break;
                }
            }

            // Runs after all functions and commands are parsed, because it looks up the save
            // function by name in the finished function table.
            ValidateNonVolatileProtocol();

            ValidateParameterDependencies();

            // Runs after parameter pruning, so lookup tables are checked against the parameter
            // table with invalid parameters already removed.
            ValidateLookupTableDependencies();

        }

        /// <summary>
        /// This methods checks that all the dependencies of parameters can be fulfilled.
        /// If a parameter does not have its dependencies beeing fulfilled; then it will
        /// not exist in the parameter descriptors.
        /// </summary>
        private void ValidateParameterDependencies()
        {
            // Names are collected first and removed after the loop, because removing from a
            // Hashtable while enumerating its Values throws InvalidOperationException.
            List<ParameterName> invalidParameterNames = new List<ParameterName>();
            foreach (ParameterDescriptor paramdesc in _parameterDescriptors.Values)
            {
                // This is a single pass, so every parameter is checked against the table as it was
                // before any removal in this pass.
                if (!paramdesc.ValidateDependencies(_parameterDescriptors))
                {
                    invalidParameterNames.Add(paramdesc.Name);
                }
            }
            invalidParameterNames.ForEach(delegate(ParameterName invalid) { _parameterDescriptors.Remove(invalid); });
        }

        private void ValidateLookupTableDependencies()
        {
            // Uses the same collect-then-remove pattern as ValidateParameterDependencies, for the
            // same reason.
            List<ParameterName> invalidLookupTable = new List<ParameterName>();
            foreach (LookupTableDescriptor lookupTable in _lookupTableDescriptors.Values)
            {
                if (!lookupTable.HasValidDependencies(_parameterDescriptors))
                {
                    invalidLookupTable.Add(lookupTable.Name);
                }
            }
            invalidLookupTable.ForEach(delegate(ParameterName invalid) { _lookupTableDescriptors.Remove(invalid); });
        }

        private void ParseSettingsPolicies(XmlNode settingsPoliciesNode)
        {
            // Attributes other than the three named ones are ignored. XmlConvert.ToBoolean accepts
            // "true", "false", "1" and "0", and throws FormatException for anything else;
            // ParseDescriptors wraps that exception.
            foreach (XmlNode attribute in settingsPoliciesNode.Attributes)
            {
                if (attribute.Name.Equals("AllowGroupCombinations"))
                {
                    _allowSettingsGroupCombinations = XmlConvert.ToBoolean(attribute.Value);
                }

                if (attribute.Name.Equals("StrictConversion"))
                {
                    _enforceStrictSettingsConversion = XmlConvert.ToBoolean(attribute.Value);
                }

                if (attribute.Name.Equals("AllowPartial"))
                {
                    _allowPartialSettingsCreation = XmlConvert.ToBoolean(attribute.Value);
                }
            }

            foreach (XmlNode childNode in settingsPoliciesNode.ChildNodes)
            {
                if (childNode.Name.Equals("PreLoadFunction"))
                {
                    _preSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.Schema, childNode);
                    // Hashtable.Add throws ArgumentException if a function with this name is
                    // already stored. That exception is not one of the types ParseDescriptors
                    // wraps.
                    _functionDescriptors.Add(_preSettingsLoadFunction.Name, _preSettingsLoadFunction);
                }
                if (childNode.Name.Equals("PostLoadFunction"))
                {
                    _postSettingsLoadFunction = new FunctionDescriptor(_sidAttributes.Schema, childNode);
                    _functionDescriptors.Add(_postSettingsLoadFunction.Name, _postSettingsLoadFunction);
                }
            }

            // The two functions must come as a pair. For example, a PreLoadFunction without a
            // PostLoadFunction throws, while neither or both pass.
            if (((_preSettingsLoadFunction == null) && (_postSettingsLoadFunction != null)) ||
                ((_postSettingsLoadFunction == null) && (_preSettingsLoadFunction != null)))
            {
                throw new FormatException("Missing Settings Pre-Load or Post-Load function");
            }

            // Strict specification compatibility forces strict conversion even when
            // StrictConversion is "false". It applies only when a SettingsPolicies element exists,
            // because this check runs only here.
            if (SidAttributes.StrictSpecificationCompatibility)
            {
                _enforceStrictSettingsConversion = true;
            }
        }

        /// <summary>
        /// Parse the non-volatile protocol attribute.
        /// </summary>
        /// <param name="nonVolatileNode">NonVolatileProtocol node</param>
        private void ParseNonVolatileProtocol(XmlNode nonVolatileNode)
        {
            // Only the Type attribute sets the protocol. Any other attribute is traced and
            // skipped.
            foreach (XmlNode nonVolatileAttribute in nonVolatileNode.Attributes)
            {
                if (!nonVolatileAttribute.Name.Equals("Type"))
                {
                    Trace.WriteLine("Missing NonVolatileProtocol element in SID file.", "SID Parser");
                    continue;
                }
                try
                {
                    // Enum.Parse here is case-sensitive and also accepts a numeric string. A name
                    // that is not a member throws ArgumentException, which is rethrown as
                    // FormatException. The value may still be changed by later commands or by
                    // validation.
                    _nonVolatileProtocol = (NonVolatileProtocolType)Enum.Parse(typeof(NonVolatileProtocolType), nonVolatileAttribute.Value);
                }
                catch (ArgumentException)
                {
                    throw new FormatException("Invalid NonVolatileProtocol type");
                }
            }
        }

        /// <summary>
        /// Validate that the non volatile protocol was the correct one. The protocol type determines which functions are defined in the SID file,
        /// and the API will use the protocol type to know which functions are available.
        /// </summary>
        private void ValidateNonVolatileProtocol()
        {
            // None and ServlinkSaveValues need no save function. Every other type requires one
            // under the current save function name.
            if ((_nonVolatileProtocol == NonVolatileProtocolType.None) || (_nonVolatileProtocol == NonVolatileProtocolType.ServlinkSaveValues))
            {
                // Nothing to do. Nothing to verify.
            }
            else
            {
                // The lookup uses "SaveValues" unless a SaveValues command supplied a different
                // Ref; for example, a reference to "StoreAll" makes this look up "StoreAll".
                object saveValuesObj = _functionDescriptors[new ParameterName(NonVolatileSaveProtocolFunctionName)];
                if (saveValuesObj == null)
                {
                    if (_xmlReader != null)
                    {
                        _xmlReader.Close();
                    }
                    throw new FormatException("Missing SaveValues function in SID file.");
                }

                // These checks are not chained with else, so the last matching type decides. A
                // save function of none of these types leaves the protocol as it was.
                if (saveValuesObj is FunctionDescriptor)
                {
                    _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup;
                }
                if (saveValuesObj is LegacyFunction1Descriptor)
                {
                    _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup1;
                }
                if (saveValuesObj is LegacyFunction2Descriptor)
                {
                    _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup2;
                }
                if (saveValuesObj is LegacyFunction3Descriptor)
                {
                    _nonVolatileProtocol = NonVolatileProtocolType.LegacyNonVolatileGroup3;
                }
            }
        }

        private void ParseCommands(XmlNode childNode)
        {
            // Each child of Commands must be SaveValues, LockIO or Command. Any other name aborts
            // parsing with a FormatException.
            foreach (XmlNode commandNode in childNode.ChildNodes)
            {
                if (commandNode.Name.Equals("SaveValues"))
                {
                    ParseSaveValues(commandNode);
                }
                else if (commandNode.Name.Equals("LockIO"))
                {
                    LockIOCommand = new FunctionCommandDescriptor(commandNode);
                }
                else if (commandNode.Name.Equals("Command")) // Security Level Definition
                {
                    // Appends to whatever list the field holds at this point. A later
                    // CommandSecurityLevels element replaces that list.
                    _commandSecurityLevelDescriptors.Add(new CommandSecurityLevelDescriptor(commandNode));
                }
                else
                {
                    throw new FormatException("Unexpected command specified.");
                }
            }
        }

        private void ParseSaveValues(XmlNode commandNode)
        {
            // A SaveValues command with no references leaves the protocol as ServlinkSaveValues,
            // which ValidateNonVolatileProtocol accepts without a save function.
            _nonVolatileProtocol = NonVolatileProtocolType.ServlinkSaveValues;

            // Each reference sets the save function name and switches the protocol to
            // NonVolatileGroup. With several references, the last one's name is kept.
            foreach (XmlNode commandReference in commandNode.ChildNodes)
            {
                // Only FunctionReference children are allowed, and anything else aborts parsing.
                if (!commandReference.Name.Equals("FunctionReference"))
                {
                    throw new FormatException("Unexpected command reference: " + commandReference.Name);
                }

                string functionReferenceName = string.Empty;
                foreach (XmlAttribute commandAttribute in commandReference.Attributes)
                {
                    // Ref is the only attribute allowed on a FunctionReference.
                    if (!commandAttribute.Name.Equals("Ref"))
                    {
                        throw new FormatException("Unexpected function reference: " + commandAttribute.Name);
                    }

                    functionReferenceName = commandAttribute.Value;
                }

                // Ensure that the mapping to the correct function is created
                NonVolatileSaveProtocolFunctionName = functionReferenceName;
                // With NonVolatileGroup set, ValidateNonVolatileProtocol later requires a function
                // under the referenced name, and may refine the protocol from that function's
                // descriptor type.
                _nonVolatileProtocol = NonVolatileProtocolType.NonVolatileGroup;
            }
        }

        /// <summary>
        /// Gets all the paramters and arrays that have a datatype that is not available in the other document, but is available in this
        /// SID document.
        /// </summary>
        /// <param name="otherSidDocument">The loaded SID (other than this one) for comparison.</param>
        /// <param name="missingCallback">The function to call to indicate a parameter is missing in the other SID.</param>
        private void GetMissingParameters(SidDocument otherSidDocument, Action<IParameterDescriptor> missingCallback)
        {
            // A name counts as present if any of the other document's five tables holds it, so a
            // name that only changed kind is not reported as missing. The same test is repeated
            // for each of this document's tables.
            foreach (ParameterDescriptor loopParameter in ParameterDescriptors.Values)
            {
                if (!(otherSidDocument.ParameterDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.ArrayDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.LogicManagerDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.StructureParameterDescriptors.ContainsKey(loopParameter.Name) ||
                      otherSidDocument.LookupTableDescriptors.Contains(loopParameter.Name)))
                {
                    missingCallback(loopParameter);
                }
            }
            // Array entries are read as ParameterDescriptor, so every value in the array table
            // must be of that type, or the loop throws InvalidCastException.
            foreach (ParameterDescriptor loopParameter in ArrayDescriptors.Values)
            {
                if (!(otherSidDocument.ParameterDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.ArrayDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.LogicManagerDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.StructureParameterDescriptors.ContainsKey(loopParameter.Name) ||
                      otherSidDocument.LookupTableDescriptors.Contains(loopParameter.Name)))
                {
                    missingCallback(loopParameter);
                }
            }
            foreach (LogicManagerDescriptor loopParameter in LogicManagerDescriptors.Values)
            {
                if (!(otherSidDocument.ParameterDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.ArrayDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.LogicManagerDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.StructureParameterDescriptors.ContainsKey(loopParameter.Name) ||
                      otherSidDocument.LookupTableDescriptors.Contains(loopParameter.Name)))
                {
                    missingCallback(loopParameter);
                }
            }
            foreach (LookupTableDescriptor loopParameter in LookupTableDescriptors.Values)
            {
                if (!(otherSidDocument.ParameterDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.ArrayDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.LogicManagerDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.StructureParameterDescriptors.ContainsKey(loopParameter.Name) ||
                      otherSidDocument.LookupTableDescriptors.Contains(loopParameter.Name)))
                {
                    missingCallback(loopParameter);
                }
            }
            foreach (StructureParameterDescriptor loopParameter in StructureParameterDescriptors.Values)
            {
                if (!(otherSidDocument.ParameterDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.ArrayDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.LogicManagerDescriptors.Contains(loopParameter.Name) ||
                      otherSidDocument.StructureParameterDescriptors.ContainsKey(loopParameter.Name) ||
                      otherSidDocument.LookupTableDescriptors.Contains(loopParameter.Name)))
                {
                    missingCallback(loopParameter);
                }
            }
        }

        private void GetParameterDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Categories are processed in this fixed order, so callbacks arrive grouped:
            // parameters, arrays, logic managers, lookup tables, then structures.
            GetBasicParameterDifferences(otherSidDocument, sidDifferencesCallback);

            GetArrayDifferences(otherSidDocument, sidDifferencesCallback);

            GetLogicManagerDifferences(otherSidDocument, sidDifferencesCallback);

            GetLookupTableDifferences(otherSidDocument, sidDifferencesCallback);

            GetStructureDifferences(otherSidDocument, sidDifferencesCallback);
        }

        /// <summary>
        /// Gets the differences in basic parameters.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="sidDifferencesCallback"></param>
        private void GetBasicParameterDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (ParameterDescriptor loopParameter in ParameterDescriptors.Values.Cast<ParameterDescriptor>())
            {
                if (otherSidDocument.ParameterDescriptors.Contains(loopParameter.Name))
                {
                    object otherParameter = otherSidDocument.ParameterDescriptors[loopParameter.Name];
                    // A same-named entry of the same kind is compared by the descriptor's own
                    // Compare. The as cast yields null if the other table holds a different type.
                    loopParameter.Compare(otherParameter as ParameterDescriptor, sidDifferencesCallback);
                    continue;
                }

                // When the name is absent from the same kind's table, the other tables are
                // searched for a kind change.
                CheckDataTypeChanged(otherSidDocument, loopParameter, sidDifferencesCallback);
            }
        }

        /// <summary>
        /// Gets the differences for arrays.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="sidDifferencesCallback"></param>
        private void GetArrayDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            foreach (ParameterDescriptor loopParameter in ArrayDescriptors.Values.Cast<ParameterDescriptor>())
            {
                if (otherSidDocument.ArrayDescriptors.Contains(loopParameter.Name))
                {
                    ParameterDescriptor otherArrayDescriptor = otherSidDocument.ArrayDescriptors[loopParameter.Name] as ParameterDescriptor;
                    // Same pattern as for basic parameters, applied to the other document's array
                    // table.
                    loopParameter.Compare(otherArrayDescriptor, sidDifferencesCallback);
                    continue;
                }

                CheckDataTypeChanged(otherSidDocument, loopParameter, sidDifferencesCallback);
            }
        }

        /// <summary>
        /// Gets the difference in the logic manager descriptors for this descriptor.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="sidDifferencesCallback"></param>
        private void GetLogicManagerDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Logic managers are matched by name against the other document's logic manager table
            // first.
            foreach (LogicManagerDescriptor loopParameter in LogicManagerDescriptors.Values.Cast<LogicManagerDescriptor>())
            {
                if (otherSidDocument.LogicManagerDescriptors.Contains(loopParameter.Name))
                {
                    LogicManagerDescriptor otherLogicManagerDesriptor = otherSidDocument.LogicManagerDescriptors[loopParameter.Name] as LogicManagerDescriptor;
                    loopParameter.Compare(otherLogicManagerDesriptor, sidDifferencesCallback);
                    continue;
                }
                CheckDataTypeChanged(otherSidDocument, loopParameter, sidDifferencesCallback);
            }
        }

        /// <summary>
        /// Gets the differences in the lookup table descriptors for this descriptor.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="sidDifferencesCallback"></param>
        private void GetLookupTableDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Lookup tables are matched by name against the other document's lookup table table
            // first.
            foreach (LookupTableDescriptor loopParameter in LookupTableDescriptors.Values.Cast<LookupTableDescriptor>())
            {
                if (otherSidDocument.LookupTableDescriptors.Contains(loopParameter.Name))
                {
                    LookupTableDescriptor otherLookupTableDesriptor = otherSidDocument.LookupTableDescriptors[loopParameter.Name] as LookupTableDescriptor;
                    loopParameter.Compare(otherLookupTableDesriptor, sidDifferencesCallback);
                    continue;
                }
                CheckDataTypeChanged(otherSidDocument, loopParameter, sidDifferencesCallback);
            }
        }

        /// <summary>
        /// Gets the differences in the structure parameteres for this descriptor.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="sidDifferencesCallback"></param>
        private void GetStructureDifferences(SidDocument otherSidDocument, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Structures are looked up with ContainsKey on the typed dictionary, so no cast is
            // needed for the other descriptor.
            foreach (StructureParameterDescriptor loopParameter in StructureParameterDescriptors.Values.Cast<StructureParameterDescriptor>())
            {
                if (otherSidDocument.StructureParameterDescriptors.ContainsKey(loopParameter.Name))
                {
                    StructureParameterDescriptor otherStructureParameter = otherSidDocument.StructureParameterDescriptors[loopParameter.Name];
                    loopParameter.Compare(otherStructureParameter, sidDifferencesCallback);
                    continue;
                }
                CheckDataTypeChanged(otherSidDocument, loopParameter, sidDifferencesCallback);
            }
        }

        /// <summary>
        /// Checks to see if other SID files contains a parameter of the same name, but with a different datatype.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="descriptor"></param>
        /// <param name="sidDifferencesCallback"></param>
        private void CheckDataTypeChanged(SidDocument otherSidDocument, IParameterDescriptor descriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
            // The other document's tables are searched in this order: parameters, arrays, logic
            // managers, structures, then lookup tables. Only the first hit is reported. A name
            // found nowhere produces no call here; when Compare is the caller,
            // GetMissingParameters has already reported that name as added. Example: "Speed" as a
            // parameter here and as an array there yields one ParameterChanged call with DataType.
            if (otherSidDocument.ParameterDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor, otherSidDocument.ParameterDescriptors[descriptor.Name] as IParameterDescriptor, new List<ParameterDifferenceType> { ParameterDifferenceType.DataType});
            }
            else if (otherSidDocument.ArrayDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor, otherSidDocument.ArrayDescriptors[descriptor.Name] as IParameterDescriptor, new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
            }
            else if (otherSidDocument.LogicManagerDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor, otherSidDocument.LogicManagerDescriptors[descriptor.Name] as IParameterDescriptor, new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
            }
            else if (otherSidDocument.StructureParameterDescriptors.ContainsKey(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor, otherSidDocument.StructureParameterDescriptors[descriptor.Name], new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
            }
            else if (otherSidDocument.LookupTableDescriptors.Contains(descriptor.Name))
            {
                sidDifferencesCallback.ParameterChanged(descriptor, otherSidDocument.LookupTableDescriptors[descriptor.Name] as IParameterDescriptor, new List<ParameterDifferenceType> { ParameterDifferenceType.DataType });
            }
        }
    }
}
