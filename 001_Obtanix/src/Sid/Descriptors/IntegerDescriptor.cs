using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>Defines the data type of a scalar or vector parameter from a HEC or a function param
	/// from an HMU.</summary>
    /// <remarks>Although AllParameters in this FCDF define a property of class ScalarParameterDescriptor,
    /// the HEC and HMU each define a different set of allowable values and allowable ways of representing
    /// those. The HEC is assumed to represent things natively as 'int', but can support 'short' and 'sbyte'
    /// via implicit widening conversions. The HMU CAN natively support all three data types. The purpose
    /// of this implementing class (and interface) is to centrally ensure the accurate serialization of
    /// parameter values in the manner required by HMU, s.t. data moving between PC and HMU is correct.</remarks>
	[Serializable]
	public class IntegerDescriptor : ISerializable, INumericDescriptor, IFormatDescriptor, IDataTypeDescriptor, IBasicDataTypeDescriptor
	{
		// *** *** *** *** Post-PF2 Servlink 2.4 Extension *** *** *** ***

		// HMU 'FormatId' identifiers for indicated data types (i.e. declaring following bytes to be of that type.)
		/// <summary>
		/// The unsigned ids carry the high bit at every size; BuildDescriptor relies on all six ids
		/// being distinct.
		/// </summary>
		private const byte Signed8ServlinkTypeId = 0x02;
		private const byte Unsigned8ServlinkTypeId = 0x82; // +VE __size/8 -1 to identify as SID.
		private const byte Signed16ServlinkTypeId = 0x03;
		private const byte Unsigned16ServlinkTypeId = 0x83;	// +VE __size/8 -1 to identify as SID.
		private const byte Signed32ServlinkTypeId = 0x04;
		private const byte Unsigned32ServlinkTypeId = 0x84;	// +VE __size/8 -1 to identify as SID.
		// *** *** *** *** *** *** *** *** *** *** *** *** *** *** *** *** *** *** *** 

		#region Constructors

		public IntegerDescriptor(int size, bool isSigned) : this(size, isSigned, 10) { }
		/// <summary>
		/// Size is expected to be 8, 16 or 32; other sizes make the read, write and type id methods
		/// throw and the default limits return null.
		/// </summary>
		public IntegerDescriptor(int size, bool isSigned, uint maximumPercentageChange)
		{
			_size = size;
			_isSigned = isSigned;
			_maximumPercentageChange = maximumPercentageChange;
		}

		#endregion

		#region ISerializable Members

		/// <summary>
		/// Accepts both plain field names and names prefixed with IntegerDescriptor+, so data saved
		/// under either naming still loads.
		/// </summary>
		protected IntegerDescriptor(SerializationInfo info, StreamingContext context)
		{
			if (info.Exists("_size"))
			{
				_size = info.GetInt32("_size");
				_isSigned = info.GetBoolean("_isSigned");
			}
			else
			{
                _size = info.GetInt32("IntegerDescriptor+_size");
				_isSigned = info.GetBoolean("IntegerDescriptor+_isSigned");
			}

            // Data saved without this field gets 10, matching the two-argument constructor.
            if(info.Exists("_maximumPercentageChange"))
            {
                _maximumPercentageChange = info.GetUInt32("_maximumPercentageChange");
            }
            else
            {
                // previously saved session
                _maximumPercentageChange = 10; // default
            }
		}

		/// <summary>
		/// Writes only the plain names, so a round trip always loads through the first branch.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_size", _size);
			info.AddValue("_isSigned", _isSigned);
			info.AddValue("_maximumPercentageChange", _maximumPercentageChange);
		}

		#endregion

		#region Class Members

		public int Size { get { return _size; } }
		public bool IsSigned { get { return _isSigned; } }
		/// <summary>
		/// Example: a 16-bit type gives 2 bytes.
		/// </summary>
		public int ByteCount { get { return _size / 8; } }

		public virtual RangeLimitDescriptor DefaultMinimumRangeLimit()
		{
			switch(_size)
			{
				// Limits are kept as invariant-culture text, e.g. -128 for signed 8-bit and 0 for
				// unsigned.
				case 8: return new RangeLimitDescriptor(true, new TextValue(_isSigned ? SByte.MinValue.ToString(CultureInfo.InvariantCulture) : Byte.MinValue.ToString(CultureInfo.InvariantCulture)));
				case 16: return new RangeLimitDescriptor(true, new TextValue(_isSigned ? Int16.MinValue.ToString(CultureInfo.InvariantCulture) : UInt16.MinValue.ToString(CultureInfo.InvariantCulture)));
				case 32: return new RangeLimitDescriptor(true, new TextValue(_isSigned ? Int32.MinValue.ToString(CultureInfo.InvariantCulture) : UInt32.MinValue.ToString(CultureInfo.InvariantCulture)));
			}

			return null;
		}

		public virtual RangeLimitDescriptor DefaultMaximumRangeLimit()
		{
			switch(_size)
			{
				case 8: return new RangeLimitDescriptor(true, new TextValue(_isSigned ? SByte.MaxValue.ToString(CultureInfo.InvariantCulture) : Byte.MaxValue.ToString(CultureInfo.InvariantCulture)));
				case 16: return new RangeLimitDescriptor(true, new TextValue(_isSigned ? Int16.MaxValue.ToString(CultureInfo.InvariantCulture) : UInt16.MaxValue.ToString(CultureInfo.InvariantCulture)));
				case 32: return new RangeLimitDescriptor(true, new TextValue(_isSigned ? Int32.MaxValue.ToString(CultureInfo.InvariantCulture) : UInt32.MaxValue.ToString(CultureInfo.InvariantCulture)));
			}

			return null;
		}

		#region IDataTypeDescriptor Members

		/// <summary>
		/// Accepts an optional single sign and at least one digit, using the signs of the value's
		/// own culture; digit count is not checked against the type's range here.
		/// </summary>
		public virtual bool CanParse(TextValue inputValue)
		{
			// Compare using style-specific regular expressions
			// Apparently, we don't have to worry about not showing
			// zillions of digits given the user's style because we're not
			// doing any parsing using .NET API. Just leave this up to the
			// user and they'll just need to correct their typing errors.
			string expression;
			if(_isSigned)
			{
				expression = "^["
					+ Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign)
					+ Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign)
					+ "]?\\d+$";
			}
			else
			{
				// Allow a leading '+' in case explicit positive sign required.
				expression = "^" + Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) + "?\\d+$";
			}

			return Regex.IsMatch(inputValue.AsString(), expression, RegexOptions.IgnoreCase);
		}

        /// <summary>
        /// Same pattern as CanParse but with zero or more digits, so an empty string or a lone sign
        /// passes while the user is still typing.
        /// </summary>
        public bool IsPartialInputValid(TextValue inputValue)
        {
            string expression;
            if (_isSigned)
            {
                expression = "^["
                    + Regex.Escape(inputValue.CultureInfo.NumberFormat.NegativeSign)
                    + Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign)
                    + "]?\\d*$";
            }
            else
            {
                // Allow a leading '+' in case explicit positive sign required.
                expression = "^" + Regex.Escape(inputValue.CultureInfo.NumberFormat.PositiveSign) + "?\\d*$";
            }

            return Regex.IsMatch(inputValue.AsString(), expression, RegexOptions.IgnoreCase);
        }

		public virtual string Format(TextValue value, string numberFormat, IFormatProvider provider)
		{
            // The round-trip format is mapped to general, as "r" is not a valid format for
            // integral types.
            string bestNumberFormat = GetBestNumberFormat(numberFormat);
			try
			{
				// Conversion overflow from the As* calls is logged and rethrown; an unsupported
				// size falls through to the InvalidOperationException below.
				switch(_size)
				{
					case 8: return _isSigned ? value.AsSByte().ToString(bestNumberFormat, provider) : value.AsByte().ToString(bestNumberFormat, provider);
					case 16: return _isSigned ? value.AsShort().ToString(bestNumberFormat, provider) : value.AsUShort().ToString(bestNumberFormat, provider);
					case 32: return _isSigned ? value.AsInt().ToString(bestNumberFormat, provider) : value.AsUInt().ToString(bestNumberFormat, provider);
				}
			}
			catch(Exception exception)
			{
				Trace.WriteLine("IntegerDescriptor.Format(): " + exception);
				throw(exception);
			}

			throw new InvalidOperationException();
		}

        private string GetBestNumberFormat(string numberFormat)
        {
            if (RoundTripFormat.Equals(numberFormat))
            {
                return GeneralFormat;
            }
            else
            {
                return numberFormat;
            }
        }

		/// <summary>Returns whether the range is explicitly limited, as opposed
		/// to being simply that of the data type.</summary>
		public virtual bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
		{
			// Example: for unsigned 8-bit, limits 0 and 255 are unconstrained; any other limit
			// pair is constrained. Equality is that of RangeLimitDescriptor.
			return !DefaultMinimumRangeLimit().Equals(minimum) || !DefaultMaximumRangeLimit().Equals(maximum);
		}

		public virtual void WriteValueToStream(TextValue value, DataStream dataStream)
		{
			// An unsupported size writes nothing and does not throw, unlike the read and type id
			// methods.
			switch(_size)
			{
				case 8: if(_isSigned) { dataStream.WriteInt8(value.AsSByte()); } else { dataStream.WriteUInt8(value.AsByte()); } break;
				case 16: if(_isSigned) { dataStream.WriteInt16(value.AsShort()); } else { dataStream.WriteUInt16(value.AsUShort()); } break;
				case 32: if(_isSigned) { dataStream.WriteInt32(value.AsInt()); } else { dataStream.WriteUInt32(value.AsUInt()); } break;
			}
		}

        /// <remarks>Public for unit testing.</remarks>
		public virtual TextValue ReadValueFromStream(DataStream dataStream)
		{
			switch(_size)
			{
				// Values are returned as invariant-culture text so later parsing does not depend
				// on the user's culture.
				case 8: if(_isSigned) { return new TextValue(dataStream.ReadInt8().ToString(CultureInfo.InvariantCulture)); } else { return new TextValue(dataStream.ReadUInt8().ToString(CultureInfo.InvariantCulture)); }
				case 16: if(_isSigned) { return new TextValue(dataStream.ReadInt16().ToString(CultureInfo.InvariantCulture)); } else { return new TextValue(dataStream.ReadUInt16().ToString(CultureInfo.InvariantCulture)); }
				case 32: if(_isSigned) { return new TextValue(dataStream.ReadInt32().ToString(CultureInfo.InvariantCulture)); } else { return new TextValue(dataStream.ReadUInt32().ToString(CultureInfo.InvariantCulture)); }
				default: throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// The id byte is written ahead of the value bytes to declare their type; BuildDescriptor
		/// is the reverse mapping.
		/// </summary>
		public virtual void WriteServlinkTypeIdToStream(DataStream dataStream)
		{
			switch(_size)
			{
				case 8:
				{
					if(_isSigned)
					{
						dataStream.WriteUInt8(Signed8ServlinkTypeId);
					}
					else
					{
						dataStream.WriteUInt8(Unsigned8ServlinkTypeId);
					}
					break;
				}

				case 16:
				{
					if(_isSigned)
					{
						dataStream.WriteUInt8(Signed16ServlinkTypeId);
					}
					else
					{
						dataStream.WriteUInt8(Unsigned16ServlinkTypeId);
					}
					break;
				}

				case 32:
				{
					if(_isSigned)
					{
						dataStream.WriteUInt8(Signed32ServlinkTypeId);
					}
					else
					{
						dataStream.WriteUInt8(Unsigned32ServlinkTypeId);
					}
					break;
				}

				default: throw new InvalidOperationException();
			}
		}

        /// <summary>
        /// Compares through long so every supported size, including unsigned 32-bit, fits without
        /// overflow.
        /// </summary>
        public virtual int Compare(TextValue value1, TextValue value2) { return value1.AsLong().CompareTo(value2.AsLong()); }
        public virtual string FormatValue(IFormattable value, CultureInfo cultureInfo) { return value.ToString(GeneralFormat, cultureInfo); }

		public TextValue CreateValue(string value)
		{
			TextValue result = new TextValue(value);
			if(!CanParse(result))
			{
				throw new ArgumentException("Invalid value");
			}
			return result;
		}

		public virtual bool SupportsTextSearch { get { return false; } }

		/// <summary>The primitive structured value encapsulated by relevant instances of the parameter.</summary>
		public virtual IConvertible ConvertToPrimitive(TextValue value) { return value.AsLong(); }

		// A percentage of the current value to increment by
		public string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage)
		{
			// Determine whether positive or negative.
			float sign = (Compare(value, new TextValue("0")) >= 0) ? 1 : -1;
			float multiplier = Math.Abs(sign + Convert.ToSingle(incrementPercentage) / 100);
			if(_isSigned)
			{
				// Near zero a percentage step would round to no change, so values from -10 to 10
				// step by one instead; unsigned values step by one up to 10.
				if(Compare(value, new TextValue("-10")) < 0 || Compare(value, new TextValue("10")) > 0)
				{
					return Multiply(value, numberFormat, cultureInfo, new TextValue(multiplier.ToString(CultureInfo.InvariantCulture)));
				}
				else
				{
					// value is between -10 and 10 and range permits a difference in sign
					return Add(value, numberFormat, cultureInfo, new TextValue("1"));
				}
			}
			else
			{
				if(Compare(value, new TextValue("10")) > 0)
				{
					return Multiply(value, numberFormat, cultureInfo, new TextValue(multiplier.ToString(CultureInfo.InvariantCulture)));
				}
				else
				{
					return Add(value, numberFormat, cultureInfo, new TextValue("1"));
				}
			}
		}

		// A percentage of the current value to decrement by
		public string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage)
		{
			// Determine whether positive or negative.
			float sign = (Compare(value, new TextValue("0")) >= 0) ? 1 : -1;
			float multiplier = Math.Abs(sign - Convert.ToSingle(decrementPercentage) / 100);
			if(_isSigned)
			{
				if(Compare(value, new TextValue("-10")) < 0 || Compare(value, new TextValue("10")) > 0)
				{
					return Multiply(value, numberFormat, cultureInfo, new TextValue(multiplier.ToString(CultureInfo.InvariantCulture)));
				}
				else
				{
					// value is between -10 and 10 and range permits a difference in sign
					return Subtract(value, numberFormat, cultureInfo, new TextValue("1"));
				}
			}
			else
			{
				if(Compare(value, new TextValue("10")) > 0)
				{
					return Multiply(value, numberFormat, cultureInfo, new TextValue(multiplier.ToString(CultureInfo.InvariantCulture)));
				}
				else
				{
					return Subtract(value, numberFormat, cultureInfo, new TextValue("1"));
				}
			}
		}

		public string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue)
		{
			// Arithmetic is done in double and rounded to the nearest long with Math.Round's
			// banker's rounding, e.g. 2.5 gives 2; the result is not clamped to the type's range.
			double result = value.AsDouble() + addValue.AsDouble();
			return ((long)Math.Round(result)).ToString(numberFormat, cultureInfo);
		}

		public string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue)
		{
			double result = value.AsDouble() - subtractValue.AsDouble();
			return ((long)Math.Round(result)).ToString(numberFormat, cultureInfo);
		}

		public string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue)
		{
			double result = value.AsDouble() * multiplyValue.AsDouble();
			return ((long)Math.Round(result)).ToString(numberFormat, cultureInfo);
		}

		public string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue)
		{
			double result = value.AsDouble() / divideValue.AsDouble();
			return ((long)Math.Round(result)).ToString(numberFormat, cultureInfo);
		}
        
        public uint MaximumPercentageChange
        {
            get { return _maximumPercentageChange; }
            set { _maximumPercentageChange = value; }
        }

		#endregion

		#region object overrides

		/// <summary>
		/// Two descriptors are equal on size and sign only; the maximum percentage change is
		/// ignored, and GetHashCode matches that.
		/// </summary>
		public override bool Equals(object other)
		{
			IntegerDescriptor otherDescriptor = other as IntegerDescriptor;
			if (otherDescriptor == null)
				return false;

			return _size == otherDescriptor._size && _isSigned == otherDescriptor._isSigned;
		}

		public override int GetHashCode()
		{
			return _size ^ _isSigned.GetHashCode();
		}

		public override string ToString() { return IsSigned ? "Int" + Size : "UInt" + Size; }

		#endregion

        #endregion

        #region Static Methods

		/// <summary>
		/// Returns null for an unknown type id rather than throwing.
		/// </summary>
		public static IDataTypeDescriptor BuildDescriptor(byte servlinkTypeId)
        {
			if(servlinkTypeId == Signed8ServlinkTypeId)
			{
				return new IntegerDescriptor(8, true);
			}
			else if(servlinkTypeId == Unsigned8ServlinkTypeId)
			{
				return new IntegerDescriptor(8, false);
			}
			else if(servlinkTypeId == Signed16ServlinkTypeId)
			{
				return new IntegerDescriptor(16, true);
			}
			else if(servlinkTypeId == Unsigned16ServlinkTypeId)
			{
				return new IntegerDescriptor(16, false);
			}
			else if(servlinkTypeId == Signed32ServlinkTypeId)
			{
				return new IntegerDescriptor(32, true);
			}
			else if(servlinkTypeId == Unsigned32ServlinkTypeId)
			{
				return new IntegerDescriptor(32, false);
			}
			else
			{
				return null;
			}
        }

        #endregion

		#region Private Members

        private static readonly string RoundTripFormat = "r";
        private static readonly string GeneralFormat = "g";

		private readonly int _size;
		private readonly bool _isSigned;
		private uint _maximumPercentageChange;

		#endregion
	}
}
