#region Using Directives

using System; 
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Obtanix.Utility;
using System.Reflection;

#endregion Using Directives

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Contains information related to a look-up table.
    /// </summary>
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor, ISerializable
    {
        private readonly ParameterDescriptor _outputArrayDescriptor;

        private readonly ParameterDescriptor[] _indexArrayDescriptors;

        private readonly ParameterName[] _inputParameterNames;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="outputArrayDescriptor">Output descriptor.</param>
        /// <param name="indexArrayDescriptors">Index descriptors.</param>
        /// <param name="inputParameterNames">Input names.</param>
        public LookupTableDescriptor(ParameterDescriptor outputArrayDescriptor, ParameterDescriptor[] indexArrayDescriptors,
                                     ParameterName[] inputParameterNames)
        {
            _outputArrayDescriptor = outputArrayDescriptor;
            _indexArrayDescriptors = indexArrayDescriptors;
            _inputParameterNames = inputParameterNames;
        }

#pragma warning disable IDE0051 // Remove unused private members
        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        /// <param name="info">Info.</param>
        /// <param name="context">Context.</param>
        protected LookupTableDescriptor(SerializationInfo info, StreamingContext context)
        {
            // The stream key is "_indexInputParameterNames" although the field is
            // _inputParameterNames; it must match the key GetObjectData writes, so renaming either
            // side alone breaks reading of existing streams.
            _inputParameterNames = (ParameterName[])info.GetValue("_indexInputParameterNames", typeof(ParameterName[]));
            _outputArrayDescriptor = (ParameterDescriptor)info.GetValue("_outputArrayDescriptor", typeof(ParameterDescriptor));
            _indexArrayDescriptors =
                (ParameterDescriptor[])info.GetValue("_indexArrayDescriptors", typeof(ParameterDescriptor[]));
        }

        /// <summary>
        /// Runs after the whole graph is deserialized, so each index array's data type descriptor
        /// exists when the flag is set. The flag is not stored in the stream, so every index array
        /// of a deserialized table is marked monotonic-restricted again here.
        /// </summary>
        [OnDeserialized]
        void EnsureIndicesAreMonotonicRestricted(StreamingContext context)
        {
            // Every index array is assumed to have an IArrayDescriptor data type; any other type
            // throws InvalidCastException during deserialization.
            Array.ForEach(_indexArrayDescriptors, delegate(ParameterDescriptor indexDesc)
            {
                ((IArrayDescriptor) indexDesc.DataTypeDescriptor).IsMonotonicRestricted = true;
            });
        }
#pragma warning restore IDE0051 // Remove unused private members

        /// <summary>
        /// Gets the serialization information.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_outputArrayDescriptor", _outputArrayDescriptor);
            info.AddValue("_indexArrayDescriptors", _indexArrayDescriptors);
            // Written under "_indexInputParameterNames" to match the key the deserialization
            // constructor reads; keep the two in step.
            info.AddValue("_indexInputParameterNames", _inputParameterNames);
        }

        /// <summary>
        /// Full name for this parameter.
        /// </summary>
        public ParameterName Name => _outputArrayDescriptor.Name;

        /// <summary>
        /// Number of indices.
        /// </summary>
        public int IndexCount => _indexArrayDescriptors.Length;

        /// <summary>
        /// Output array descriptor.
        /// </summary>
        public ParameterDescriptor OutputArrayDescriptor => _outputArrayDescriptor;

        /// <summary>
        /// Index array descriptors.
        /// </summary>
        public ParameterDescriptor[] IndexArrayDescriptors => _indexArrayDescriptors;

        /// <summary>
        /// Input parameter names
        /// </summary>
        public ParameterName[] InputParameterNames => _inputParameterNames;

        /// <summary>
        /// Lookup table array descriptors (outputs + indices)
        /// </summary>
        public ParameterDescriptor[] LookupTableArrayDescriptors
        {
            get
            {
                ParameterDescriptor[] descriptors = new ParameterDescriptor[1 + _indexArrayDescriptors.Length];
                descriptors[0] = _outputArrayDescriptor;
                for (int i = 0; i < _indexArrayDescriptors.Length; ++i)
                {
                    descriptors[i + 1] = _indexArrayDescriptors[i];
                }
                return descriptors;
            }
        }

        /// <summary>
        /// Indicates that the lookup table is range indexing.
        /// </summary>
        public bool IsRangeIndexing
        {
            get
            {
                // The product starts at 1, so a table with no index arrays compares the output
                // size against 1.
                int inputProduct = 1;
                foreach (ParameterDescriptor index in _indexArrayDescriptors)
                {
                    // Multiplies the index array sizes; for example, index sizes 4 and 5 give 20,
                    // and an output of size 20 is a full grid, not range indexing.
                    inputProduct *= ((IArrayDescriptor) index.DataTypeDescriptor).Size;
                }

                // Any output size other than the product of the index sizes counts as range
                // indexing, whether it is larger or smaller.
                return ((IArrayDescriptor) _outputArrayDescriptor.DataTypeDescriptor).Size != inputProduct;
            }
        }

        /// <summary>
        /// Indicates whether one or more of the subsystems is hidden.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                foreach (ParameterDescriptor arrayDescriptor in LookupTableArrayDescriptors)
                {
                    if (arrayDescriptor.IsHidden)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Indicates whether this parameter can be searched by the Explorer.
        /// </summary>
        public bool SupportsTextSearch => false;

        /// <summary>
        /// Indicates whether settings can be created from the default values of the arrays.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                // Needs at least one setting array. The output must have an initial value if it is
                // a setting, and so must every index array that is a setting; arrays that are not
                // settings are exempt.
                return IsSetting && (!_outputArrayDescriptor.IsSetting || _outputArrayDescriptor.InitialValue != null) &&
                       _indexArrayDescriptors.Where(array => array.IsSetting).All(array => array.InitialValue != null);
            }
        }

        /// <summary>
        /// Indicates whether this is a setting.
        /// </summary>
        public bool IsSetting
        {
            get { return _outputArrayDescriptor.IsSetting || _indexArrayDescriptors.Any(arrayDescriptor => arrayDescriptor.IsSetting); }
        }

        /// <summary>
        /// Returns this instance as a string.
        /// </summary>
        public override string ToString()
        {
            return _outputArrayDescriptor.Name.DisplayName;
        }

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes only the output name, which matches Equals, since two lookup tables are equal
            // only when their output names are equal.
            return _outputArrayDescriptor.Name.GetHashCode();
        }

        /// <summary>
        /// Indicates whether this instance is equal to the specified object.
        /// </summary>
        /// <param name="obj">Object to compare against.</param>
        public override bool Equals(object obj)
        {
            LookupTableDescriptor testLookupTable = obj as LookupTableDescriptor;
            if (testLookupTable == null)
            {
                // A non-lookup-table argument, or null, falls back to reference equality and so
                // returns false.
                return base.Equals(obj);
            }

            if (!_outputArrayDescriptor.Name.Equals(testLookupTable._outputArrayDescriptor.Name))
            {
                return false;
            }

            if (!Equals(_outputArrayDescriptor, testLookupTable._outputArrayDescriptor))
            {
                return false;
            }

            // Only the input name counts are compared here; the names themselves are not part of
            // equality.
            if (_inputParameterNames.Length != testLookupTable._inputParameterNames.Length)
            {
                return false;
            }

            // Each of the other table's index arrays is matched by display name, not by position,
            // so a reordering of the same index arrays still compares equal.
            for (int i = 0; i < testLookupTable._indexArrayDescriptors.Length; ++i)
            {
                // If two index arrays share a display name, GetIndexArray always returns the first
                // one.
                IArrayDescriptor arrayDescriptor = GetIndexArray(testLookupTable._indexArrayDescriptors[i].Name.DisplayName);
                if (arrayDescriptor == null)
                {
                    return false;
                }

                // Compares the array data types of the two index arrays.
                if (!arrayDescriptor.Equals(testLookupTable._indexArrayDescriptors[i].DataTypeDescriptor))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares this lookup table against another lookup table.
        /// </summary>
        /// <param name="otherDescriptor">Lookup table to compare against.</param>
        /// <param name="sidDifferencesCallback">Object to iteratively report differences to.</param>
        public void Compare(LookupTableDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
            // Child comparisons report into this local collector so that their differences can be
            // merged with the top-level ones and reported in a single ParameterChanged call.
            SidDifferenceCallback reportCallback = new SidDifferenceCallback();
            List<ParameterDifferenceType> topLevelDifferences = new List<ParameterDifferenceType>();

            // Compare the lengths of the input arrays.
            if (otherDescriptor.IndexArrayDescriptors.Length != IndexArrayDescriptors.Length)
            {
                // A different number of index arrays is reported as a data type change, and then
                // no index arrays are compared one by one.
                topLevelDifferences.Add(ParameterDifferenceType.DataType);
            }
            else
            {
                // Compare all the input arrays.
                int i = 0;
                // Index arrays are paired by position. The first name mismatch is reported as a
                // data type change and stops the loop, so arrays after it are not compared.
                foreach (ParameterDescriptor indexArrayDescriptor in IndexArrayDescriptors)
                {
                    ParameterDescriptor otherIndexArrayDescriptor = otherDescriptor.IndexArrayDescriptors[i];
                    if (Equals(indexArrayDescriptor.Name, otherIndexArrayDescriptor.Name))
                    {
                        indexArrayDescriptor.Compare(otherIndexArrayDescriptor, reportCallback);
                    }
                    else
                    {
                        topLevelDifferences.Add(ParameterDifferenceType.DataType);
                        break;
                    }
                    ++i;
                }
            }

            // Compare the output arrays.
            if (Equals(OutputArrayDescriptor.Name, otherDescriptor.OutputArrayDescriptor.Name))
            {
                OutputArrayDescriptor.Compare(otherDescriptor.OutputArrayDescriptor, reportCallback);
            }
            else
            {
                topLevelDifferences.Add(ParameterDifferenceType.DataType);
            }

            // Report all different differences.
            topLevelDifferences.AddRange(reportCallback.Differences);
            if (topLevelDifferences.Count > 0)
            {
                // Distinct collapses repeated kinds, for example several index arrays each
                // reporting DataType. Nothing is reported when there are no differences.
                sidDifferencesCallback.ParameterChanged(this, otherDescriptor, topLevelDifferences.Distinct());
            }
        }

        /// <summary>
        /// Checks the output and index arrays against the full set of parameter descriptors keyed
        /// by ParameterName. It traces the first problem it finds and returns false.
        /// </summary>
        internal bool HasValidDependencies(IDictionary parameterDescriptors)
        {
            if (!_outputArrayDescriptor.ValidateDependencies(parameterDescriptors))
            {
                return false;
            }

            // There should be one input parameter name reference for each array name.
            if (_indexArrayDescriptors.Length != _inputParameterNames.Length)
            {
                Trace.WriteLine("Lookup table " + Name + " has an inconsistent count of inputs and index arrays", "SID");
                return false;
            }

            for (int i = 0; i < _indexArrayDescriptors.Length; ++i)
            {
                // Position i of the input names pairs with index array i, which is why the two
                // counts must match above.
                if (!parameterDescriptors.Contains(_inputParameterNames[i]))
                {
                    Trace.WriteLine("Lookup table " + Name + " references undefined input " + _inputParameterNames[i], "SID");
                    return false;
                }

                if (!AreSameDataType(_indexArrayDescriptors[i], (ParameterDescriptor)parameterDescriptors[_inputParameterNames[i]]))
                {
                    Trace.WriteLine("Lookup table " + Name + " input type and array type aren't the same.", "SID");
                    return false;
                }

                if (!_indexArrayDescriptors[i].ValidateDependencies(parameterDescriptors))
                {
                    return false;
                }
            }

            return true;
        }

        private bool AreSameDataType(ParameterDescriptor indexArray, ParameterDescriptor inputParam)
        {
            IArrayDescriptor indexArrayDescriptor = (IArrayDescriptor) indexArray.DataTypeDescriptor;
            // The element types must be the same runtime class. A type mismatch is tolerated when
            // both the index array and the input have an expression, since && binds tighter than
            // ||.
            return indexArrayDescriptor.DataTypeDescriptor.GetType() == inputParam.DataTypeDescriptor.GetType() || indexArray.ExpressionDescriptor != null && inputParam.ExpressionDescriptor != null;
        }

        private IArrayDescriptor GetIndexArray(string arrayName)
        {
            // Linear search by display name that returns the first match. A null result means the
            // name is not among the index arrays.
            foreach (ParameterDescriptor indexArray in _indexArrayDescriptors)
            {
                if (indexArray.Name.DisplayName == arrayName)
                {
                    return (IArrayDescriptor) indexArray.DataTypeDescriptor;
                }
            }
            return null;
        }
    }


    /// <summary>
    /// Contains information related to a momentary function.
    /// </summary>
    [Serializable]
    public class MomentaryFunctionDescriptor : IFunctionDescriptor, IParameterDescriptor
    {
        private ParameterName _name;
        private ParameterDescriptor _invokeParameterDescriptor;
        private string _invokeValue;
        private string _defaultValue;
        private float _timeoutTime;

        #region Parsing

        /// <summary>
        /// Parses from a function definition in the Sid, adding the object to the function descriptor collection.
        /// </summary>
        /// <param name="schemaVersion">SID XML schema version.</param>
        /// <param name="functionNode">XML node containing the data.</param>
        /// <param name="functionDescriptors">Collection of function descriptors.</param>
        /// <param name="enumerationDescriptors">Collection of enumeration descriptors.</param>
        /// <exception cref="FormatException" >A required attribute is missing.</exception>
        public static void Parse(string schemaVersion, XmlNode functionNode, IDictionary functionDescriptors, IDictionary enumerationDescriptors)
        {
            // A malformed function is traced and skipped, so the collection gets no entry for it
            // rather than the whole parse failing.
            try
            {
                MomentaryFunctionDescriptor momentaryFunctionDescriptor = new MomentaryFunctionDescriptor(schemaVersion, functionNode, enumerationDescriptors);
                // Hashtable-style Add throws ArgumentException on a duplicate name, and that
                // exception is not caught here.
                functionDescriptors.Add(momentaryFunctionDescriptor.Name, momentaryFunctionDescriptor);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in MomentaryFunctionDescriptor: " + e.Message);
            }
        }

        /// <summary>
        /// Constructs function details from the SID.
        /// </summary>
        /// <param name="schemaVersion">SID XML schema version.</param>
        /// <param name="functionNode">XML representation for the function.</param>
        /// <param name="enumerationDescriptors">Collection of enumeration descriptors.</param>
        /// <exception cref="FormatException" >A required attribute is missing.</exception>
        public MomentaryFunctionDescriptor(string schemaVersion, XmlNode functionNode, IDictionary enumerationDescriptors)
        {
            Hashtable invokeDataItems = new Hashtable();
            foreach (XmlNode attribute in functionNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(attribute.Value);
                }
                else if (attribute.Name.Equals("DefaultValue"))
                {
                    _defaultValue = attribute.Value;
                }
                else if (attribute.Name.Equals("InvokeValue"))
                {
                    _invokeValue = attribute.Value;
                }
                else if (attribute.Name.Equals("TimeoutTime"))
                {
                    // Uses XML number format regardless of the current culture. A malformed number
                    // throws FormatException, which Parse catches.
                    _timeoutTime = XmlConvert.ToSingle(attribute.Value);
                }
                else
                {
                    Trace.WriteLine($"Unexpected attribute ({attribute.Name}) in Function ({_name}) in SID file.", "SID Parser");
                }
            }

            foreach (XmlNode childNode in functionNode.ChildNodes)
            {
                if (childNode.Name.Equals("InvokeDataItem"))
                {
                    new DataItemParser(schemaVersion, childNode, null, invokeDataItems, enumerationDescriptors, null).ParseDataItem();
                }
                else
                {
                    Trace.WriteLine($"Unexpected child node ({childNode.Name}) in Function ({_name}) in SID file.", "SID Parser");
                }
            }

            // Exactly one invoke data item is required. With zero or several,
            // _invokeParameterDescriptor stays null and Validate throws.
            if (invokeDataItems.Count == 1)
            {
                // The Hashtable has no indexer by position, so its single value is taken through
                // an enumerator.
                IEnumerator descriptorEnumerator = invokeDataItems.Values.GetEnumerator();
                descriptorEnumerator.MoveNext();
                _invokeParameterDescriptor = (ParameterDescriptor)descriptorEnumerator.Current;

                // For a Boolean invoke parameter without an explicit default, the default becomes
                // the inverse of the invoke value; for example, an invoke value of "true" gives
                // "false". A non-Boolean invoke value makes ToBoolean throw FormatException here.
                if (_defaultValue == null && _invokeValue != null && _invokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    _defaultValue = XmlConvert.ToString(!XmlConvert.ToBoolean(_invokeValue));
                }
            }

            // Runs last, so that all attributes and the derived default are in place before the
            // checks.
            Validate();
        }

        #endregion Parsing

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="name">Function name.</param>
            /// <param name="invokeParameterDescriptor">Instance of the invoke parameter descriptor.</param>
            /// <param name="defaultValue">Default value for the parameter.</param>
            /// <param name="invokeValue">Value that invokes the function (e.g. 'true' or '1')</param>
            /// <param name="timeoutSeconds">Timeout value for the momentary function.</param>
        public MomentaryFunctionDescriptor(string name, ParameterDescriptor invokeParameterDescriptor, string defaultValue, string invokeValue, float timeoutSeconds)
        {
            // Unlike the XML constructor, this one does not call Validate, so its arguments are
            // not checked.
            _name = new ParameterName(name);
            _timeoutTime = timeoutSeconds;
            _invokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// Full name for this parameter.
        /// </summary>
        public ParameterName Name => _name;

        /// <summary>
        /// Instance of the invoke parameter descriptor.
        /// </summary>
        public ParameterDescriptor InvokeParameterDescriptor => _invokeParameterDescriptor;

        /// <summary>
        /// Default value for the parameter.
        /// </summary>
        public string DefaultValue => _defaultValue;

        /// <summary>
        /// Value that invokes the function (e.g. "true" or "1")
        /// </summary>
        public string InvokeValue => _invokeValue;

        /// <summary>
        /// Timeout value for the momentary function.
        /// </summary>
        public float TimeoutTime => _timeoutTime;

        /// <summary>
        /// Indicates whether this parameter can be searched by the Explorer.
        /// </summary>
        public bool SupportsTextSearch => false;

        /// <summary>
        /// Indicates if this is a hidden function.
        /// </summary>
        public bool IsHidden => _invokeParameterDescriptor.IsHidden;

        private void Validate()
        {
            // The timeout must be strictly positive. A missing TimeoutTime attribute leaves it at
            // 0 and fails here.
            if (_name == null || _invokeParameterDescriptor == null || _invokeValue == null ||
                _timeoutTime <= 0)
            {
                ThrowFormatException();
            }

            try
            {
                // Both the default and the invoke value must parse as the invoke parameter's kind,
                // Boolean or 32-bit integer. A null default fails the parse and is rejected.
                if (_invokeParameterDescriptor.DataTypeDescriptor is BooleanDescriptor)
                {
                    XmlConvert.ToBoolean(_defaultValue);
                    XmlConvert.ToBoolean(_invokeValue);
                }
                else
                {
                    XmlConvert.ToInt32(_defaultValue);
                    XmlConvert.ToInt32(_invokeValue);
                }
            }
            catch (Exception)
            {
                ThrowFormatException();
            }
        }

        private void ThrowFormatException()
        {
            // _name may still be null here, which gives an empty name in the message.
            string exceptionMessage = $"Missing/invalid attribute in Function definition for {_name} in SID file.";
            Trace.WriteLine(exceptionMessage, "SID Parser");
            throw new FormatException(exceptionMessage);
        }
    }


    /// <summary>
    /// Describes an element in a multi-parameter array.
    /// </summary>
    [Serializable]
    public class MultiParamArrayElementDescriptor : ISerializable
    {
        private readonly CommunicationProperties _communicationProperties;
        private uint _nonVolatileGroupId;
        private IDataTypeDescriptor _dataTypeDescriptor;

        #region Parsing

        /// <summary>
        /// Parses an MultiParamArrayElement from the SID XmlNode and adds it to an array list.
        /// </summary>
        /// <param name="schemaVersion">SID XML schema version.</param>
        /// <param name="arrayElementNode">Node to parse from.</param>
        /// <param name="arrayElements">Array to add the element to.</param>
        /// <exception cref="FormatException" >A required attribute is missing.</exception>
        public static void Parse(string schemaVersion, XmlNode arrayElementNode, ArrayList arrayElements)
        {
            try
            {
                arrayElements.Add(new MultiParamArrayElementDescriptor(schemaVersion, arrayElementNode));
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in MultiParamArrayElementDescriptor: " + e.Message);
            }
        }

        /// <summary>
        /// Creates an instance of the descriptor from XML.
        /// </summary>
        /// <param name="schemaVersion">SID XML schema version.</param>
        /// <param name="arrayElementNode">XML representation of the data.</param>
        /// <exception cref="FormatException" >A required attribute is missing.</exception>
        public MultiParamArrayElementDescriptor(string schemaVersion, XmlNode arrayElementNode)
        {
            // Some old SIDs don't have the CommunicationProperties.
            foreach (XmlNode attribute in arrayElementNode.Attributes)
            {
                // The Handle attribute gives communication properties that have only a handle. A
                // CommunicationProperties child parsed later in document order replaces them.
                if (attribute.Name.Equals("Handle"))
                {
                    _communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(attribute.Value), null, null);
                }
                else
                {
                    Trace.WriteLine($"Unexpected attribute ({attribute.Name}) in MultiParamArrayElement in SID file.", "SID Parser");
                }
            }

            foreach (XmlNode childNode in arrayElementNode.ChildNodes)
            {
                if (childNode.Name.Equals("NonVolatileGroupId"))
                {
                    _nonVolatileGroupId = XmlConvert.ToUInt32(childNode.InnerText);
                }
                else if (childNode.Name.Equals("CommunicationProperties"))
                {
                    _communicationProperties = CommunicationProperties.Parse(childNode);
                }
                else if (childNode.Name.Equals("Float") || childNode.Name.Equals("Integer"))
                {
                    // Only Float and Integer child nodes set the data type. The cast fails if the
                    // parser returns something other than a basic type, and the exception is not a
                    // FormatException, so Parse does not catch it.
                    _dataTypeDescriptor = (IBasicDataTypeDescriptor)new DataTypeParser(schemaVersion, null).ParseDataType(childNode);
                }
                else
                {
                    Trace.WriteLine($"Unexpected child node ({childNode.Name}) in MultiParamArrayElement in SID file.", "SID Parser");
                }
            }

            // Communication properties are required, coming from either the Handle attribute or
            // the child node. A missing NonVolatileGroupId or data type is allowed and leaves 0 or
            // null.
            if (_communicationProperties == null)
            {
                Trace.WriteLine($"Missing CommunicationProperties in MultiParamArrayElement definition in SID file.", "SID Parser");
                throw new FormatException($"Missing CommunicationProperties in MultiParamArrayElement definition in SID file.");
            }
        }

        #endregion Parsing

        /// <summary>
        /// Creates an instance of this element descriptor.
        /// </summary>
        /// <param name="communicationProperties">Communication properties for this element.</param>
        /// <param name="nonVolatileGroupId">Data seal group id.</param>
        /// <param name="dataTypeDescriptor">Data type for the element.</param>
        public MultiParamArrayElementDescriptor(CommunicationProperties communicationProperties, uint nonVolatileGroupId, IDataTypeDescriptor dataTypeDescriptor)
        {
            _communicationProperties = communicationProperties;
            _nonVolatileGroupId = nonVolatileGroupId;
            _dataTypeDescriptor = dataTypeDescriptor;
        }

        #region Serialization

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
#pragma warning disable IDE0051 // Remove unused private members
        protected MultiParamArrayElementDescriptor(SerializationInfo info, StreamingContext context)
        {
            // Older streams stored only "_handle"; those are read into communication properties
            // that carry just that handle.
            if (info.Exists("_communicationProperties"))
            {
                _communicationProperties = (CommunicationProperties)info.GetValue("_communicationProperties", typeof(CommunicationProperties));
            }
            else
            {
                _communicationProperties = new CommunicationProperties(info.GetUInt32("_handle"), null, null);
            }
            _dataTypeDescriptor = (IDataTypeDescriptor)info.GetValue("_dataTypeDescriptor", typeof(IDataTypeDescriptor));
            _nonVolatileGroupId = info.GetUInt32("_nonVolatileGroupId");
        }
#pragma warning restore IDE0051 // Remove unused private members

        /// <summary>
        /// Gets the serialization information.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_communicationProperties", _communicationProperties);
            info.AddValue("_dataTypeDescriptor", _dataTypeDescriptor);
            info.AddValue("_nonVolatileGroupId", _nonVolatileGroupId);
        }

        #endregion Serialization

        #region Overrides

        /// <summary>
        /// Indicates whether this instance is equal to another instance.
        /// </summary>
        /// <param name="obj">Object to compare against.</param>
        public override bool Equals(object obj)
        {
            MultiParamArrayElementDescriptor other = obj as MultiParamArrayElementDescriptor;
            if (other == null)
            {
                return false;
            }
            // Calls Equals on this element's communication properties and data type, so an element
            // built without a data type throws NullReferenceException here.
            return _communicationProperties.Equals(other._communicationProperties) &&
                   _dataTypeDescriptor.Equals(other._dataTypeDescriptor) &&
                   _nonVolatileGroupId.Equals(other._nonVolatileGroupId);
        }

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return _communicationProperties.GetHashCode();
        }
        #endregion Overrides

        /// <summary>
        /// Communication properties for this element.
        /// </summary>
        public CommunicationProperties CommunicationProperties => _communicationProperties;

        /// <summary>
        /// Data type information for this element.
        /// </summary>
        public IDataTypeDescriptor DataType => _dataTypeDescriptor;

        /// <summary>
        /// Data seal group id for this element.
        /// </summary>
        public uint NonVolatileGroupId { get => _nonVolatileGroupId; set => _nonVolatileGroupId = value; }
    }

    /// <summary>
    /// Describes a multi-parameter array contained in a single SID parameter descriptor.
    /// </summary>
    [Serializable]
    public class MultiParameterArrayDescriptor : BaseArrayDescriptor
    {
        private ArrayList _elementDescriptors;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elementDescriptors">Individual element descriptors.</param>
        /// <param name="expression">Optional expression evaluator.</param>
        public MultiParameterArrayDescriptor(ArrayList elementDescriptors, ExpressionDescriptor expression = null)
            : base(expression, false)
        {
            _elementDescriptors = elementDescriptors;
        }

        #region Serialization

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
#pragma warning disable IDE0051 // Remove unused private members
        protected MultiParameterArrayDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _elementDescriptors = (ArrayList)info.GetValue("_elementDescriptors", typeof(ArrayList));
        }
#pragma warning restore IDE0051 // Remove unused private members

        /// <summary>
        /// Gets the serialization information.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_elementDescriptors", _elementDescriptors);
        }
        #endregion Serialization

        /// <summary>
        /// Element descriptors.
        /// </summary>
        [Browsable(false)]
        public ArrayList ElementDescriptors { get => _elementDescriptors; set => _elementDescriptors = value; }

        /// <summary>
        /// Total size of all of the arrays.
        /// </summary>
        [Browsable(false)]
        public override int Size => _elementDescriptors.Count;

        /// <summary>
        /// Gets the device data type.
        /// </summary>
        public override IDataTypeDescriptor DeviceDataType => ((MultiParamArrayElementDescriptor)_elementDescriptors[0]).DataType;

        /// <summary>
        /// Writes the specified value to the specified data stream.
        /// </summary>
        /// <param name="value">Value to write.</param>
        /// <param name="dataStream">Data stream.</param>
        /// <remarks>This should mostly only be called from ParameterDescriptor.WriteValueToStream</remarks>
        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a value from the specified data stream.
        /// </summary>
        /// <param name="dataStream">Data stream.</param>
        /// <returns>Array value.</returns>
        /// <remarks>This should mostly only be called from ParameterDescriptor.ReadValueFromStream</remarks>
        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the servlink data type id to the specified data stream.
        /// </summary>
        /// <param name="dataStream">Data stream.</param>
        public override void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Indicates whether this instance is equal to another instance.
        /// </summary>
        /// <param name="obj">Object to compare against.</param>
        public override bool Equals(object obj)
        {
            MultiParameterArrayDescriptor other = obj as MultiParameterArrayDescriptor;
            if (other == null || _elementDescriptors.Count != other._elementDescriptors.Count)
            {
                return false;
            }

            for (int i = 0; i < _elementDescriptors.Count; ++i)
            {
                // Elements are compared in order, so the same elements in a different order are
                // not equal.
                if (!_elementDescriptors[i].Equals(other._elementDescriptors[i]))
                {
                    return false;
                }
            }

            // The expression is compared only after every element matches.
            return IsEqualExpression(other);
        }

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return _elementDescriptors.Count;
        }

        /// <summary>
        /// Calculates the initial value for an element in the array. If this array has an expression, 
        /// inverse evaluates the expression. Requires that InitialValue is not null.
        /// </summary>
        /// <param name="arrayInitialValue">Initial value for the array.</param>
        /// <param name="index">Index of the element.</param>
        public TextValue ElementInitialValue(TextValue arrayInitialValue, int index)
        {
            // Returns null for a null array initial value rather than failing. The index must be
            // within the array value's bounds.
            if (arrayInitialValue == null) return null;
            return HasExpression
                ? InverseEvaluateExpression(arrayInitialValue[index], arrayInitialValue.CultureInfo, DeviceDataType)
                : arrayInitialValue[index];
        }

        /// <summary>
        /// Calculates the lower/upper range limit for the element. If this array has an expression, 
        /// inverse evaluates the expression.
        /// </summary>
        /// <param name="arrayRangeLimit">Range limit for the array.</param>
        public RangeLimitDescriptor ElementRangeLimit(RangeLimitDescriptor arrayRangeLimit)
        {
            return HasExpression
                ? new RangeLimitDescriptor(arrayRangeLimit.Inclusive,
                                           InverseEvaluateExpression(arrayRangeLimit.ConstantValue, CultureInfo.InvariantCulture, DeviceDataType))
                : arrayRangeLimit;
        }
    }
}
