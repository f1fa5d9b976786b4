namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.Serialization;
    using Obtanix.Utility;

    /// <summary>
    /// Base class for arrays
    /// </summary>
    public abstract class BaseArrayDescriptor : IArrayDescriptor
    {
        /// <summary>
        /// The _expression.
        /// </summary>
        private ExpressionDescriptor _expression;

        /// <summary>
        /// The _is monotonic restricted.
        /// </summary>
        private bool _isMonotonicRestricted;

        /// <summary>
        /// The float type that an expression gives, made once so that what is set on it stays.
        /// </summary>
        private FloatDescriptor _expressionDataType;

        public abstract int Size { get; }

        /// <summary>
        /// The data type descriptor that does not account for expressions
        /// </summary>
        public abstract IDataTypeDescriptor DeviceDataType { get; }

        /// <inheritdoc/>
        public abstract void WriteValueToStream(TextValue value, DataStream dataStream);

        /// <inheritdoc/>
        public abstract TextValue ReadValueFromStream(DataStream dataStream);

        /// <inheritdoc/>
        public abstract void WriteServlinkTypeIdToStream(DataStream dataStream);

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseArrayDescriptor"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="isMontonicrestricted">The is montonicrestricted.</param>
        protected BaseArrayDescriptor(ExpressionDescriptor expression, bool isMontonicrestricted)
        {
            _expression = expression;
            _isMonotonicRestricted = isMontonicrestricted;
        }

        /// <summary>Initializes a new instance of the <see cref="BaseArrayDescriptor"/> class.</summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected BaseArrayDescriptor(SerializationInfo info, StreamingContext context)
        {
            // Missing or unreadable entries are silently skipped, so the expression stays null and
            // the flag stays false.
            try
            {
                _expression = (ExpressionDescriptor)info.GetValue("_expression", typeof(ExpressionDescriptor));
            }
            catch
            {
            }

            try
            {
                _isMonotonicRestricted = info.GetBoolean("_isMonotonicRestricted");
            }
            catch
            {
            }
        }

        /// <inheritdoc/>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_expression", _expression);
            info.AddValue("_isMonotonicRestricted", _isMonotonicRestricted);
        }

        #region IDataTypeDescriptor

        /// <summary>
        /// Gets the number of bytes in the data type.
        /// </summary>
        /// <value>
        /// The its size in <see cref="Byte"/>.
        /// </value>
        [Browsable(false)]
        public int ByteCount
        {
            get
            {
                // The byte size is the element bytes times the element count, for example a 4-byte
                // element times 10 gives 40.
                return DeviceDataType.ByteCount * Size;
            }
        }

        #endregion

        /// <inheritdoc/>
        [Browsable(false)]
        public IDataTypeDescriptor DataTypeDescriptor
        {
            get
            {
                if (!HasExpression)
                {
                    return DeviceDataType;
                }

                // if has Expression (i.e float input type does not fit types that have expressions)...
                return _expressionDataType ?? (_expressionDataType = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single));
            }
        }

        /// <inheritdoc/>
        public bool IsMonotonicRestricted
        {
            get
            {
                return _isMonotonicRestricted;
            }

            set
            {
                _isMonotonicRestricted = value;
            }
        }

        /// <inheritdoc/>
        public INumericDescriptor DataTypeAsNumeric
        {
            get
            {
                return DataTypeDescriptor as INumericDescriptor;
            }
        }

        /// <summary>Test to see if the expression is set or not</summary>
        protected bool HasExpression
        {
            get
            {
                return _expression != null;
            }
        }

        #region Conversions

        /// <inheritdoc/>
        public TextValue UserToDevice(TextValue userValue)
        {
            if (userValue == null)
            {
                return null;
            }

            if (userValue.ElementCount > 1)
            {
                // Multi-element values convert element by element. The result uses the invariant
                // culture, whatever culture the input had.
                return new TextValue(Array.ConvertAll(userValue.Elements, value => UserToDevice(value)));
            }

            // Without an expression, the value is re-formatted in the invariant culture. This
            // throws when the device type is not both a basic and a numeric descriptor.
            return HasExpression
                       ? InverseEvaluateExpression(userValue, CultureInfo.InvariantCulture, DeviceDataType)
                       : ToInvariantCulture(userValue);
        }

        /// <inheritdoc/>
        public TextValue DeviceToUser(TextValue deviceValue, string format, System.Globalization.CultureInfo cultureInfo)
        {
            if (deviceValue == null)
            {
                return null;
            }

            if (deviceValue.ElementCount > 1)
            {
                return new TextValue(Array.ConvertAll(deviceValue.Elements, value => DeviceToUser(value, format, cultureInfo)));
            }

            // Without an expression, DataTypeAsNumeric must not be null, or this throws.
            return HasExpression ? EvaluateExpression(deviceValue, format, cultureInfo) : new TextValue(DataTypeAsNumeric.Format(deviceValue, format, cultureInfo));
        }
        #endregion

        /// <summary>
        /// The format.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="numberFormat">The number format.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The <see cref="string"/>.</returns>
        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            return DataTypeAsNumeric.Format(value, numberFormat, provider);
        }

        /// <summary>Formats the value based on the number format.</summary>
        /// <param name="value">The value needed to be formatted.</param>
        /// <param name="cultureInfo">The culture info.</param>
        /// <returns>Name of the formatted value</returns>
        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            return DataTypeAsNumeric.FormatValue(value, cultureInfo);
        }

        /// <inheritdoc/>
        public string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo)
        {
            var result = new string[values.Length];
            for (var index = 0; index < values.Length; index++)
            {
                result[index] = FormatValue(values[index], cultureInfo);
            }

            return result;
        }

        /// <inheritdoc/>
        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return RangeLimit(DeviceDataType.DefaultMinimumRangeLimit());
        }

        /// <inheritdoc/>
        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return RangeLimit(DeviceDataType.DefaultMaximumRangeLimit());
        }

        private RangeLimitDescriptor RangeLimit(RangeLimitDescriptor deviceRangeLimit)
        {
            // With an expression, the device limit is passed through the expression, so limits
            // appear in user units.
            return this.HasExpression
                       ? new RangeLimitDescriptor(true, EvaluateExpression(deviceRangeLimit.ConstantValue, null, CultureInfo.InvariantCulture))
                       : deviceRangeLimit;
        }

        /// <summary>
        /// The can parse.
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool CanParse(TextValue inputValue)
        {
            // The input must hold either exactly Size elements or a single element. Every element
            // must also parse as the element type.
            if (inputValue.ElementCount != this.Size && !(inputValue.ElementCount == 1))
            {
                return false;
            }

            foreach (var value in inputValue.Elements)
            {
                if (!this.DataTypeAsNumeric.CanParse(value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The is partial input valid.
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool IsPartialInputValid(TextValue inputValue)
        {
            return this.DataTypeAsNumeric.IsPartialInputValid(inputValue);
        }

        /// <summary>
        /// The is range constrained.
        /// </summary>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // The range counts as constrained as soon as either limit differs from the default
            // limit of the data type.
            return !DefaultMinimumRangeLimit().Equals(minimum)
                   || !DefaultMaximumRangeLimit().Equals(maximum);
        }

        /// <summary>
        /// The compare.
        /// </summary>
        /// <param name="value1">The value 1.</param>
        /// <param name="value2">The value 2.</param>
        /// <returns>The <see cref="int"/>.</returns>
        public int Compare(TextValue value1, TextValue value2)
        {
            return this.DataTypeAsNumeric.Compare(value1, value2);
        }

        /// <summary>
        /// This returns a textValue, having string value invariant of the user locale.
        /// This is required by GUI to set formatted string value for array elements.
        /// </summary>
        /// <param name="deviceValue">The device value.</param>
        /// <returns>The <see cref="TextValue"/>.</returns>
        private TextValue ToInvariantCulture(TextValue deviceValue)
        {
            var value = (DeviceDataType as IBasicDataTypeDescriptor).ConvertToPrimitive(deviceValue) as IFormattable;
            var formattedValue = (DeviceDataType as INumericDescriptor).FormatValue(value, CultureInfo.InvariantCulture);
            return new TextValue(formattedValue);
        }

        #region IDataTypeDescriptor

        /// <inheritdoc/>
        public TextValue CreateValue(string value)
        {
            // Creation uses the invariant culture and space splitting. CanParse allows one element
            // as well as Size elements.
            var textValue = TextValue.FromSpaceDelimited(value);
            if (!this.CanParse(textValue))
            {
                throw new ArgumentException("Invalid value");
            }

            return textValue;
        }

        /// <inheritdoc/>
        public bool SupportsTextSearch
        {
            get { return false; }
        }
        #endregion

        /// <inheritdoc/>
        public System.IConvertible[] ConvertToPrimitive(TextValue value)
        {
            // Unlike CanParse, a single element is rejected here unless Size is 1.
            if (value.ElementCount != Size)
            {
                throw new ArgumentException("Specified value does not match size of array.");
            }

            // When an expression is set, elements are converted with the float descriptor, not
            // with the device type.
            return Array.ConvertAll(value.Elements, elementValue => this.DataTypeAsBasic.ConvertToPrimitive(elementValue));
        }

        /// <inheritdoc/>
        public string Increment(
            TextValue value,
            string numberFormat,
            System.Globalization.CultureInfo cultureInfo,
            uint incrementPercentage)
        {
            return this.DataTypeAsNumeric.Increment(value, numberFormat, cultureInfo, incrementPercentage);
        }

        /// <inheritdoc/>
        public string Decrement(
            TextValue value,
            string numberFormat,
            System.Globalization.CultureInfo cultureInfo,
            uint decrementPercentage)
        {
            return this.DataTypeAsNumeric.Decrement(value, numberFormat, cultureInfo, decrementPercentage);
        }

        /// <inheritdoc/>
        public string Add(
            TextValue value,
            string numberFormat,
            System.Globalization.CultureInfo cultureInfo,
            TextValue addValue)
        {
            return this.DataTypeAsNumeric.Add(value, numberFormat, cultureInfo, addValue);
        }

        /// <inheritdoc/>
        public string Subtract(
            TextValue value,
            string numberFormat,
            System.Globalization.CultureInfo cultureInfo,
            TextValue subtractValue)
        {
            return this.DataTypeAsNumeric.Subtract(value, numberFormat, cultureInfo, subtractValue);
        }

        /// <inheritdoc/>
        public string Multiply(
            TextValue value,
            string numberFormat,
            System.Globalization.CultureInfo cultureInfo,
            TextValue multiplyValue)
        {
            return this.DataTypeAsNumeric.Multiply(value, numberFormat, cultureInfo, multiplyValue);
        }

        /// <inheritdoc/>
        public string Divide(
            TextValue value,
            string numberFormat,
            System.Globalization.CultureInfo cultureInfo,
            TextValue divideValue)
        {
            return this.DataTypeAsNumeric.Divide(value, numberFormat, cultureInfo, divideValue);
        }

        /// <inheritdoc/>
        public uint MaximumPercentageChange
        {
            get
            {
                return this.DataTypeAsNumeric.MaximumPercentageChange;
            }

            set
            {
                this.DataTypeAsNumeric.MaximumPercentageChange = value;
            }
        }

        /// <summary>Is the expression equal</summary>
        /// <param name="other"> other base array descriptor</param>
        /// <returns>expression</returns>
        protected bool IsEqualExpression(BaseArrayDescriptor other)
        {
            // The comparison relies on the expression's own Equals. Two null expressions count as
            // equal.
            return object.Equals(_expression, other._expression);
        }

        /// <summary>Evaluate an expression</summary>
        /// <param name="constantValue">constant value</param>
        /// <param name="numberFormat">numberFormat </param>
        /// <param name="info">info </param>
        /// <returns>The evaluated expression</returns>
        protected TextValue EvaluateExpression(TextValue constantValue, string numberFormat, CultureInfo info)
        {
            return _expression.Evaluate(constantValue, numberFormat, info);
        }

        /// <summary>Inverse evaluate the expression</summary>
        /// <param name="constantValue">constant value</param>
        /// <param name="info">info </param>
        /// <param name="desc">data type descriptor</param>
        /// <returns>the inverse evaluated expression</returns>
        protected TextValue InverseEvaluateExpression(TextValue constantValue, CultureInfo info, IDataTypeDescriptor desc)
        {
            return _expression.InverseEvaluate(constantValue, info, desc);
        }

        /// <summary>
        /// This is null when the effective data type is not a basic descriptor, so
        /// ConvertToPrimitive would throw.
        /// </summary>
        private IBasicDataTypeDescriptor DataTypeAsBasic
        {
            get
            {
                return DataTypeDescriptor as IBasicDataTypeDescriptor;
            }
        }
    }
}
