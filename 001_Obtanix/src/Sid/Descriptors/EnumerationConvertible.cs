using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// This class is returned from the EnumerationDescriptor when converting an enumeraiton to a primitive.
    /// Since enumerations can be stored in any arbatrary size integer, we can't gaurentee the value will be
    /// stored in the proper type, so we elect to always return the primitive as an Int64, and then we let
    /// Lua decide how best to cast that based on the arguments required.  If the value was stored as an Int8,
    /// we'd want to return this object so any (up to) Int64 cast we do could find the value. EG:
    /// 4A == 74 == 'J'
    /// 0X74 is stored as an Enumeration of Size 8.
    /// LUA Cast:  (unsigned char, Enumeration8(0X74))
    /// caller cast needed:  (unsigned int, Enumeration8(0X74))
    /// </summary>
    public class EnumerationConvertible : IConvertible
    {
        private readonly string _enumString;
        private readonly long _enumValue;

        /// <summary>
		/// Constructor to set the data field for this wrapper class
		/// </summary>
		///<param name="enumValue"></param>
		///<param name="enumString"></param>
		public EnumerationConvertible(long enumValue, string enumString)
		{
			_enumString = enumString;
			_enumValue = enumValue;
		}

        public TypeCode GetTypeCode()
        {
            // This always reports Int64, whatever size the enumeration was stored in.
            return _enumValue.GetTypeCode();
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            // Each conversion goes through the boxed Int64, so narrowing casts such as ToByte
            // throw OverflowException when the value is out of range, rather than truncating.
            return ((IConvertible) _enumValue).ToBoolean(provider);
        }

        public byte ToByte(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToByte(provider);
        }

        public char ToChar(IFormatProvider provider)
        {
            // A character is converted from its numeric code; for example, value 74 gives 'J'.
            return ((IConvertible)_enumValue).ToChar(provider);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            // Converting Int64 to DateTime always throws InvalidCastException.
            return ((IConvertible)_enumValue).ToDateTime(provider);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToDecimal(provider);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToDouble(provider);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToInt16(provider);
        }

        public int ToInt32(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToInt32(provider);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToInt64(provider);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToSByte(provider);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToSingle(provider);
        }

        public string ToString(IFormatProvider provider)
        {
            // String conversions return the element name, not the number, for either overload.
            return _enumString;
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToType(conversionType, provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToUInt16(provider);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToUInt32(provider);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return ((IConvertible)_enumValue).ToUInt64(provider);
        }

        public override string ToString()
        {
            return _enumString;
        }

        public override int GetHashCode()
        {
            // Equals is not overridden, so equality and hashing are by reference.
            return base.GetHashCode();
        }
    }
}
