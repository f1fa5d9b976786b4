namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Runtime.Serialization;
    using Obtanix.Utility;

    /// <summary>
    /// Descriptor for a boolean that is stored as a bit field with the containing integer.
    /// </summary>
    [Serializable]
    public class BitFieldBooleanDescriptor : BooleanDescriptor, IBitFieldDataTypeDescriptor
    {
        /// <summary>
        /// The _bit field integer descriptor.
        /// </summary>
        private readonly BitFieldIntegerDescriptor _bitFieldIntegerDescriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitFieldBooleanDescriptor"/> class.
        /// </summary>
        /// <param name="isSigned">
        /// The is signed.
        /// </param>
        /// <param name="baseParameterName">
        /// The base parameter name.
        /// </param>
        /// <param name="position">
        /// The position.
        /// 
        /// </param>
        public BitFieldBooleanDescriptor(bool isSigned, ParameterName baseParameterName, int position)
            : base(1)
        {
            // The flag is a bit field one bit wide at the given position inside the named base
            // parameter.
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(1, isSigned, baseParameterName, position);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitFieldBooleanDescriptor"/> class.
        /// </summary>
        /// <param name="bitFieldBooleanDescriptor">
        /// The bit field boolean descriptor.
        /// </param>
        /// <param name="baseParameterName">
        /// The base parameter name.
        /// </param>
        private BitFieldBooleanDescriptor(BitFieldBooleanDescriptor bitFieldBooleanDescriptor, ParameterName baseParameterName)
            : base(1)
        {
            // A copy keeps the width and position of the source but points at a different base
            // parameter.
            _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(bitFieldBooleanDescriptor._bitFieldIntegerDescriptor, baseParameterName);
        }

        /// <summary>
        /// The create copy.
        /// </summary>
        /// <param name="baseParameterName">
        /// The base parameter name.
        /// </param>
        /// <returns>
        /// The <see cref="IBitFieldDataTypeDescriptor"/>.
        /// </returns>
        public IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName)
        {
            return new BitFieldBooleanDescriptor(this, baseParameterName);
        }

        /// <inheritdoc/>
        protected BitFieldBooleanDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Data without the nested descriptor is rebuilt from the separate size, sign, name and
            // position entries.
            if (info.Exists("_bitFieldIntegerDescriptor"))
            {
                _bitFieldIntegerDescriptor = (BitFieldIntegerDescriptor)info.GetValue("_bitFieldIntegerDescriptor", typeof(BitFieldIntegerDescriptor));
            }
            else
            {
                _bitFieldIntegerDescriptor = new BitFieldIntegerDescriptor(
                    info.GetInt32("_size"),
                    info.GetBoolean("_isSigned"),
                    (ParameterName)info.GetValue("_bitVectorName", typeof(ParameterName)),
                    info.GetInt32("_bitPosition"));
            }
        }

        /// <inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitFieldIntegerDescriptor", _bitFieldIntegerDescriptor);
        }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public int Position
        {
            get
            {
                return _bitFieldIntegerDescriptor.Position;
            }
        }

        /// <summary>Extracts the field value from a TextValue object</summary>
        /// <param name="baseValue">The provided TextValue object</param>
        /// <returns>The field value</returns>
        public string ExtractFieldValue(TextValue baseValue)
        {
            // Any non-zero field gives "True". The result uses bool's own casing, "True" or
            // "False".
            return (_bitFieldIntegerDescriptor.GetFieldValue(baseValue) != 0).ToString();
        }

        /// <summary>Insert a given field value into a text value</summary>
        /// <param name="fieldValue">The given field value</param>
        /// <param name="baseValue">The base value</param>
        /// <returns>The field inserted text value</returns>
        public TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue)
        {
            // bool.Parse accepts any case and throws on anything but true or false text. The
            // result is written as a 1 or 0 into the field.
            return _bitFieldIntegerDescriptor.InsertFieldValue(bool.Parse(fieldValue.AsString()) ? new TextValue("1") : new TextValue("0"), baseValue);
        }

        /// <summary>
        /// Gets the name of the base parameter.
        /// </summary>
        /// <value>
        /// The name of the base parameter.
        /// </value>
        public ParameterName BaseParameterName
        {
            get
            {
                return _bitFieldIntegerDescriptor.BaseParameterName;
            }
        }

        /// <summary>
        /// Determines whether the specified input value is valid value.
        /// </summary>
        /// <param name="inputValue">
        /// The input value.
        /// </param>
        /// <returns>
        /// True or False; True if Valid
        /// </returns>
        public bool IsValidValue(TextValue inputValue)
        {
            // Unlike bool.Parse, only the exact casing "True" or "False" passes here, so "true" is
            // rejected.
            return inputValue.AsString().Equals(bool.TrueString) || inputValue.AsString().Equals(bool.FalseString);
        }

        /// <summary>
        /// Determines whether [is valid partial value] [the specified input value].
        /// </summary>
        /// <param name="inputValue">
        /// The input value.
        /// </param>
        /// <returns>
        /// True or False; True if Valid
        /// </returns>
        /// <exception cref="NotImplementedException">partial boolean values not expected</exception>
        public bool IsValidPartialValue(TextValue inputValue)
        {
            throw new NotImplementedException("partial boolean values not expected");
        }

        /// <summary>
        /// Determines whether [is valid value] [the specified input value].
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <param name="minimumValue">The minimum value.</param>
        /// <param name="maximumValue">The maximum value.</param>
        /// <returns>True or False; True if Valid</returns>
        public bool IsValidValue(TextValue inputValue, RangeLimitDescriptor minimumValue, RangeLimitDescriptor maximumValue)
        {
            // Range limits do not apply to a boolean, so they are ignored.
            return IsValidValue(inputValue);
        }

        /// <summary>
        /// Gets the value of the field from the given base value.
        /// </summary>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <returns>
        /// The <see cref="uint"/>.
        /// </returns>
        public uint GetFieldValue(TextValue baseValue)
        {
            return _bitFieldIntegerDescriptor.GetFieldValue(baseValue);
        }

        /// <summary>
        /// Puts the value of the field into the given base value.
        /// </summary>
        /// <param name="fieldValue">
        /// The field value.
        /// </param>
        /// <param name="baseValue">
        /// The base value.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The <see cref="TextValue"/>.
        /// </returns>
        public TextValue PutFieldValue(uint fieldValue, TextValue baseValue, int position)
        {
            return _bitFieldIntegerDescriptor.PutFieldValue(fieldValue, baseValue, position);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="other">
        /// The <see cref="T:System.Object" /> to compare with the current <see cref="T:System.Object" />.
        /// </param>
        /// <returns>
        /// True if the specified <see cref="T:System.Object" /> is equal to the current
        /// <see cref="T:System.Object" />; otherwise, false.
        /// </returns>
        public override bool Equals(object other)
        {
            var o = other as BitFieldBooleanDescriptor;
            if (o == null)
            {
                return false;
            }

            // Equality and the hash both come only from the nested bit-field descriptor.
            // Base-class state is not compared.
            return Equals(_bitFieldIntegerDescriptor, o._bitFieldIntegerDescriptor);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            return _bitFieldIntegerDescriptor.GetHashCode();
        }
    }
}
