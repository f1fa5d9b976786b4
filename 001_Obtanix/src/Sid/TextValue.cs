namespace Obtanix.Sid
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;
    using Obtanix.Utility;

    /// <summary>
    /// A list of string elements, one per space-separated token or supplied string, each paired
    /// with a culture used by every numeric and date conversion. The single-value accessors read
    /// only the first element.
    /// </summary>
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    [Serializable]
    [TypeConverter(typeof(TextValueConverter))]
    public class TextValue : ISerializable
    {
        /// <summary>
        /// The value.
        /// </summary>
        private readonly string[] _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. 
        /// TextValue constructed with a space limited string.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public TextValue(string value)
            : this(value, CultureInfo.InvariantCulture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. Creates TextValue after parsing spaces
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture info.
        /// </param>
        public TextValue(string value, CultureInfo cultureInfo)
            : this(value, cultureInfo, false)
        {
        }

        /// <summary>
        /// The _culture info.
        /// </summary>
        private readonly CultureInfo _cultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. Constructor for TextValue. Parses incoming value based on isSpaceDelimited
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture info.
        /// </param>
        /// <param name="spaceDelimited">
        /// The space delimited.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Value is null</exception>
        public TextValue(string value, CultureInfo cultureInfo, bool spaceDelimited)
        {
            if (value == null)
            {
                throw new ArgumentNullException(@"Value cannot be null");
            }

            // Split keeps empty entries, so "1  2" becomes three elements with an empty middle
            // one, and an empty string becomes one empty element. Without the flag the whole
            // string, spaces included, stays a single element.
            _value = spaceDelimited ? value.Split(new[] { ' ' }) : new[] { value };
            // A null culture is stored as given. The parse calls and Equals then use null, and
            // Equals throws on it.
            _cultureInfo = cultureInfo;
        }

        /// <summary>
        /// The from space delimited.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The <see cref="TextValue"/>.
        /// </returns>
        public static TextValue FromSpaceDelimited(string value)
        {
            // Always uses the invariant culture, so a decimal separator is "." whatever the user's
            // locale.
            return new TextValue(value, CultureInfo.InvariantCulture, true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. Create new TextValue by combining existing TextValue
        /// </summary>
        /// <param name="valueList">
        /// The value list.
        /// </param>
        public TextValue(string[] valueList)
            : this(valueList, CultureInfo.InvariantCulture)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. Create a new TextValue by combining existing TextValues
        /// </summary>
        /// <param name="valueList">
        /// The value list.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture info.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Value is null</exception>
        public TextValue(string[] valueList, CultureInfo cultureInfo)
        {
            if (valueList == null)
            {
                throw new ArgumentNullException(@"ValueList cannot be null");
            }

            // The caller's array is held without copying, so later changes to it show through this
            // value.
            _value = valueList;
            _cultureInfo = cultureInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. Create a TextValue from another TextValue.
        /// </summary>
        /// <param name="valuesList">
        /// The values list.
        /// </param>
        public TextValue(TextValue[] valuesList)
        {
            foreach (var value in valuesList)
            {
                if (value == null)
                {
                    continue;
                }

                // Null entries are skipped, so three inputs with one null give the elements of the
                // other two, in order.
                _value = (_value ?? new string[0]).Concat(value._value).ToArray();
            }

            // The culture comes only from the first entry. If that entry is null, the culture
            // keeps its field default, the invariant culture, even when later entries carry
            // another culture. An empty array throws here. If every entry is null, the element
            // array stays null.
            if (valuesList[0] != null)
            {
                _cultureInfo = valuesList[0].CultureInfo;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class. Converts Double array to string and then to TextValue.
        /// </summary>
        /// <param name="values">
        /// The values.
        /// </param>
        public TextValue(double[] values)
        {
            // The numbers are formatted with the invariant culture, which the culture field keeps
            // by default, so the parsers read them back whatever the thread culture is.
            _value = Array.ConvertAll(values, v => v.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>ConvertToString delegate</summary>
        /// <param name="value">value to convert</param>
        /// <returns>Converted value as string</returns>
        public delegate string ConvertToString<in T>(T value);

        /// <summary>instance method to convert values to a TextValue.</summary>
        /// <typeparam name="T">type to convert from</typeparam>
        /// <param name="values">values</param>
        /// <param name="convertToString">conversion method</param>
        /// <param name="cultureInfo">culture info</param>
        /// <returns>The new TextValue</returns>
        public static TextValue From<T>(IEnumerable<T> values, ConvertToString<T> convertToString, CultureInfo cultureInfo)
        {
            var strings = new List<string>();
            foreach (var value in values)
            {
                strings.Add(convertToString(value));
            }

            return new TextValue(strings.ToArray(), cultureInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextValue"/> class.
        /// </summary>
        /// <param name="info">
        /// The info.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        private TextValue(SerializationInfo info, StreamingContext context)
        {
            // Data stored as a single string is still read and becomes a one-element value. Newer
            // data holds the array.
            if (info.CanGetValue("_value", typeof(string[])))
            {
                _value = (string[])info.GetValue("_value", typeof(string[]));
            }
            else
            {
                _value = new[] { info.GetString("_value") };
            }

            _cultureInfo = (CultureInfo)info.GetValue("_cultureInfo", typeof(CultureInfo));
        }

        /// <param name="info">
        /// The info.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_value", _value);
            info.AddValue("_cultureInfo", _cultureInfo);
        }

        /// <summary>
        /// Gets the culture info.
        /// </summary>
        /// <value>
        /// The culture info.
        /// </value>
        [Browsable(false)]
        public CultureInfo CultureInfo
        {
            get
            {
                return _cultureInfo;
            }
        }

        /// <summary>
        /// Indexer for the elements of the value list of the text value
        /// </summary>
        /// <param name="index">index to read from</param>
        /// <returns>Hold the new TextValue after parsin</returns>
        public TextValue this[int index]
        {
            get
            {
                // A negative index turns into a large unsigned index, so -1 throws
                // IndexOutOfRangeException and never wraps to the last element.
                return this[(uint)index];
            }
        }

        /// <summary>
        /// Indexer to fetch the elements from the _value array
        /// </summary>
        /// <param name="index">index to read from</param>
        /// <returns>New textvalue read from the string array(_value)</returns>
        public TextValue this[uint index]
        {
            get
            {
                // Each element comes back as its own one-element value with the same culture. A
                // null slot gives null, not an empty value.
                return _value[index] != null ? new TextValue(_value[index], _cultureInfo) : null;
            }
        }

        /// <summary>
        /// Gets ElementCount
        /// </summary>
        /// <value>returns length of _value{string[]}</value>
        public int ElementCount
        {
            get
            {
                return _value.Length;
            }
        }

        /// <summary>
        /// Gets all the elements in the TextValue
        /// </summary>
        /// <value>
        /// The elements.
        /// </value>
        public TextValue[] Elements
        {
            get
            {
                // A new array of wrappers is built on every call, so repeated use inside loops
                // allocates each time.
                return Array.ConvertAll(_value, value => value != null ? new TextValue(value, _cultureInfo) : null);
            }
        }

        /// <summary>
        /// The as string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string AsString()
        {
            return ToString();
        }

        /// <summary>
        /// The as boolean.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool AsBoolean()
        {
            // Only the first element is read. bool.Parse takes "True" or "False" in any case, with
            // surrounding white space, and throws on "1" or "0".
            return bool.Parse(_value[0]);
        }

        /// <summary>
        /// The as time span.
        /// </summary>
        /// <returns>
        /// The <see cref="TimeSpan"/>.
        /// </returns>
        public TimeSpan AsTimeSpan()
        {
            var elements = Elements;
            // Exactly two elements are read as seconds and milliseconds: "3 250" gives 3.25 s. Any
            // other count parses the first element as a TimeSpan string, such as "00:00:03".
            return elements.Length == 2
                       ? TimeSpan.FromSeconds(elements[0].AsDouble() + elements[1].AsDouble() / 1000)
                       : TimeSpan.Parse(_value[0]);
        }

        /// <summary>
        /// The as s byte.
        /// </summary>
        /// <returns>
        /// The <see cref="sbyte"/>.
        /// </returns>
        public sbyte AsSByte()
        {
            // All the integer and floating parsers below read only the first element with the
            // stored culture. They throw FormatException on bad text and OverflowException when
            // the number is out of range.
            return sbyte.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as short.
        /// </summary>
        /// <returns>
        /// The <see cref="short"/>.
        /// </returns>
        public short AsShort()
        {
            return short.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as int.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int AsInt()
        {
            return int.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as long.
        /// </summary>
        /// <returns>
        /// The <see cref="long"/>.
        /// </returns>
        public long AsLong()
        {
            return long.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as byte.
        /// </summary>
        /// <returns>
        /// The <see cref="byte"/>.
        /// </returns>
        public byte AsByte()
        {
            return byte.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as u short.
        /// </summary>
        /// <returns>
        /// The <see cref="ushort"/>.
        /// </returns>
        public ushort AsUShort()
        {
            return ushort.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as u int.
        /// </summary>
        /// <returns>
        /// The <see cref="uint"/>.
        /// </returns>
        public uint AsUInt()
        {
            return uint.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as u long.
        /// </summary>
        /// <returns>
        /// The <see cref="ulong"/>.
        /// </returns>
        public ulong AsULong()
        {
            return ulong.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// The as float.
        /// </summary>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        public float AsFloat()
        {
            return float.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// Converts a value to double precision floating point
        /// </summary>
        /// <returns>
        /// Returns a double 
        /// </returns>
        public double AsDouble()
        {
            return double.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// Converts a value to decimal
        /// </summary>
        /// <returns>
        /// Returns a decimal
        /// </returns>
        public decimal AsDecimal()
        {
            return decimal.Parse(_value[0], provider: _cultureInfo);
        }

        /// <summary>
        /// Converts a value to datetime
        /// </summary>
        /// <returns>
        /// Returns a datetime
        /// </returns>
        public DateTime AsDateTime()
        {
            // Only the date format of the stored culture is passed, so "01/02/2020" means a
            // different day under different cultures.
            return DateTime.Parse(_value[0], provider: _cultureInfo.DateTimeFormat);
        }

        /// <summary>
        /// Gets a value indicating whether the value is a number
        /// </summary>
        /// <value>
        /// Returns true for a number | returns false for a non number
        /// </value>
        public bool IsNumeric
        {
            get
            {
                // A multi-element value is never numeric, even when every element parses.
                // Thousands separators are accepted, so "1,000" counts as numeric under the
                // invariant culture.
                return _value.Length == 1 && double.TryParse(
                    _value[0],
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign
                    | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                    _cultureInfo,
                    out _);
            }
        }

        /// <summary>
        /// The get matches.
        /// </summary>
        /// <param name="pattern">
        /// The pattern.
        /// </param>
        /// <param name="options">
        /// The options.
        /// </param>
        /// <returns>
        /// The <see cref="string[]"/>.
        /// </returns>
        public string[] GetMatches(string pattern, RegexOptions options)
        {
            var matches = new List<string>();
            foreach (var value in _value)
            {
                // Each element is matched on its own. Matching elements are returned in their
                // original order. A null element makes Regex.IsMatch throw.
                if (Regex.IsMatch(value, pattern, options))
                {
                    matches.Add(value);
                }
            }

            return matches.ToArray();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // A null element joins as an empty string, so a value with null elements does not
            // round-trip through its text form.
            return string.Join(" ", this._value);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Built from the culture and the elements, as Equals compares them.
            return _cultureInfo.GetHashCode() ^ ToString().GetHashCode();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as TextValue;
            // Culture is part of equality: "1" under the invariant culture does not equal "1"
            // under another culture.
            if (other == null
                || !_cultureInfo.Equals(other._cultureInfo)
                || _value.Length != other._value.Length)
            {
                return false;
            }

            for (var lp = 0; lp < _value.Length; lp++)
            {
                if (_value[lp] == null && other._value[lp] != null)
                {
                    return false;
                }

                if (_value[lp] != null && other._value[lp] == null)
                {
                    return false;
                }

                // The comparison is ordinal and case-sensitive. Two nulls in the same slot count
                // as equal.
                if (_value[lp] != null && _value[lp].Equals(other._value[lp]) == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
