/*
 * Describes a signed fixed-point real type with a given number of whole and fractional bits. It
 * handles text parsing, formatting, arithmetic, percentage stepping and default range limits,
 * doing every calculation in decimal. Values arrive as TextValue strings and are converted with
 * AsDecimal for each operation. The largest magnitude comes from the bit sizes: the largest signed
 * whole value plus the weights of all the fractional bits. Stream reading, stream writing and the
 * type id written to a stream work only for the 16.16 layout, and BuildDescriptor maps id 0x30
 * back to that layout.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class FixedRealDescriptor : INumericDescriptor, IFormatDescriptor, IDataTypeDescriptor, IBasicDataTypeDescriptor
    {
        /// <summary>
        /// Type id byte written by WriteServlinkTypeIdToStream and matched by BuildDescriptor.
        /// </summary>
        private const byte FixedRealServlinkTypeId = 0x30;       

        private readonly int _wholeSize;
        private readonly int _fractionSize;
        /// <summary>
        /// Defaults to 10 through the two-argument constructor and can be changed through
        /// MaximumPercentageChange. It takes no part in Equals or GetHashCode, so descriptors that
        /// differ only here compare equal.
        /// </summary>
        private uint _maximumPercentageChange;

        public FixedRealDescriptor(int wholeSize, int fractionSize) : this(wholeSize, fractionSize, 10)
        {
        }

        public FixedRealDescriptor(int wholeSize, int fractionSize, uint maximumPercentageChange)
        {
            _wholeSize = wholeSize;
            _fractionSize = fractionSize;
            _maximumPercentageChange = maximumPercentageChange;
        }

        /// <summary>
        /// Get the number of whole value bits.
        /// </summary>
        public int WholeSize => _wholeSize;

        /// <summary>
        /// Get the number of fractional value bits.
        /// </summary>
        public int FractionSize => _fractionSize;

        /// <summary>
        /// Determine whether this <see cref="FixedRealDescriptor"/> instance is logically equal
        /// to one another.
        /// </summary>
        /// <param name="obj">
        /// An instance against which to test logical equality.
        /// </param>
        /// <returns>
        /// true if <paramref name="obj"/> is logically equal to this instance, false otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            FixedRealDescriptor other = obj as FixedRealDescriptor;
            if (other == null)
            {
                return false;
            }
            // Only the bit sizes decide equality.
            return (_wholeSize == other._wholeSize) && (_fractionSize == other._fractionSize);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode" />
        /// is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="FixedRealDescriptor" /> instance.
        /// </returns>
        public override int GetHashCode()
        {
            // For a 16.16 layout this gives (16 << 8) ^ 16 = 4096 ^ 16 = 4112.
            return (_wholeSize << 8) ^ _fractionSize;
        }

        /// <summary>
        /// One whole bit is spent on the sign, so 16 whole bits give 2^15 - 1 = 32767.
        /// </summary>
        private decimal MaxWholeValue => (decimal)Math.Pow(2, (WholeSize - 1)) - 1;

        private decimal MaxFractionalValue
        {
            get
            {
                decimal returnValue = 0.0M;
                decimal divisor = 1;
                // Adds the weights 1/2, 1/4 and so on of each fractional bit, giving 1 - 2^-n.
                // Sixteen bits give 0.9999847412109375, and zero fractional bits give 0.
                for (int fractionalBitIndex = 0; fractionalBitIndex < _fractionSize; fractionalBitIndex++)
                {
                    divisor *= 0.5M;
                    returnValue += divisor;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// Integer division of the total bit count: 16 + 16 bits give 4 bytes.
        /// </summary>
        public int ByteCount => (_wholeSize + _fractionSize)/8;

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // The negative of the maximum, so the range is symmetric; for 16.16 the minimum is
            // -32767.9999847412109375, written in invariant culture.
            return new RangeLimitDescriptor(true,
                new TextValue((-1 * (MaxWholeValue + MaxFractionalValue)).ToString(CultureInfo.InvariantCulture)));
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            // For 16.16 this is 32767 + 0.9999847412109375 = 32767.9999847412109375.
            return new RangeLimitDescriptor(true,
                new TextValue((MaxWholeValue + MaxFractionalValue).ToString(CultureInfo.InvariantCulture)));
        }

        public bool CanParse(TextValue inputValue)
        {
            // Builds the pattern from the value's own culture. It allows an optional sign, then
            // optional digits followed by the decimal separator, then at least one digit, then an
            // optional exponent with an optional sign and at least one digit. In invariant culture
            // "-1.5e3" and ".5" match, while "1." and "1e" do not.
            string pattern = @"^[" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?" +
                             @"(\d*" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NumberDecimalSeparator) +
                             @")?\d+([eE][" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?\d+)?$";
            return Regex.IsMatch(inputValue.AsString(), pattern, RegexOptions.IgnoreCase);
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Same shape as CanParse, except that everything after the separator is optional and
            // the exponent digits may be empty. This lets text still being typed pass, such as "",
            // "-", "1." or "1e-".
            string pattern = @"^[" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?" +
                             @"(\d*" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NumberDecimalSeparator) +
                             @")?" +
                             @"(\d+([eE][" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?\d*)?)?$";
            return Regex.IsMatch(inputValue.AsString(), pattern, RegexOptions.IgnoreCase);
        }

        public string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            try
            {
                decimal valueAsDecimal = value.AsDecimal();
                return valueAsDecimal.ToString(numberFormat, provider);
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown with throw; so the original stack
                // trace is kept.
                Trace.WriteLine("FixedRealDescriptor.Format(): " + e);
                throw;
            }
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            // True when either limit passed in differs from this type's default, meaning the
            // caller has narrowed the range.
            return !DefaultMinimumRangeLimit().Equals(minimum) || !DefaultMaximumRangeLimit().Equals(maximum);
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Sizes other than 16.16 throw before anything is written.
            if (!(_wholeSize == 16) || !(_fractionSize == 16))
            {
                throw new NotSupportedException("Only 16x16 fixed-point reals are currently supported");                
            }
            dataStream.WriteFixed16x16(value.AsDecimal());
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            if (!(_wholeSize == 16) || !(_fractionSize == 16))
            {
                throw new NotSupportedException("Only 16x16 fixed-point reals are currently supported");
            }
            // The value read is turned into text in invariant culture, whatever the caller's
            // culture is.
            return new TextValue(dataStream.ReadFixed16x16().ToString(CultureInfo.InvariantCulture));            
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            if (!(_wholeSize == 16) || !(_fractionSize == 16))
            {
                throw new NotSupportedException("Only 16x16 fixed-point reals are currently supported");
            }

            dataStream.WriteUInt8(FixedRealServlinkTypeId);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            return value1.AsDecimal().CompareTo(value2.AsDecimal());
        }

        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            // Uses general "g" formatting, whereas FloatDescriptor uses round-trip "r".
            return value.ToString("g", cultureInfo);
        }

        public TextValue CreateValue(string value)
        {
            TextValue returnValue = new TextValue(value);
            // Text is checked against the CanParse pattern using the culture of the new TextValue.
            if (!CanParse(returnValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return returnValue;
        }

        public bool SupportsTextSearch => false;

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            return value.AsDecimal();
        }

        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            // Zero and positive values get +1 and negative values get -1, so the absolute
            // multiplier always moves the value upward. With 10%, a value of 10 becomes 10 * 1.1 =
            // 11, and -10 becomes -10 * |-1 + 0.1| = -9.
            var percentageMultiplier =
                Compare(value, new TextValue("0")) >= 0 ? 1.0f : -1.0f;

            float multiplier = Math.Abs(percentageMultiplier + (Convert.ToSingle(incrementPercentage) / 100));

            // IS-1485 missing range filter overriden with hard coded filter to check within +/- 0.2 range.
            if (Compare(value, new TextValue("-0.2")) < 0 || Compare(value, new TextValue("0.2")) > 0)
            {
                return Multiply(value, numberFormat, cultureInfo, new TextValue(multiplier.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                // Values from -0.2 to 0.2, ends included, step by a fixed 0.01, because a
                // percentage step would barely move a value near zero and would not move zero at
                // all.
                return Add(value, numberFormat, cultureInfo, new TextValue("0.01"));
            }
        }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            var percentageMultiplier =
                Compare(value, new TextValue("0")) >= 0 ? 1.0f : -1.0f;

            // This mirrors Increment so the value always moves downward. With 10%, a value of 10
            // becomes 10 * 0.9 = 9, and -10 becomes -10 * |-1 - 0.1| = -11. At 100%, any positive
            // value outside the band becomes 0.
            var multiplier = Math.Abs(percentageMultiplier - (Convert.ToSingle(decrementPercentage) / 100));

            // IS-1485 missing range filter overriden with hard coded filter to check within +/- 0.2 range.
            if (Compare(value, new TextValue("-0.2")) < 0 || Compare(value, new TextValue("0.2")) > 0)
            {
                return Multiply(value, numberFormat, cultureInfo, new TextValue(multiplier.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                // Inside the same band, the value steps down by a fixed 0.01.
                return Subtract(value, numberFormat, cultureInfo, new TextValue("0.01"));
            }
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
        {
            // The arithmetic helpers work in decimal and format with the caller's format and
            // culture; Divide throws DivideByZeroException when the divisor is 0.
            return (value.AsDecimal() + addValue.AsDecimal()).ToString(numberFormat, cultureInfo);
        }

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
        {
            return (value.AsDecimal() - subtractValue.AsDecimal()).ToString(numberFormat, cultureInfo);
        }

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
        {
            return (value.AsDecimal() * multiplyValue.AsDecimal()).ToString(numberFormat, cultureInfo);
        }

        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            return (value.AsDecimal() / divideValue.AsDecimal()).ToString(numberFormat, cultureInfo);
        }

        public uint MaximumPercentageChange
        {
            get { return _maximumPercentageChange; }
            set { _maximumPercentageChange = value; }
        }

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            // Any other id returns null, so a caller can try each descriptor type's builder in
            // turn.
            return servlinkTypeId == FixedRealServlinkTypeId ? new FixedRealDescriptor(16, 16) : null;
        }
    }
}
