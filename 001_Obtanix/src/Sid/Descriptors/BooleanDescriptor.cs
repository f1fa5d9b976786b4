/*
 * A boolean data type of 1 or 8 bits. Text values are checked by `CanParse`, which accepts "true"
 * or "false" in any case, or a single "0" or "1". Stream reads and writes and the Servlink type id
 * work only for the 8-bit size and throw `NotImplementedException` for size 1. `BuildDescriptor`
 * maps the Servlink type id back to an 8-bit descriptor.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BooleanDescriptor : IBasicDataTypeDescriptor
    {
        /// <summary>
        /// Written by `WriteServlinkTypeIdToStream` and recognised by `BuildDescriptor`. The two
        /// must match.
        /// </summary>
        const byte BooleanServlinkTypeId = 0x01;

        private readonly int _size;

        public BooleanDescriptor(int size)
        {
            // Any size other than 1 or 8 is refused at construction, so every instance has one of
            // these two sizes.
            if (size != 8 && size != 1)
            {
                throw new ArgumentException("Specified boolean size is not supported.");
            }
            _size = size;
        }

        protected BooleanDescriptor(SerializationInfo info, StreamingContext context)
        {
            _size = info.GetInt32("_size");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_size", _size);
        }

        public int Size
        {
            get
            {
                return _size; 
            }
        }

        public int ByteCount
        {
            // Both sizes report one byte.
            get
            {
                // BYTES not BITS
                return 1;
            }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return null;
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }

        public virtual bool CanParse(TextValue inputValue)
        {
            if (inputValue.AsString().Equals(Boolean.TrueString, StringComparison.InvariantCultureIgnoreCase) ||
                inputValue.AsString().Equals(Boolean.FalseString, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return Regex.IsMatch(inputValue.AsString(), "^[01]{1,1}$", RegexOptions.IgnoreCase);
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Only "0" or "1" counts as partial input. A start of "true" or "false" such as "t" is
            // refused, even though `CanParse` accepts the full words.
            return Regex.IsMatch(inputValue.AsString(), "^[01]{1,1}$", RegexOptions.IgnoreCase);
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        public virtual void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            if (_size != 8)
            {
                throw new NotImplementedException("Only Boolean(size = 8) is currently implemented");
            }
            // Values are checked first, so text such as "2" throws instead of being written as
            // true.
            if (!CanParse(value))
            {
                throw new ArgumentException();
            }

            // After that check, only "FALSE" in any case or "0" gives false. Every other accepted
            // value, such as "True" or "1", gives true.
            bool boolValue = !value.AsString().ToUpper().Equals("FALSE") &&
                             !value.AsString().Equals("0");
            dataStream.WriteBoolean8(boolValue);
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            if (_size != 8)
            {
                throw new NotImplementedException("Only Boolean(size = 8) is currently implemented");
            }
            bool boolValue = dataStream.ReadBoolean8();
            // Values read back are always "True" or "False", never "1" or "0".
            return new TextValue(boolValue.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            if (_size != 8)
            {
                throw new NotImplementedException("Only Boolean(size = 8) is currently implemented");
            }
            dataStream.WriteUInt8(BooleanServlinkTypeId);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            throw new NotImplementedException("Can't compare Boolean values");
        }

        public TextValue CreateValue(string value)
        {
            var createdValue = new TextValue(value);
            // The value is stored unchanged, e.g. "1" stays "1" and is not turned into "True".
            if (!CanParse(createdValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return createdValue;
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsBoolean();
        }

        public override string ToString()
        {
            return "Boolean";
        }

        public override bool Equals(object obj)
        {
            // This matches any `BooleanDescriptor`, including subclasses, and compares size only.
            var other = obj as BooleanDescriptor;
            if (other == null)
            {
                return false;
            }
            return Size == other.Size;
        }

        public override int GetHashCode()
        {
            return Size;
        }

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            // Any other id gives null, so callers must handle a missing descriptor.
            return servlinkTypeId == BooleanServlinkTypeId ? new BooleanDescriptor(8) : null;
        }
    }
}
