/*
 * Describes a floating-point type with the same parsing, formatting, arithmetic, percentage
 * stepping and range-limit operations as the other numeric descriptors, but on float and double
 * values. The constructor accepts only single precision, and stream reading, stream writing and
 * the type id 0x20 are all single precision. FixFormat replaces a null, empty or "g" format with
 * the round-trip "r" format. Range limits and stream reads are written as invariant round-trip
 * text, so they parse back to the same number in any culture.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class FloatDescriptor : INumericDescriptor, IFormatDescriptor, IDataTypeDescriptor, IBasicDataTypeDescriptor
    {
        /// <summary>
        /// Type id byte written by WriteServlinkTypeIdToStream and matched by BuildDescriptor.
        /// </summary>
        private const byte FloatServlinkTypeId = 0x20;

        private readonly PrecisionEnum _precision;
        /// <summary>
        /// Defaults to 10 through the one-argument constructor and can be changed through
        /// MaximumPercentageChange. It takes no part in Equals or GetHashCode.
        /// </summary>
        private uint _maximumPercentageChange;

        public enum PrecisionEnum
        {
            Single,
            Double
        }

        public FloatDescriptor(PrecisionEnum precisionString) : this(precisionString, 10)
        {
        }

        public FloatDescriptor(PrecisionEnum precision, uint maximumPercentageChange)
        {
            if (precision != PrecisionEnum.Single)
            {
                // Any precision other than Single throws, so every instance built here is single
                // precision.
                throw new NotImplementedException("Float: only single precision currently implemented");
            }
            _precision = precision;
            _maximumPercentageChange = maximumPercentageChange;
        }

        public PrecisionEnum Precision => _precision;

        /// <summary>
        /// Determine whether this <see cref="FloatDescriptor"/> instance is logically equal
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
            FloatDescriptor other = obj as FloatDescriptor;
            if (other == null)
            {
                return false;
            }
            // Only the precision decides equality.
            return _precision == other._precision;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="GetHashCode" />
        /// is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="FloatDescriptor" /> instance.
        /// </returns>
        public override int GetHashCode()
        {
            return _precision.GetHashCode();
        }

        /// <summary>
        /// A single-precision value takes 4 bytes and a double-precision value takes 8.
        /// </summary>
        public int ByteCount => _precision == PrecisionEnum.Single ? 4 : 8;

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // The most negative finite value of the precision, as invariant round-trip text.
            return
                new RangeLimitDescriptor(true,
                    new TextValue((_precision == PrecisionEnum.Single
                        ? ToInvariantString(float.MinValue)
                        : ToInvariantString(double.MinValue))));
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            // The largest finite value of the precision, as invariant round-trip text.
            return
                new RangeLimitDescriptor(true,
                    new TextValue((_precision == PrecisionEnum.Single
                        ? ToInvariantString(float.MaxValue)
                        : ToInvariantString(double.MaxValue))));
        }

        public bool CanParse(TextValue inputValue)
        {
            // Same shape as FixedRealDescriptor.CanParse. In invariant culture "1e5" and "-.5"
            // match, while "1." and "e5" do not.
            string pattern = @"^[" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?" +
                             @"(\d*" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NumberDecimalSeparator) +
                             @")?\d+" +
                             @"([eE][" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?\d+)?$";
            return Regex.IsMatch(inputValue.AsString(), pattern, RegexOptions.IgnoreCase);
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Accepts unfinished input such as "", "+", "3." or "3E", which the full CanParse
            // pattern rejects.
            string pattern = @"^[" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?" +
                             @"(\d*" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NumberDecimalSeparator) +
                             @")?(\d+" +
                             @"([eE][" +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign) +
                             Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) +
                             @"]?\d*)?)?$";
            return Regex.IsMatch(inputValue.AsString(), pattern, RegexOptions.IgnoreCase);
        }

        public virtual string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            try
            {
                // Single-precision values are read with AsFloat, so the output shows float
                // precision rather than the digits of a widened double.
                return _precision == PrecisionEnum.Single
                    ? value.AsFloat().ToString(FixFormat(numberFormat), provider)
                    : value.AsDouble().ToString(FixFormat(numberFormat), provider);
            }
            catch (Exception e)
            {
                Trace.WriteLine("FloatDescriptor.Format(): " + e);
                throw;
            }
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return !DefaultMinimumRangeLimit().Equals(minimum) || !DefaultMaximumRangeLimit().Equals(maximum);
        }

        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // The assertion matches the constructor rule; the value is written as a 4-byte single.
            Debug.Assert(_precision == PrecisionEnum.Single);
            dataStream.WriteSingle(value.AsFloat());
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            Debug.Assert(_precision == PrecisionEnum.Single);
            // The read float becomes invariant round-trip text, so converting it back gives the
            // same float.
            return new TextValue(ToInvariantString(dataStream.ReadSingle()));
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            Debug.Assert(_precision == PrecisionEnum.Single);
            dataStream.WriteUInt8(FloatServlinkTypeId);
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // Comparison happens at the declared precision, so two texts that differ only beyond
            // float precision compare as equal in the single case.
            return _precision == PrecisionEnum.Single
                ? value1.AsFloat().CompareTo(value2.AsFloat())
                : value1.AsDouble().CompareTo(value2.AsDouble());
        }

        public string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            // Round-trip "r" ignores any precision requested by the caller.
            return value.ToString("r", cultureInfo);
        }

        private string ToInvariantString(IFormattable value)
        {
            // Invariant culture keeps range limits and stream values independent of the current
            // culture.
            return value.ToString("r", CultureInfo.InvariantCulture);
        }

        public TextValue CreateValue(string value)
        {
            TextValue returnValue = new TextValue(value);
            if (!CanParse(returnValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return returnValue;
        }

        public bool SupportsTextSearch => false;

        public IConvertible ConvertToPrimitive(TextValue value)
        {
            // The value is boxed as a double or a float to match the precision.
            return _precision == PrecisionEnum.Double ? (IConvertible)value.AsDouble() : value.AsFloat();
        }

        public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
        {
            var percentageMultiplier =
                Compare(value, new TextValue("0")) >= 0 ? 1.0f : -1.0f;

            // The same direction rule as FixedRealDescriptor: with 10%, a value of 10 is
            // multiplied by 1.1 and -10 by |-1 + 0.1| = 0.9, so the value rises either way. The
            // float multiplier is passed on as round-trip text.
            float multiplier = Math.Abs(percentageMultiplier + (Convert.ToSingle(incrementPercentage) / 100));

            // IS-1485 missing range filter overriden with hard coded filter to check within +/- 0.2 range.
            if (Compare(value, new TextValue("-0.2")) < 0 || Compare(value, new TextValue("0.2")) > 0)
            {
                return Multiply(value, FixFormat(numberFormat), cultureInfo, new TextValue(ToInvariantString(multiplier)));
            }
            else
            {
                // Values from -0.2 to 0.2, ends included, step by a fixed 0.01 instead of a
                // percentage.
                return Add(value, FixFormat(numberFormat), cultureInfo, new TextValue("0.01"));
            }
        }

        public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
        {
            var percentageMultiplier =
                Compare(value, new TextValue("0")) >= 0 ? 1.0f : -1.0f;

            // With 10%, a value of 10 is multiplied by 0.9 and -10 by 1.1, so the value falls
            // either way.
            var multiplier = Math.Abs(percentageMultiplier - (Convert.ToSingle(decrementPercentage) / 100));

            // IS-1485 missing range filter overriden with hard coded filter to check within +/- 0.2 range.
            if (Compare(value, new TextValue("-0.2")) < 0 || Compare(value, new TextValue("0.2")) > 0)
            {
                return Multiply(value, FixFormat(numberFormat), cultureInfo, new TextValue(ToInvariantString(multiplier)));
            }
            else
            {
                return Subtract(value, FixFormat(numberFormat), cultureInfo, new TextValue("0.01"));
            }
        }

        public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
        {
            // The arithmetic helpers compute in double even for single precision. They format
            // through FixFormat, so the default output is round-trip text.
            return (value.AsDouble() + addValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
        {
            return (value.AsDouble() - subtractValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
        {
            return (value.AsDouble() * multiplyValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
        {
            return (value.AsDouble() / divideValue.AsDouble()).ToString(FixFormat(numberFormat), cultureInfo);
        }

        public uint MaximumPercentageChange
        {
            get { return _maximumPercentageChange; }
            set { _maximumPercentageChange = value; }
        }

        public override string ToString()
        {
            // The text reflects the stored precision.
            return _precision == PrecisionEnum.Single ? "Single" : "Double";
        }

        public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
            // Any other id returns null, so a caller can try other descriptor types.
            return servlinkTypeId == FloatServlinkTypeId ? new FloatDescriptor(PrecisionEnum.Single) : null;
        }

        private static string FixFormat(string format)
        {
            // Only an exact lowercase "g" is replaced; "G" and every other format pass through
            // unchanged.
            return string.IsNullOrEmpty(format) || format.Equals("g") ? "r" : format;
        }
    }
}
