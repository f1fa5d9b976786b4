/*
 * Describes a text data type for device items. It checks that a text value fits the declared byte
 * size under its encoding, writes and reads it through DataStream with that encoding, and orders
 * values ordinally. The encoding and size come either from the attributes of a String element or
 * from the second constructor, and neither changes after construction. Equality and hashing use
 * exactly these two values, so two descriptors built from the same definition compare equal.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Text in one of the encodings EncodingMap names, of at most Size bytes on the device. A
    /// string of no size has no write capacity, so its item can only be read.
    /// </summary>
    [Serializable]
    public class StringDescriptor : IBasicDataTypeDescriptor
    {
        /// <summary>
        /// Used when the element has no Encoding attribute; only an Encoding attribute replaces it.
        /// </summary>
        private readonly Encoding _encoding = Encoding.ASCII;

        /// <summary>
        /// Stays 0 when no Size attribute is given, which makes HasWriteCapacity false and lets
        /// CanParse accept only values that encode to zero bytes.
        /// </summary>
        private readonly int _size;

        /// <summary>
        /// Reads the Encoding (a name EncodingMap knows; ASCII by default) and Size (bytes)
        /// attributes of a String element.
        /// </summary>
        public StringDescriptor(XmlNode dataTypeNode)
        {
            // Attributes may come in any order. An unknown one is only traced and does not stop
            // parsing, while a malformed Size makes XmlConvert throw.
            foreach (XmlNode node in dataTypeNode.Attributes)
            {
                if (node.Name.Equals("Encoding"))
                {
                    _encoding = EncodingMap.GetEncoding(node.Value);
                }
                else if (node.Name.Equals("Size"))
                {
                    _size = XmlConvert.ToInt32(node.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in String definition.", "SID Parser");
                }
            }
        }

        public StringDescriptor(Encoding encoding, int size)
        {
            _encoding = encoding;
            _size = size;
        }

        /// <summary>
        /// True when the device has room to store a value.
        /// </summary>
        public bool HasWriteCapacity
        {
            get { return _size > 0; }
        }

        public int ByteCount
        {
            get { return _size; }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return null;
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }

        public bool CanParse(TextValue inputValue)
        {
            return IsPartialInputValid(inputValue);
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Counts encoded bytes, not characters. With ASCII and Size 8, "Pump" is 4 bytes and
            // passes, while a nine-letter ASCII word is 9 bytes and fails.
            return _encoding.GetByteCount(inputValue.AsString()) <= _size;
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // The size check runs before anything is written, so an oversized value throws here
            // and this method writes nothing to the stream.
            if (!CanParse(value))
            {
                throw new ArgumentException("String is longer than the device can hold");
            }
            dataStream.WriteString(value.AsString(), _encoding);
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // Reading does not check the byte size; the string the stream returns is wrapped as it
            // is.
            return new TextValue(dataStream.ReadString(_encoding));
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // Ordinal comparison orders by UTF-16 code units, so the result does not depend on the
            // current culture.
            return string.CompareOrdinal(value1.AsString(), value2.AsString());
        }

        public TextValue CreateValue(string value)
        {
            var createdValue = new TextValue(value);
            if (!CanParse(createdValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return createdValue;
        }

        public bool SupportsTextSearch
        {
            get { return true; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsString();
        }

        public override string ToString()
        {
            return "String";
        }

        public override bool Equals(object obj)
        {
            var other = obj as StringDescriptor;
            return other != null && _size == other._size && _encoding.Equals(other._encoding);
        }

        public override int GetHashCode()
        {
            // Equal descriptors share their size and an equal encoding, so they get the same hash,
            // as Equals requires.
            return _size ^ _encoding.GetHashCode();
        }
    }
}
