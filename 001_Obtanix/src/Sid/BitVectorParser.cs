/*
 * Parses a BitVector element from a SID file into one integer data type for the base parameter
 * plus one boolean parameter descriptor per bit. ParseDataType reads the Size and IsSigned
 * attributes first, then hands each child node to ParseBitNode, which needs the signedness already
 * read. The bit descriptors are appended to a list the caller passes in and keeps, so the caller
 * reads them from that list after ParseDataType returns. Every bit copies the base parameter's
 * access, security levels, non-volatile group and initial value.
 */
using System;
using System.Xml;
using Obtanix.Sid.Descriptors;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obtanix.Sid
{
    /// <summary>
    /// This classe parses the bit vector xml node in the SID file.
    /// </summary>
    class BitVectorParser
    {
        /// <summary>
        /// Set only by ParseDataType and kept so that a later call can inspect the node being
        /// parsed.
        /// </summary>
        private XmlNode _dataTypeNode;
        private string _baseParameterName;
        private AccessType _access;
        private TextValue _baseInitialValue;
        private int _readSecurityLevel = 0;
        private int _writeSecurityLevel = 0;
        private uint _nonVolatileGroupNumber;
        /// <summary>
        /// Owned by the caller and filled in place; it is cleared at the start of each
        /// ParseDataType call, so only the last bit vector's fields remain in it.
        /// </summary>
        private readonly List<ParameterDescriptor> _parameterDescriptors;
        /// <summary>
        /// Stays 0 when the Size attribute is absent, which the size check then rejects.
        /// </summary>
        private int _size;
        /// <summary>
        /// Defaults to signed when IsSigned is absent, and the same flag is passed to both the
        /// integer type and every bit field.
        /// </summary>
        private bool _isSigned = true;

        /// <summary>
        /// Initializes the BitVectorParser.
        /// </summary>
        public BitVectorParser(string baseParameterName, AccessType access,
                               TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel,
                               uint nonVolatileGroupNumber, List<ParameterDescriptor> parameterDescriptors)
        {
            _baseParameterName = baseParameterName;
            _access = access;
            _baseInitialValue = baseInitialValue;
            _readSecurityLevel = readSecurityLevel;
            _writeSecurityLevel = writeSecurityLevel;
            _nonVolatileGroupNumber = nonVolatileGroupNumber;
            _parameterDescriptors = parameterDescriptors;
        }

        /// <summary>
        /// The ParseDataType method extracts allthe bit vector data.
        /// </summary>
        public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode)
        {
            _dataTypeNode = dataTypeNode;
            System.Diagnostics.Debug.Assert(_dataTypeNode.Name.Equals("BitVector"));
            // Clearing first means that parsing a second bit vector with the same parser replaces
            // the earlier descriptors instead of adding to them.
            _parameterDescriptors.Clear();
            foreach (XmlNode attribute in _dataTypeNode.Attributes)
            {
                if (attribute.Name.Equals("Size")) _size = XmlConvert.ToInt32(attribute.Value);
                else if (attribute.Name.Equals("IsSigned"))
                {
                    _isSigned = bool.Parse(attribute.Value);
                }
                else Trace.WriteLine("Unexpected attribute in BitVector definition.", "SID Parser");
            }
            if (_size <= 0)
                throw new XmlException("Unsupported BitVector size");
            foreach (XmlNode child in dataTypeNode.ChildNodes)
            {
                ParseBitNode(child);
            }
            // The integer type describes the whole base parameter, while the bits become separate
            // parameters in the shared list.
            return new IntegerDescriptor(_size, _isSigned);
        }

        private void ParseBitNode(XmlNode bitNode)
        {
            string name = null;
            var position = 0;
            // A separate flag is needed because 0 is a valid bit position and cannot mark a
            // missing attribute.
            var positionGiven = false;
            foreach (XmlNode attribute in bitNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                    name = _baseParameterName + "-" + attribute.Value;
                else if (attribute.Name.Equals("Position"))
                {
                    position = XmlConvert.ToInt32(attribute.Value);
                    positionGiven = true;
                }
                else Trace.WriteLine("Unexpected attribute in BitNode definition.", "SID Parser");
            }
            if (name == null || !positionGiven)
            {
                throw new XmlException("Missing required attribute(s)");
            }
            // The bit field points at the base parameter by name, so its value is read from that
            // parameter at the given position.
            var fieldDescriptor = new BitFieldBooleanDescriptor(_isSigned, new Obtanix.Sid.Descriptors.ParameterName(_baseParameterName), position);
            // With no access, the bit gets no initial value; otherwise its bit is extracted from
            // the base parameter's initial value and keeps that value's culture.
            TextValue fieldInitialValue = _access == AccessType.None ? default(TextValue) : new TextValue(fieldDescriptor.ExtractFieldValue(_baseInitialValue), _baseInitialValue.CultureInfo);
            var bitFieldDescriptor = new ParameterDescriptor(name,
                                                                   new CommunicationProperties(0, null, null),
                                                                   null,
                                                                   _access,
                                                                   false,
                                                                   fieldDescriptor,
                                                                   _readSecurityLevel,
                                                                   _writeSecurityLevel,
                                                                   fieldInitialValue,
                                                                   null,
                                                                   null,
                                                                   null,
                                                                   null,
                                                                   _nonVolatileGroupNumber);
             _parameterDescriptors.Add(bitFieldDescriptor);
        }
    }
}
