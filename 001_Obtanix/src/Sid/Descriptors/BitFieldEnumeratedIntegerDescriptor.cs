/*
 * An enumerated bit field: its bits are read and written as an integer, but shown as enumeration
 * names. The enumeration behaviour comes from the base class. All bit handling, including
 * position, mask and base parameter name, is delegated to an inner `BitFieldIntegerDescriptor` of
 * the same size and signedness. `CreateCopy` rebuilds that inner descriptor against a new base
 * name and keeps the enumeration.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldEnumeratedIntegerDescriptor : EnumeratedIntegerDescriptor, IBitFieldDataTypeDescriptor
    {
        /// <summary>
        /// Holds the position and base parameter name. This class does its masking and shifting
        /// through it.
        /// </summary>
        private readonly BitFieldIntegerDescriptor _bitFieldIntegerDescriptor;

        public BitFieldEnumeratedIntegerDescriptor(int size, bool isSigned, ParameterName baseParameterName, EnumerationDescriptor enumeration, int position) : base(size, enumeration, isSigned)
        {
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(size, isSigned, baseParameterName, position);
        }
        
        /// <summary>
        /// Copy constructor used by `CreateCopy`. Size, enumeration and signedness are reused, and
        /// only the base parameter name changes.
        /// </summary>
        BitFieldEnumeratedIntegerDescriptor(BitFieldEnumeratedIntegerDescriptor bitFieldEnumeratedIntegerDescriptor, ParameterName baseParameterName) : base(bitFieldEnumeratedIntegerDescriptor.Size, bitFieldEnumeratedIntegerDescriptor.Enumeration, bitFieldEnumeratedIntegerDescriptor.IsSigned)
        {
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(bitFieldEnumeratedIntegerDescriptor._bitFieldIntegerDescriptor, baseParameterName);
        }
        
        public IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName)
        {
            return new BitFieldEnumeratedIntegerDescriptor(this, baseParameterName);
        }

        protected BitFieldEnumeratedIntegerDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Restores the inner descriptor stored under the same key that `GetObjectData` writes.
            _bitFieldIntegerDescriptor = (BitFieldIntegerDescriptor)info.GetValue("_bitFieldIntegerDescriptor", typeof(BitFieldIntegerDescriptor));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitFieldIntegerDescriptor", _bitFieldIntegerDescriptor);
        }

        public string ExtractFieldValue(TextValue baseValue)
        {
            // The raw unsigned field bits are cast to int with no sign extension before the name
            // lookup. A 2-bit field holding binary 11 therefore looks up 3.
            return Enumeration.GetName((int)_bitFieldIntegerDescriptor.GetFieldValue(baseValue), baseValue.CultureInfo);
        }

        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            // Masking to Size bits keeps a negative enumeration value out of nearby fields, as in
            // BitFieldIntegerDescriptor.InsertFieldValue.
            uint mask = (1U << Size) - 1;
            // Example with Size 3: an enumeration value of -1 becomes 0xFFFFFFFF, and masking
            // leaves 7 before it is shifted into place.
            return _bitFieldIntegerDescriptor.PutFieldValue(mask & (uint)Enumeration.GetValue(fieldValue), baseValue, _bitFieldIntegerDescriptor.Position);
        }

        public ParameterName BaseParameterName
        {
            get { return _bitFieldIntegerDescriptor.BaseParameterName; }
        }

        public bool IsValidValue(TextValue inputValue)
        {
            // A value is valid if the enumeration base class can parse it, which is checked
            // through its `CanParse`.
            return CanParse(inputValue);
        }

        public bool IsValidPartialValue(TextValue inputValue)
        {
            return IsPartialInputValid(inputValue);
        }

        public override string Format(TextValue value, string format, IFormatProvider provider)
        {
            // The value is returned as stored. The format string and provider are not used.
            return value.AsString();
        }

        public override bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }
    }
}
