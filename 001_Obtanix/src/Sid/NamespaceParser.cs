/*
 * Walks one Namespace element and its children, passing each recognised child to the matching
 * parser along with the same shared dictionaries. As a result the whole tree fills one flat set of
 * descriptors keyed by dotted full names. The namespace's name is pushed onto the shared path
 * stack before its children are read and popped afterwards, and GetNamePrefix turns the current
 * stack into the prefix each child receives. Nested Namespace elements recurse with the same
 * stack, so children are parsed in document order, and anything a later child looks up must come
 * earlier in the file.
 */
using System.Xml;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class NamespaceParser
    {
        private readonly XmlNode _namespaceNode;
        private string _name;
        private readonly Hashtable _lookupTableDescriptors;
        private readonly Hashtable _arrayDescriptors;
        private readonly Hashtable _parameterDescriptors;
        private readonly Hashtable _constantDescriptors;
        private readonly Hashtable _enumerationDescriptors;
        private readonly IDictionary _eventStatusDescriptors;
        private readonly IDictionary _logicMgrDescriptors;
        private readonly IDictionary _bitVectorEventDescriptors;
        private readonly Dictionary<string, StructureDescriptor> _structureDescriptors;
        private readonly Dictionary<ParameterName, StructureParameterDescriptor> _structureParameterDescriptors;
        /// <summary>
        /// Shared with the parent and child parsers; it holds one name per open namespace, with the
        /// innermost on top.
        /// </summary>
        private readonly Stack _fullNamePath;
        private readonly string _schemaVersion;                                        
        public NamespaceParser(string schemaVersion, XmlNode namespaceNode, Hashtable lookupTableDescriptors, Hashtable arrayDescriptors, Hashtable parameterDescriptors, Hashtable constantDescriptors, 
            Hashtable enumerationDescriptors, IDictionary eventStatusDescriptors, IDictionary bitVectorEventDescriptors, IDictionary logicMgrDescriptors,
            Dictionary<string, StructureDescriptor> structureDescriptors, Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, Stack fullNamePath)
        {
            this._schemaVersion = schemaVersion;
            this._namespaceNode         = namespaceNode;
            this._lookupTableDescriptors = lookupTableDescriptors;
            this._arrayDescriptors      = arrayDescriptors;
            this._parameterDescriptors  = parameterDescriptors;
            this._constantDescriptors   = constantDescriptors;
            this._enumerationDescriptors = enumerationDescriptors;
            this._eventStatusDescriptors = eventStatusDescriptors;
            this._bitVectorEventDescriptors = bitVectorEventDescriptors;
            this._logicMgrDescriptors = logicMgrDescriptors;
            this._structureDescriptors = structureDescriptors;
            this._structureParameterDescriptors = structureParameterDescriptors;
            this._fullNamePath          = fullNamePath;
        }

        public void ParseNamespace()
        {
            foreach (XmlNode attrNode in this._namespaceNode.Attributes)
            {
                if (attrNode.Name.Equals("Name"))
                {
                    // DecodeName turns XML-escaped sequences such as _x0020_ back into characters;
                    // the dots are then doubled so that single dots separate namespace levels.
                    this._name = XmlConvert.DecodeName(attrNode.Value);
                    this._name = this._name.Replace(".", "..");
                    this._fullNamePath.Push(this._name);
                }
                else
                {
                    Trace.WriteLine($"Unexpected attribute ({attrNode.Name}) in Data Item ({this._name}) in SID file.", "SID Parser");
                }
            }
            // Without a name nothing was pushed, so returning here, before the Pop, keeps the
            // stack balanced.
            if (this._name == null)
            {
                Trace.WriteLine("Missing name attribute in Namespace definition in SID file.", "SID Parser");
                return;
            }

            foreach (XmlNode elementNode in this._namespaceNode.ChildNodes)
            {
                if (elementNode.Name.Equals("Namespace"))
                {
                    var namespaceParser = new NamespaceParser(_schemaVersion, elementNode, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors, _constantDescriptors, 
                                             _enumerationDescriptors, _eventStatusDescriptors, _bitVectorEventDescriptors, _logicMgrDescriptors, _structureDescriptors,
                                             _structureParameterDescriptors, _fullNamePath);
                    namespaceParser.ParseNamespace();
                }
                else if (elementNode.Name.Equals("DataItem"))
                {
                    var dataItemParser = new DataItemParser(_schemaVersion, elementNode, _arrayDescriptors, _parameterDescriptors, _enumerationDescriptors, GetNamePrefix());
                    dataItemParser.ParseDataItem();
                }
                else if (elementNode.Name.Equals("Constant"))
                {
                    ConstantDescriptor.Parse(_schemaVersion, elementNode, _constantDescriptors, GetNamePrefix());
                }
                else if (elementNode.Name.Equals("LookupTable"))
                {
                    // Unlike the other parsers here, the lookup table parser receives no name
                    // prefix.
                    var lookupTableParser = new LookupTableParser(elementNode, _lookupTableDescriptors, _arrayDescriptors, _parameterDescriptors );
                    lookupTableParser.ParseTable();
                }
                else if (elementNode.Name.Equals("Enumeration"))
                {
                    EnumerationDescriptor.Parse(elementNode, _enumerationDescriptors, GetNamePrefix());
                }
                else if (elementNode.Name.Equals("EventStatus"))
                {
                    EventStatusDescriptor.Parse(_schemaVersion, elementNode, _eventStatusDescriptors, _enumerationDescriptors, GetNamePrefix());
                }
                else if (elementNode.Name.Equals("LogicManager"))
                {
                    LogicManagerDescriptor.Parse(elementNode, _logicMgrDescriptors, GetNamePrefix(), _enumerationDescriptors);
                }
                else if ( elementNode.Name.Equals("Structure" ) ) 
                {
                    StructureDescriptor.Parse( elementNode, _schemaVersion, _structureDescriptors, this._enumerationDescriptors, GetNamePrefix() );
                }
                else if (elementNode.Name.Equals("StructureItem"))
                {
                    StructureParameterDescriptor.Parse(elementNode, _structureParameterDescriptors, _structureDescriptors, _parameterDescriptors, GetNamePrefix());
                }
                else
                {
                    Trace.WriteLine($"Unsupported element ({elementNode.Name}) found in Namespace ({this._name}) in SID file.", "SID Parser");
                }
            }

            // Matches the push above, so sibling namespaces do not inherit this name in their
            // prefixes.
            _fullNamePath.Pop();
        }

        /// <summary>
        /// Stack enumeration starts at the top, so each step puts an outer name in front. Example:
        /// with "Root" pushed and then "Sub", the loop gives "Sub." and then "Root.Sub."; an empty
        /// stack returns null.
        /// </summary>
        private string GetNamePrefix()
        {
            string namePrefix = null;

            IEnumerator pathEnumerator = _fullNamePath.GetEnumerator();

            while (pathEnumerator.MoveNext())
            {
                namePrefix = pathEnumerator.Current + "." + namePrefix;
            }

            return namePrefix;
        }
    }
}
