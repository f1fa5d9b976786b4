/*
 * Parses one bit field of a bit-fields data type from its XML element and later turns that field
 * into a parameter of its own. The constructor works in a fixed order. Attributes come first and
 * set name, position, size, signedness and visibility. The data type descriptor is then built from
 * those values. Sub-elements are read last, because Minimum and Maximum are parsed against that
 * data type descriptor. `CreateParameterDescriptor` is called afterwards for each concrete
 * parameter that uses the bit-fields type, and it uses the field's data type to pull the field's
 * bits out of the parent's initial value.
 */
using System;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldDescriptor
    {
        private string _name;
        private int _position;
        /// <summary>
        /// Size defaults to 1 bit when the attribute is absent. With no Enumeration attribute, a
        /// 1-bit field becomes a boolean field.
        /// </summary>
        private int _size = 1;
        /// <summary>
        /// Used only for integer and enumerated fields. A boolean field takes the signedness of the
        /// whole bit-fields type instead.
        /// </summary>
        private bool _isSigned = true;
        /// <summary>
        /// When false, every parameter made from this field is hidden, whatever the caller asks
        /// for.
        /// </summary>
        private bool _userVisible = true;
        private string _description;
        private string _units;
        private RangeLimitDescriptor _minimum;
        private RangeLimitDescriptor _maximum;
        /// <summary>
        /// Built once, from the parsed attributes. It is also used to parse Minimum and Maximum and
        /// to extract values.
        /// </summary>
        private IBitFieldDataTypeDescriptor _dataTypeDescriptor;

        public BitFieldDescriptor(XmlNode fieldNode, System.Collections.IDictionary enumerationDescriptors, bool isBaseSigned)
        {
            {
                string enumeration = null;
                // The enumeration name is not kept as a field. The lambda hands it back to this
                // block so it can be passed straight to `CreateDataTypeDescriptor`, which needs
                // `_size`, `_name` and `_position` to be parsed already.
                ParseAttributes(fieldNode, enumAttribute => enumeration = enumAttribute);
                CreateDataTypeDescriptor(enumeration, enumerationDescriptors, isBaseSigned);
            }

            // Must run after the data type descriptor exists, since the range limits are parsed
            // with it.
            ParseSubElements(fieldNode);
        }

        public int Position
        {
            get { return _position; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Units
        {
            get { return _units; }
        }

        public IBitFieldDataTypeDescriptor DataTypeDescriptor
        {
            get { return _dataTypeDescriptor; }
        }

        private void ParseAttributes(XmlNode fieldNode, Action<string> setEnumeration)
        {
            bool foundPosition = false;
            foreach (XmlNode currentAttributeNode in fieldNode.Attributes)
            {
                if (currentAttributeNode.Name.Equals("Name"))
                {
                    // Each dot in the name is doubled, so "A.B" is stored and used in parameter
                    // names as "A..B".
                    _name = currentAttributeNode.Value.Replace(".", "..");
                }
                else if (currentAttributeNode.Name.Equals("Position"))
                {
                    _position = XmlConvert.ToInt32(currentAttributeNode.Value);
                    foundPosition = true;
                }
                else if (currentAttributeNode.Name.Equals("Size"))
                {
                    _size = XmlConvert.ToInt32(currentAttributeNode.Value);
                }
                else if (currentAttributeNode.Name.Equals("IsSigned"))
                {
                    // `Boolean.Parse` accepts only "True" or "False" in any case. Anything else
                    // throws `FormatException`.
                    _isSigned = Boolean.Parse(currentAttributeNode.Value);
                }
                else if (currentAttributeNode.Name.Equals("UserVisible"))
                {
                    _userVisible = Boolean.Parse(currentAttributeNode.Value);
                }
                else if (currentAttributeNode.Name.Equals("Enumeration"))
                {
                    setEnumeration(currentAttributeNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in BitField definition.", "SID Parser");
                }
            }
            // Name and Position are the only required attributes. Size, IsSigned and UserVisible
            // fall back to their defaults.
            if (_name == null || !foundPosition)
            {
                throw new XmlException("Missing required attribute(s)");
            }
        }

        private void ParseSubElements(XmlNode fieldNode)
        {
            // Repeated elements overwrite earlier ones, so the last Minimum, Maximum, Units or
            // Description wins.
            foreach (XmlNode currentElement in fieldNode.ChildNodes)
            {
                if (currentElement.Name.Equals("Minimum"))
                {
                    _minimum = RangeLimitDescriptor.Parse(currentElement, _name, _dataTypeDescriptor);
                }
                else if (currentElement.Name.Equals("Maximum"))
                {
                    _maximum = RangeLimitDescriptor.Parse(currentElement, _name, _dataTypeDescriptor);
                }
                else if (currentElement.Name.Equals("Units"))
                {
                    _units = currentElement.InnerText;
                }
                else if (currentElement.Name.Equals("Description"))
                {
                    _description = currentElement.InnerText;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unsupported Element ({0}) found in Data Item ({1}) in SID file.", currentElement.Name, _name), "SID Parser");
                }
            }
        }

        private void CreateDataTypeDescriptor(string enumeration, System.Collections.IDictionary enumerationDescriptors, bool isBaseSigned)
        {
            // Only a missing Enumeration attribute selects the boolean type. An empty or blank
            // value falls through to the integer branch below, even for a 1-bit field.
            if (_size == 1 && enumeration == null)
            {
                _dataTypeDescriptor = new BitFieldBooleanDescriptor(isBaseSigned, new ParameterName(_name), _position);
            }
            else if (string.IsNullOrWhiteSpace(enumeration))
            {
                _dataTypeDescriptor =  new BitFieldIntegerDescriptor(_size, _isSigned, new ParameterName(_name), _position);
            }
            else if (enumerationDescriptors.Contains(enumeration))
            {
                _dataTypeDescriptor = new BitFieldEnumeratedIntegerDescriptor(_size, _isSigned, new ParameterName(_name), (EnumerationDescriptor)enumerationDescriptors[enumeration], _position);
            }
            else
            {
                // An unknown enumeration is an unsupported data type, so the definition is refused
                // here rather than left without a data type.
                Trace.WriteLine(string.Format("Cannot find Enumeration ({0}) in SID file.", enumeration), "SID Parser");
                throw new XmlException("Unsupported Data Type");
            }
        }

        /// <summary>
        /// Only the field's data type is copied, and the copy is rebound to the prefix as its base
        /// parameter name. Minimum, maximum, units and description are shared as they are.
        /// </summary>
        public ParameterDescriptor CreateParameterDescriptor(string namePrefix, AccessType access, bool isHidden, TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber)
        {
            TextValue initialValue = null;
            
            // The field's share of the initial value is taken only for non-External access. For
            // example, a base value of 213 with a 3-bit integer field at position 4 gives an
            // initial value of "5".
            if (baseInitialValue != null && access != AccessType.External)
            {
                initialValue = new TextValue(_dataTypeDescriptor.ExtractFieldValue(baseInitialValue), baseInitialValue.CultureInfo);
            }
            // The parameter name is the prefix and the field name joined by a hyphen, e.g.
            // "Status" and "Ready" give "Status-Ready".
            return new ParameterDescriptor(namePrefix + "-" + _name,
                                           new CommunicationProperties(0, null, null), null,
                                           access, isHidden || !_userVisible, _dataTypeDescriptor.CreateCopy(new ParameterName(namePrefix)),
                                           readSecurityLevel, writeSecurityLevel, initialValue, _minimum, _maximum, _units,
                                           _description, nonVolatileGroupNumber);
        }
    }
}
