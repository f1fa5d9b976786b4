/*
 * Describes one logic-manager parameter read from a LogicManager XML element, and converts its
 * ten-element value to and from a binary stream. The static Parse builds a descriptor through the
 * constructor, which reads attributes first and then child elements, and adds it to a shared
 * dictionary under its prefixed name; a FormatException anywhere drops the element. The three
 * input enumerations resolved from the attributes are used later, both to turn initial input
 * numbers into names and to turn value elements into stream numbers. Compare and Equals check the
 * parsed definition fields against another descriptor, while the initial values feed InitialValue
 * and AllowSettingsCreationFromDefaultValues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;

using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Sid
{
    [Serializable]
    public class LogicManagerDescriptor : IParameterDescriptor
    {
        #region Member Variables

        /// <summary>
        /// Number of elements in a value: two delays, five four-bit operator fields and three input
        /// selectors; both WriteValueToStream and ParseInitialValues reject any other count.
        /// </summary>
        private const int ElementCount = 10;
        private ParameterName _name;
        private CommunicationProperties _communicationProperties;
        private string _delayOnText;
        private string _delayOffText;
        private string _delayUnits;
        private int _readSecurityLevel;
        private int _writeSecurityLevel;
        private string _description;
        /// <summary>
        /// Slots 0 to 2 hold the enumerations named by the InEnum1, InEnum2 and InEnum3 attributes;
        /// ParseAttributes requires all three, so a parsed descriptor has no null slot.
        /// </summary>
        private readonly EnumerationDescriptor[] _inputEnumerations = new EnumerationDescriptor[3];
        /// <summary>
        /// These ten fields are set only by ParseInitialValues, all at once, and stay null when the
        /// element has no InitialValue child.
        /// </summary>
        private string _inputSelector1InitalValue;
        private string _inputSelector2InitalValue;
        private string _inputSelector3InitalValue;
        private string _unaryOperator1InitalValue;
        private string _unaryOperator2InitalValue;
        private string _unaryOperator3InitalValue;
        private string _binaryOperator1InitalValue;
        private string _binaryOperator2InitalValue;
        private string _delayOnInitalValue;
        private string _delayOffInitalValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field unset; only the parsing constructor fills in the name, the
        /// enumerations and the communication properties.
        /// </summary>
        public LogicManagerDescriptor()
        {
        }

        /// <summary>
        /// Attributes are read before sub-elements for two reasons: a CommunicationProperties child
        /// can then replace the one built from the Handle attribute, and the input enumerations
        /// exist when initial values are converted to names. Format problems are traced with the
        /// element's name, which is still null if the attributes failed, and then rethrown.
        /// </summary>
        public LogicManagerDescriptor(XmlNode logicMgrNode, string namePrefix, IDictionary enumerationDescriptors)
        {
            Debug.Assert(logicMgrNode.LocalName.Equals("LogicManager"));

            try
            {
                ParseAttributes(logicMgrNode, namePrefix, enumerationDescriptors);
                ParseSubElements(logicMgrNode);
            }
            catch (FormatException e)
            {
                Trace(e.Message);
                throw e;
            }
        }

        #endregion

        #region Static Methods

        public static void Parse(XmlNode logicMgrNode, IDictionary logicMgrDescriptors, IDictionary enumerationDescriptors)
        {
            // Passes an empty prefix, so the descriptor's name is just its Name attribute with its
            // dots doubled.
            Parse(logicMgrNode, logicMgrDescriptors, string.Empty, enumerationDescriptors);
        }

        /// <summary>
        /// Only FormatException is swallowed, so a malformed element is left out of the dictionary
        /// with no report beyond the constructor's trace; any other exception, including one from
        /// Add, reaches the caller.
        /// </summary>
        public static void Parse(XmlNode logicMgrNode, IDictionary logicMgrDescriptors, string namePrefix, IDictionary enumerationDescriptors)
        {
            try
            {
                var logicMgrDescriptor = new LogicManagerDescriptor(logicMgrNode, namePrefix, enumerationDescriptors);
                logicMgrDescriptors.Add(logicMgrDescriptor.Name, logicMgrDescriptor);
            }
            catch (FormatException)
            {
                // Skip units with errors
            }
        }

        #endregion

        #region Properties

        public ParameterName Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// These are fixed values: text search is always supported, the descriptor is never hidden
        /// and it belongs to non-volatile group 0.
        /// </summary>
        public bool SupportsTextSearch
        {
            get
            {
                return true;
            }
        }

        public CommunicationProperties CommunicationProperties
        {
            get { return _communicationProperties; }
            set { _communicationProperties = value; }
        }

        public int ReadSecurityLevel
        {
            get { return _readSecurityLevel; }
            set { _readSecurityLevel = value; }
        }

        public int WriteSecurityLevel
        {
            get { return _writeSecurityLevel; }
            set { _writeSecurityLevel = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public bool IsHidden
        {
            get { return false; }
        }

        /// <summary>
        /// Set by ParseInitialValues to the ten initial elements, with the input selectors given as
        /// enumeration names; stays null when there is no InitialValue child.
        /// </summary>
        public TextValue InitialValue
        {
            get; 
            private set;
        }

        public string DelayOnText
        {
            get { return _delayOnText; }
            set { _delayOnText = value; }
        }

        public string DelayOffText
        {
            get { return _delayOffText; }
            set { _delayOffText = value; }
        }

        public string DelayUnits
        {
            get { return _delayUnits; }
            set { _delayUnits = value; }
        }

        public uint NonVolatileGroupId
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns the internal array itself, so a caller that writes into it changes the
        /// enumerations this descriptor uses to encode values.
        /// </summary>
        public EnumerationDescriptor[] InputEnumerations
        {
            get { return _inputEnumerations; }
        }

        // Initial Selector Values
        public string InputSelector1InitialValue
        {
            get { return _inputSelector1InitalValue; }
        }
        public string InputSelector2InitialValue
        {
            get { return _inputSelector2InitalValue; }
        }
        public string InputSelector3InitialValue
        {
            get { return _inputSelector3InitalValue; }
        }
        // UnaryOperator
        public string UnaryOperator1InitialValue
        {
            get { return _unaryOperator1InitalValue; }
        }
        public string UnaryOperator2InitialValue
        {
            get { return _unaryOperator2InitalValue; }
        }
        public string UnaryOperator3InitialValue
        {
            get { return _unaryOperator3InitalValue; }
        }
        public string BinaryOperator1InitialValue
        {
            get { return _binaryOperator1InitalValue; }
        }
        public string BinaryOperator2InitialValue
        {
            get { return _binaryOperator2InitalValue; }
        }
        public string DelayOnInitialValue
        {
            get { return _delayOnInitalValue; }
        }
        public string DelayOffInitialValue
        {
            get { return _delayOffInitalValue; }
        }
        /// <summary>
        /// True only after ParseInitialValues has run, since that method fills all ten fields at
        /// once; it is also false if any input selector's enumeration lookup gave null.
        /// </summary>
        public bool AllowSettingsCreationFromDefaultValues
        {
            get { return _inputSelector1InitalValue != null && _inputSelector2InitalValue != null && _inputSelector3InitalValue != null &&
                         _unaryOperator1InitalValue != null && _unaryOperator2InitalValue != null && _unaryOperator3InitalValue != null &&
                         _binaryOperator1InitalValue != null && _binaryOperator2InitalValue != null && 
                         _delayOnInitalValue != null && _delayOffInitalValue != null; }
        }

        #endregion
        #region Overridden Methods

        /// <summary>
        /// Any object that is not a LogicManagerDescriptor falls back to object.Equals, which is
        /// reference equality. The comparison covers the definition fields and the three input
        /// enumerations but not the initial values. It expects this instance's name, communication
        /// properties, delay units and all three enumerations to be non-null, as a parsed
        /// descriptor has them.
        /// </summary>
        public override bool Equals(object obj)
        {
            var descriptor = obj as LogicManagerDescriptor;

            if (descriptor == null)
            {
                return base.Equals(obj);
            }

            return (_name.Equals(descriptor._name)
                && _communicationProperties.Equals(descriptor._communicationProperties)
                && _readSecurityLevel.Equals(descriptor._readSecurityLevel)
                && _writeSecurityLevel.Equals(descriptor._writeSecurityLevel)
                && string.Equals(_description, descriptor._description)
                && string.Equals(_delayOnText, descriptor._delayOnText)
                && string.Equals(_delayOffText, descriptor.DelayOffText)
                && _delayUnits.Equals(descriptor._delayUnits)
                && _inputEnumerations[0].Equals(descriptor._inputEnumerations[0])
                && _inputEnumerations[1].Equals(descriptor._inputEnumerations[1])
                && _inputEnumerations[2].Equals(descriptor._inputEnumerations[2]));
        }

        /// <summary>
        /// Uses the name alone; equal descriptors have equal names, so this stays consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Nothing is reported when the names differ or no difference is found; otherwise the
        /// callback gets one call listing Security, DataType or both. Example: with the same name,
        /// read levels 1 and 2 and everything else equal, there is a single call with [Security].
        /// </summary>
        public void Compare(LogicManagerDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
        {
            var differences = new List<ParameterDifferenceType>();

            if (object.Equals(otherDescriptor.Name, this.Name))
            {
                if (ReadSecurityLevel != otherDescriptor.ReadSecurityLevel
                    || WriteSecurityLevel != otherDescriptor.WriteSecurityLevel)
                {
                    differences.Add(ParameterDifferenceType.Security);
                }

                // SequenceEqual compares the three enumerations slot by slot with their own
                // Equals, so their order matters.
                if (DelayOnText != otherDescriptor.DelayOnText
                    || DelayOffText != otherDescriptor.DelayOffText
                    || DelayUnits != otherDescriptor.DelayUnits
                    || !InputEnumerations.SequenceEqual(otherDescriptor.InputEnumerations))
                {
                    differences.Add(ParameterDifferenceType.DataType);
                }

                if (differences.Count > 0)
                {
                    sidDifferencesCallback.ParameterChanged(this, otherDescriptor, differences);
                }
            }
        }

        /// <summary>
        /// Writes twelve bytes: two 16-bit delays, three bytes packing operator fields as four-bit
        /// nibbles, one zero padding byte and three 16-bit input numbers. The value must have
        /// exactly ten elements; otherwise ArgumentException is thrown before anything is written.
        /// </summary>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            if (value.ElementCount != LogicManagerDescriptor.ElementCount)
            {
                throw new ArgumentException("invalid value");
            }

            var delayOn = value[0].AsUShort();
            dataStream.WriteUInt16(delayOn);
            var delayOff = value[1].AsUShort();
            dataStream.WriteUInt16(delayOff);
            // Element 2 fills the high nibble and element 3 the low one; for example, 3 and 5 give
            // (3 << 4) | 5 = 0x35. Each element must be 0 to 15: a larger one spills into the
            // other nibble, and the byte cast drops any bits above eight.
            var unaryOperator1 = (byte)((value[2].AsUInt() << 4) | (value[3].AsUInt()));
            dataStream.WriteUInt8(unaryOperator1);
            var binaryOperator1 = (byte)((value[4].AsUInt() << 4) | (value[5].AsUInt()));
            dataStream.WriteUInt8(binaryOperator1);
            // Only element 6 is stored here, in the high nibble; the low nibble of this byte is
            // always zero.
            var unaryOperator2 = (byte)((value[6].AsUInt() << 4));
            dataStream.WriteUInt8(unaryOperator2);
            // ReadValueFromStream reads and discards this padding byte, which keeps the input
            // numbers at the same offsets in both directions.
            dataStream.WriteUInt8(0);


            // Each selector element is converted to a number by the enumeration in its slot and
            // narrowed to 16 bits for the stream.
            var input1 = (ushort)_inputEnumerations[0].GetValue(value[7]);
            dataStream.WriteUInt16(input1);
            var input2 = (ushort)_inputEnumerations[1].GetValue(value[8]);
            dataStream.WriteUInt16(input2);
            var input3 = (ushort)_inputEnumerations[2].GetValue(value[9]);
            dataStream.WriteUInt16(input3);
        }

        /// <summary>
        /// Reads the same twelve-byte layout back into ten elements in write order, splitting each
        /// packed byte into its high and low nibbles; for example, byte 0x35 gives "3" and "5".
        /// Input selectors come back as their numbers, not as enumeration names.
        /// </summary>
        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            var elements = new List<TextValue>();
            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));

            uint temp = dataStream.ReadUInt8();
            elements.Add(new TextValue((temp >> 4).ToString()));
            elements.Add(new TextValue((temp & 0xF).ToString()));

            temp = dataStream.ReadUInt8();
            elements.Add(new TextValue((temp >> 4).ToString()));
            elements.Add(new TextValue((temp & 0xF).ToString()));

            // The third packed byte yields only its high nibble, matching the single field
            // WriteValueToStream stores there.
            temp = dataStream.ReadUInt8();
            elements.Add(new TextValue((temp >> 4).ToString()));
            dataStream.ReadUInt8(); //unused alignment byte

            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));
            elements.Add(new TextValue(dataStream.ReadUInt16().ToString()));

            return new TextValue(elements.ToArray());
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Attribute order does not matter, because every attribute is collected first and checked
        /// afterwards. An InEnum attribute naming an enumeration not yet in enumerationDescriptors
        /// leaves its slot null, which fails the missing-attributes check; enumerations must
        /// therefore be parsed before any logic manager that uses them.
        /// </summary>
        private void ParseAttributes(XmlNode logicMgrNode, string namePrefix, IDictionary enumerationDescriptors)
        {
            XmlNode nameNode = null;
            XmlNode handleNode = null;
    
            foreach (XmlNode attributeNode in logicMgrNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    nameNode = attributeNode;
                }
                else if (attributeNode.Name.Equals("Handle"))
                {
                    handleNode = attributeNode;
                }
                else if (attributeNode.Name.Equals("InEnum1"))
                {
                    if (enumerationDescriptors.Contains(attributeNode.Value))
                    {
                        _inputEnumerations[0] = (EnumerationDescriptor)enumerationDescriptors[attributeNode.Value];
                    }
                }
                else if (attributeNode.Name.Equals("InEnum2"))
                {
                    if (enumerationDescriptors.Contains(attributeNode.Value))
                    {
                        _inputEnumerations[1] = (EnumerationDescriptor)enumerationDescriptors[attributeNode.Value];
                    }
                }
                else if (attributeNode.Name.Equals("InEnum3"))
                {
                    if (enumerationDescriptors.Contains(attributeNode.Value))
                    {
                        _inputEnumerations[2] = (EnumerationDescriptor)enumerationDescriptors[attributeNode.Value];
                    }
                }
                else if (attributeNode.Name.Equals("DelayOnText"))
                {
                    _delayOnText = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("DelayOffText"))
                {
                    _delayOffText = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("DelayUnits"))
                {
                    _delayUnits = attributeNode.Value;
                }

                else
                {
                    Trace($"Unexpected attribute ({attributeNode.Name})");
                }
            }

            if ((nameNode == null) || (_inputEnumerations[0] == null) || (_inputEnumerations[1] == null) || (_inputEnumerations[2] == null)
                || _delayOnText == null || _delayOffText == null || _delayUnits == null)
            {
                throw new FormatException("Missing attributes");
            }

            // Dots inside the name are doubled so that a single dot remains the prefix separator;
            // for example, prefix "A.B." and Name "x.y" give "A.B.x..y".
            _name = new ParameterName(namePrefix + nameNode.Value.Replace(".", ".."));

            if (handleNode != null)
            {
                // XmlConvert.ToUInt32 throws FormatException for non-numeric text, which the
                // callers treat as a malformed element. A CommunicationProperties child parsed
                // later replaces this object.
                _communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(handleNode.Value), null, null);
            }
        }

        private void ParseSubElements(XmlNode logicMgrNode)
        {
            foreach (XmlNode subNode in logicMgrNode.ChildNodes)
            {
                if (subNode.Name.Equals("Security"))
                {
                    ParseSecurityElement(subNode);
                }
                else if (subNode.Name.Equals("CommunicationProperties"))
                {
                    _communicationProperties = CommunicationProperties.Parse(subNode);
                }
                else if (subNode.Name.Equals("Description"))
                {
                    _description = subNode.InnerText;
                }
                else if (subNode.Name.Equals("InitialValue"))
                {
                    ParseInitialValues(subNode);
                }
                else
                {
                    Trace($"Unsupported Element ({subNode.Name})");
                }
            }

            // Either the Handle attribute or a CommunicationProperties child satisfies this check.
            if (_communicationProperties == null)
            {
                throw new FormatException("Missing CommunicationProperties");
            }
        }
        private void ParseInitialValues(XmlNode initialValueNode)
        {
            // The text is split on single spaces, so doubled, leading or trailing spaces produce
            // empty tokens and break the count of ten.
            string[] initialValueArray = initialValueNode.InnerText.Split(' ');

            if (initialValueArray.Length != LogicManagerDescriptor.ElementCount)
            {
                throw new FormatException("LogicManagerDescriptor InitialValue element count is incorrect.");
            }

            var values = new List<string>();

            // Positions 0 and 1 are the delays and positions 2 to 6 are the operator fields, all
            // kept exactly as written.
            _delayOnInitalValue = initialValueArray[0];
            values.Add(_delayOnInitalValue);

            _delayOffInitalValue = initialValueArray[1];
            values.Add(_delayOffInitalValue);

            _unaryOperator1InitalValue = initialValueArray[2];
            values.Add(_unaryOperator1InitalValue);

            _binaryOperator1InitalValue = initialValueArray[3];
            values.Add(_binaryOperator1InitalValue);

            _unaryOperator2InitalValue = initialValueArray[4];
            values.Add(_unaryOperator2InitalValue);

            _binaryOperator2InitalValue = initialValueArray[5];
            values.Add(_binaryOperator2InitalValue);

            _unaryOperator3InitalValue = initialValueArray[6];
            values.Add(_unaryOperator3InitalValue);

            // Positions 7 to 9 are the input selectors, each turned into a name by the enumeration
            // in slots 0 to 2 respectively.
            _inputSelector1InitalValue = PreferredEnumeratedInitialValue(initialValueArray[7], 0);
            values.Add(_inputSelector1InitalValue);

            _inputSelector2InitalValue = PreferredEnumeratedInitialValue(initialValueArray[8], 1);
            values.Add(_inputSelector2InitalValue);

            _inputSelector3InitalValue = PreferredEnumeratedInitialValue(initialValueArray[9], 2);
            values.Add(_inputSelector3InitalValue);

            this.InitialValue = new TextValue(values.ToArray(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks up the raw initial text in the given slot's enumeration and returns its name, so
        /// initial selectors are stored by name.
        /// </summary>
        private string PreferredEnumeratedInitialValue(string initialValue, int inputEnumerationIndex)
        {
            return _inputEnumerations[inputEnumerationIndex].GetName(new TextValue(initialValue));
        }

        /// <summary>
        /// The write level never ends below the read level, whatever order the Read and Write
        /// entries come in: Write 1 then Read 3 leaves write at 3, and Read 3 then Write 1 also
        /// gives 3. A missing Level attribute means level 0, and a missing or unknown Operation is
        /// only traced.
        /// </summary>
        private void ParseSecurityElement(XmlNode securityNode)
        {
            string operation = string.Empty;
            int securityLevel = 0;

            foreach (XmlNode attributeNode in securityNode.Attributes)
            {
                if (attributeNode.Name.Equals("Operation"))
                {
                    operation = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Level"))
                {
                    securityLevel = XmlConvert.ToInt32(attributeNode.Value);
                }
                else
                {
                    Trace($"Unexpected security attribute ({attributeNode.Name})");
                }
            }

            if (operation.Equals("Read"))
            {
                _readSecurityLevel = securityLevel;
                _writeSecurityLevel = Math.Max(_readSecurityLevel, _writeSecurityLevel);
            }
            else if (operation.Equals("Write"))
            {
                _writeSecurityLevel = Math.Max(_readSecurityLevel, securityLevel);
            }
            else
            {
                Trace($"Unsupported Security Operation ({operation})");
            }
        }

        /// <summary>
        /// Every parser message goes to the "SID Parser" trace category with the descriptor's name,
        /// which appears as empty text while the name is not yet set.
        /// </summary>
        private void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine($"{message} in LogicManager ({_name}).", "SID Parser");
        }

        #endregion
    }
}
