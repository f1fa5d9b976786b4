using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// This class reads and writes integer values that have an associated enumeration.
    /// </summary>
    [Serializable]
    public class EnumeratedIntegerDescriptor
        : IntegerDescriptor, ISerializable
    {
		#region Construction

        /// <summary>Don't forget to invoke Enumerate ()</summary>
        public EnumeratedIntegerDescriptor(EnumerationDescriptor enumeration)
            : base (8, false)
        {
             // Boolean form: an 8-bit unsigned integer whose type id is written as a boolean (see
             // WriteServlinkTypeIdToStream).
             _enumeration = enumeration;
            _isBoolean = true;
        }

        /// <summary>Don't forget to invoke Enumerate ()</summary>
        public EnumeratedIntegerDescriptor(int size, EnumerationDescriptor enumeration, bool isSigned)
            : base (size, isSigned)
        {
            _enumeration = enumeration;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected EnumeratedIntegerDescriptor(SerializationInfo info,
                                              StreamingContext context)
            : base (info, context)
        {
            // The enumeration is stored as its own serialized object, so it round-trips with the
            // integer's base fields, and so does the boolean form.
            _enumeration = (EnumerationDescriptor)info.GetValue("_enumeration", typeof(EnumerationDescriptor));
            info.TryGet("_isBoolean", ref _isBoolean);
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Ensure base object gets serialized
            base.GetObjectData(info, context);
            info.AddValue("_enumeration", _enumeration);
            info.AddValue("_isBoolean", _isBoolean);
        }

        #endregion

        #region Properties

        /// <summary>The enumeration for this thing.</summary>
        public EnumerationDescriptor Enumeration
        {
            get { return _enumeration; }
            set 
            {
                _enumeration = value;
            }
        }

        #endregion // properties

        #region Public Methods

        /// <summary>
        /// This is the lowest value which can be entered into a given data type
        /// </summary>
        /// <returns></returns>
        public override RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            // Analog enumerations use the integer's full numeric range. Otherwise the range is the
            // smallest to largest element value, for example {OFF=0, RUN=2} gives 0..2.
            if (_enumeration.IsAnalog)
            {
                return base.DefaultMinimumRangeLimit();
            }
            else
            {
                // With no elements, MinimumValue yields int.MaxValue as text, so the limit is
                // inverted.
                return new RangeLimitDescriptor(true, new TextValue(_enumeration.MinimumValue));
            }
        }

        /// <summary>
        /// This is the highest value which can be entered into a given data type
        /// </summary>
        /// <returns></returns>
        public override RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            if (_enumeration.IsAnalog)
            {
                return base.DefaultMaximumRangeLimit();
            }
            else
            {
                return new RangeLimitDescriptor(true, new TextValue(_enumeration.MaximumValue));
            }
        }

        /// <summary>
        /// returns true if inputValue contains a valid integer which could be stored in this data type.
        /// </summary>
        /// <param name="inputValue"></param>
        /// <returns></returns>
        public override bool CanParse(TextValue inputValue)
        {
            try
            {
                // GetValue accepts an element name or any integer that fits in Int32, so CanParse
                // is true for unlisted numbers as well.
                _enumeration.GetValue(inputValue);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// returns true if initialValue is a valid value which can be initialized by user. If minimum is null, then minimum limit is not checked.
        /// If maximum is null then the maximum value is not checked.
        /// </summary>
        /// <param name="initialValue"></param>
        /// <param name="minLimit"></param>
        /// <param name="maxLimit"></param>
        /// <returns></returns>
        public bool IsValidValue(TextValue initialValue, RangeLimitDescriptor minimum,
                                 RangeLimitDescriptor maximum)
        {
            // The value must parse and lie within each given constant limit; an exclusive limit
            // rejects the value equal to it. A limit bound to a parameter has no value to check.
            return CanParse(initialValue)
                && (minimum?.ConstantValue == null || Compare(initialValue, minimum.ConstantValue) >= (minimum.Inclusive ? 0 : 1))
                && (maximum?.ConstantValue == null || Compare(initialValue, maximum.ConstantValue) <= (maximum.Inclusive ? 0 : -1));
        }

        /// <summary>
        /// Compares the two number strings representing a valie of this descriptor's data type.
        /// </summary>
        /// <param name="value1">the constant to compare, in radix 10 format</param>
        /// <param name="value2">the constant to compare, in radix 10 format</param>
        /// <returns>returns less than zero if value1 is less than value2, 0 if equal, or more than zero if value1 is more than value2.</returns>
        public override int Compare(TextValue value1, TextValue value2)
        {
            // The comparison is by the integer each side maps to, not by name. For example,
            // "RUNNING"(2) compares greater than "1".
            return _enumeration.Compare(value1, value2);
        }

        /// <summary>
        /// returns a human readable radix-10 string representation of value, formatted with the given numberFormat and provider.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="numberFormat"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public override string Format(TextValue value, string numberFormat, IFormatProvider provider)
        {
            try
            {
                // Name or number input is normalised to a name. A number that matches no element
                // becomes the Else text, or the number's own text.
                return _enumeration.GetName(_enumeration.GetValue(value), provider);
            }
            catch (Exception e)
            {
                Trace.WriteLine("EnumeratedIntegerDescriptor.Format(): " + e.Message);
                // This path is reached only when the value is neither a known name nor an Int32
                // number.
                return _enumeration.ElseText == null ? value.ToString() : _enumeration.ElseText;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////


        #region Servlink Methods


        /// <summary>
        /// Returns the integer representation of this enumerated integer read
        /// from the DataStream.
        /// </summary>
        /// <param name="dataStream">Contains the Servlink data.</param>
        /// <returns>Returns a TextDataItem that wraps a string representation
        /// of the integer portion of a given Servlink watchwindow data-set.</returns>
        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            // The base read yields a number, and it is turned into the enumeration name, so
            // callers see names rather than integers.
            TextValue value = base.ReadValueFromStream(dataStream);
            // InvariantCulture ignores the caller's culture; the name text does not depend on it.
            return new TextValue(Format(value, null, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Places the value into the given DataStream.
        /// </summary>
        /// <param name="value">Desired value.</param>
        /// <param name="dataStream">DataStream to recieve data.</param>
        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Names are mapped back to integers before the base class writes them. An unknown name
            // throws ArgumentException from GetValue.
            base.WriteValueToStream(new TextValue(_enumeration.GetValue(value).ToString(value.CultureInfo), value.CultureInfo), dataStream);
        }

        /// <summary>
        /// Writes a Servlink TypeId reflecting the type required to
        /// transfer the given enumerated integer.
        /// </summary>
        /// <param name="dataStream">DataStream to recieve TypeId.</param>
        public override void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            if (_isBoolean)
            {
                // Only instances built with the boolean constructor get the boolean type id.
                new Descriptors.BooleanDescriptor(Size).WriteServlinkTypeIdToStream(dataStream);
            }
            else
            {
                base.WriteServlinkTypeIdToStream(dataStream);
            }
        }

        #endregion // servlink methods

        #region Non-Servlink


        /// <summary>
        /// Returns a string representation of the given integer.
        /// </summary>
        ///<param name="value">Integer to convert.</param>
        ///<param name="cultureInfo">Desired cultureInfo</param>
        ///<returns>A string representation of the given integer.</returns>
        public override string FormatValue(IFormattable value, CultureInfo cultureInfo)
        {
            // The value is round-tripped through text so that the same name-or-number lookup as
            // everywhere else is applied.
            int enumInt = _enumeration.GetValue(new TextValue(value.ToString(null, cultureInfo), cultureInfo));
            return _enumeration.GetName(enumInt, cultureInfo);
        }
        #endregion // non servlink

        #endregion // Public methods

        #region Properties

        /// <summary>
        /// Supports text search: the filter dialog boxes can search by name or number.
        /// </summary>
        public override bool SupportsTextSearch
        {
            get { return true; }
        }

        #endregion //Properties

        #region Overrides

        /// <summary>
        /// Converts the given value (an enumeration name or an integer) to a primitive.
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <returns>The primitive representation of the value.</returns>
        public override IConvertible ConvertToPrimitive(TextValue value)
        {
            // Falls back to the Else text or a raw number; see
            // EnumerationDescriptor.ConvertToPrimitive.
            return _enumeration.ConvertToPrimitive(value);
        }

        /// <summary>
        /// Checks the given object for equivilancy with this one.
        /// </summary>
        /// <param name="obj">object to check for equivilancy</param>
        /// <returns>True, if the given object is equivilant, false if it's not.</returns>
        public override bool Equals(object obj)
        {
            EnumeratedIntegerDescriptor integer = obj as EnumeratedIntegerDescriptor;
            // The enumeration is compared as well as the size and sign, but the hash uses only the
            // base part. This is consistent, because equal objects still hash alike.
            return integer != null
                && base.Equals(integer)
                && this.Enumeration.Equals(integer.Enumeration);
        }

        /// <summary>
        /// returns a unique hashcode for this object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion // overrides

        #region VBTrReplaceMe


        
		#region PRIVATE


        #region Private Fields And Properties ////////////////////////////////////////////////////////////////////////////////////


        /// <summary>
        /// Descriptor for data in this EnumeratedInteger.  This is assigned on the fly, after 
        /// all the descriptors are read in from the SID.
        /// </summary>
        private EnumerationDescriptor _enumeration = null;
      
        /// <summary>Is this data type boolean.</summary>
        private bool _isBoolean = false;

        #endregion

        #endregion // PRIVATE

        #endregion // VBTrReplaceMe
    }
}
