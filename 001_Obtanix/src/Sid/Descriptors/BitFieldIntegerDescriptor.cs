/*
 * An integer field of fixed size that sits at a given bit position inside a larger integer
 * parameter. `GetFieldValue` and `PutFieldValue` mask and shift the field's bits within the parent
 * value, while `ExtractFieldValue` and `InsertFieldValue` convert between that value and the
 * field's own text. Each instance also carries the base parameter name, and `CreateCopy` rebinds
 * that name for each concrete parameter. Validation is done by regular expressions built from the
 * culture's sign characters, plus an optional range check.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldIntegerDescriptor : IntegerDescriptor, IBitFieldDataTypeDescriptor
    {
        /// <summary>
        /// The name of the parameter that owns the full value. Copies made by `CreateCopy` differ
        /// only in this.
        /// </summary>
        private readonly ParameterName _baseParameterName;
        /// <summary>
        /// The bit offset of the field's lowest bit within the parent value. Bit 0 is the least
        /// significant bit.
        /// </summary>
        private readonly int _position;

        public BitFieldIntegerDescriptor(int size, bool isSigned, ParameterName baseParameterName, int position) : base(size, isSigned)
        {
            _baseParameterName = baseParameterName;
            _position = position;
        }
        
        internal BitFieldIntegerDescriptor(BitFieldIntegerDescriptor bitFieldIntegerDescriptor, ParameterName baseParameterName) : base(bitFieldIntegerDescriptor.Size, bitFieldIntegerDescriptor.IsSigned)
        {
            _baseParameterName = baseParameterName;
            _position = bitFieldIntegerDescriptor.Position;
        }

        public IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName)
        {
            return new BitFieldIntegerDescriptor(this, baseParameterName);
        }

        protected BitFieldIntegerDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _baseParameterName = (ParameterName)info.GetValue("_baseParameterName", typeof(ParameterName));
            _position = info.GetInt32("_position");
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_baseParameterName", _baseParameterName);
            info.AddValue("_position", _position);
        }

        /// <summary>
        /// Signed fields are sign-extended by shifting left and then arithmetically right. A 3-bit
        /// value of 5 (binary 101) is shifted left 29 and right 29, giving "-3".
        /// </summary>
        public string ExtractFieldValue(TextValue baseValue)
        {
            uint fieldValue = GetFieldValue(baseValue);

            if (IsSigned)
            {
                int temp1 = (int)fieldValue << (32 - Size);
                temp1 >>= (32 - Size);
                return temp1.ToString();
            }
            return fieldValue.ToString();
        }

        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            // The mask keeps a negative input inside the field. For example, -2 in 3 bits becomes
            // 6 rather than spilling into higher bits.
            uint mask = (1U << Size) - 1;
            return PutFieldValue((mask & (uint)fieldValue.AsLong()), baseValue, _position);
        }

        public ParameterName BaseParameterName
        {
            get { return _baseParameterName; }
        }

        public bool IsValidValue(TextValue inputValue)
        {
            // Accepts one optional culture sign followed by at least one digit. The size of the
            // field is not checked here.
            return Regex.IsMatch(inputValue.AsString(), RegularExpression(inputValue.CultureInfo.NumberFormat), RegexOptions.IgnoreCase);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            // Like `IsValidValue`, but zero digits are allowed, so "" or a lone sign passes while
            // input is being typed.
            return Regex.IsMatch(inputValue.AsString(), PartialInputRegularExpression(inputValue.CultureInfo.NumberFormat), RegexOptions.IgnoreCase);
        }

        public override string Format(TextValue value, string format, IFormatProvider provider)
        {
            return value.AsString();
        }

        /// <summary>
        /// Any exception, such as a null limit or text that is not a number, makes the value
        /// invalid. Exclusive limits are moved inward by one: a minimum of 0 exclusive and a
        /// maximum of 10 inclusive accept 1 to 10.
        /// </summary>
        public bool IsValidValue(TextValue inputValue, RangeLimitDescriptor minimumValue, RangeLimitDescriptor maximumValue)
        {
            try
            {
                long minValue = minimumValue.ConstantValue.AsLong();
                long maxValue = maximumValue.ConstantValue.AsLong();
                long checkValue = inputValue.AsLong();

                long minComp = minimumValue.Inclusive ? minValue : minValue + 1;
                long maxComp = maximumValue.Inclusive ? maxValue : maxValue - 1;
                
                return (minComp <= checkValue) && (maxComp >= checkValue);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        public int Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Example with Size 3 at position 4: the mask is 0x70, and a base value of 213 (0xD5)
        /// gives (0xD5 &amp; 0x70) &gt;&gt; 4 = 5. The cast to uint keeps the low 32 bits of the
        /// long.
        /// </summary>
        public uint GetFieldValue(TextValue baseValue)
        {
            uint mask = CreateMask();
            return (((uint)baseValue.AsLong() & mask) >> _position);
        }

        /// <summary>
        /// The field's bits in the base value are cleared and the shifted value is ORed in.
        /// `fieldValue` must already fit in Size bits, or it overwrites nearby fields. The clearing
        /// mask uses `_position`, not the `position` argument, so callers pass this field's own
        /// Position.
        /// </summary>
        public TextValue PutFieldValue(uint fieldValue, TextValue baseValue, int position)
        {
            uint mask = ~CreateMask();
            return new TextValue(((fieldValue << position) | (mask & (uint)baseValue.AsLong())).ToString());
        }

        private uint CreateMask()
        {
            // This works for Size 1 to 31. C# masks a uint shift count to five bits, so Size 32
            // would give (1 << 0) - 1 = 0 and an empty mask.
            return (((uint)1 << Size) - 1) << _position;
        }

        private static string RegularExpression(NumberFormatInfo numberFormatInfo)
        {
            return "^" +
                   "[" + Regex.Escape(numberFormatInfo.NegativeSign) + Regex.Escape(numberFormatInfo.PositiveSign) + "]?" +
                   "([0-9]+)" +
                   "$";
        }

        private static string PartialInputRegularExpression(NumberFormatInfo numberFormatInfo)
        {
            return "^" +
                   "[" + Regex.Escape(numberFormatInfo.NegativeSign) + Regex.Escape(numberFormatInfo.PositiveSign) + "]?" +
                   "([0-9]*)" +
                   "$";
        }
    }
}
