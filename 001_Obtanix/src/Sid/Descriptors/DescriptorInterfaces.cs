/*
 * Declares the contracts that describe a parameter's data type. They cover how a parameter's text
 * values are parsed, range-checked, compared and moved to and from a DataStream. Sub-interfaces
 * add conversion to primitives for single and compound values, bit fields held inside a base
 * parameter's value, formatting and percentage or operand arithmetic, and arrays. Array
 * descriptors join the numeric and compound contracts and expose both an element descriptor and a
 * device data type.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Takes a single byte type id and returns a descriptor; it is the read-side shape that pairs
    /// with WriteServlinkTypeIdToStream.
    /// </summary>
    public delegate IDataTypeDescriptor DescriptorBuilderDelegate(byte servlinkTypeId);

    public interface IDataTypeDescriptor
    {
        RangeLimitDescriptor DefaultMinimumRangeLimit();
        RangeLimitDescriptor DefaultMaximumRangeLimit();
        bool CanParse(TextValue inputValue);
        bool IsPartialInputValid(TextValue inputValue);
        bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum);
        void WriteValueToStream(TextValue value, DataStream dataStream);
        TextValue ReadValueFromStream(DataStream dataStream);
        void WriteServlinkTypeIdToStream(DataStream dataStream);
        int Compare(TextValue value1, TextValue value2);
        int ByteCount { get; }
        TextValue CreateValue(string value);
        bool SupportsTextSearch { get; }
    }

    public interface IBasicDataTypeDescriptor : IDataTypeDescriptor
    {
        IConvertible ConvertToPrimitive(TextValue value);
    }

    public interface ICompoundDataTypeDescriptor : IDataTypeDescriptor
    {
        /// <summary>
        /// Compound descriptors yield one IConvertible per component, where
        /// IBasicDataTypeDescriptor yields a single value.
        /// </summary>
        IConvertible[] ConvertToPrimitive(TextValue value);
    }

    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        /// <summary>
        /// The copy is bound to the given base parameter name, so one bit-field layout can serve
        /// several base parameters.
        /// </summary>
        IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName);
        string ExtractFieldValue(TextValue baseValue);
        /// <summary>
        /// Both the field value and the current base value are needed, and the combined base value
        /// is returned.
        /// </summary>
        TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue);
        ParameterName BaseParameterName { get; }
        bool IsValidValue(TextValue inputValue);
        bool IsValidPartialValue(TextValue inputValue);
        bool IsValidValue(TextValue inputValue, RangeLimitDescriptor minimum, RangeLimitDescriptor maximum);
    }

    public interface IFormatDescriptor : IDataTypeDescriptor
    {
        string Format(TextValue value, string numberFormat, IFormatProvider provider);
        string FormatValue(IFormattable value, CultureInfo cultureInfo);
    }

    public interface INumericDescriptor : IFormatDescriptor
    {
        /// <summary>
        /// The step is passed as an unsigned percentage; MaximumPercentageChange lives on the same
        /// descriptor and is settable.
        /// </summary>
        string Increment(TextValue value, string numberFormat, CultureInfo cultureInfo, uint incrementPercentage);
        string Decrement(TextValue value, string numberFormat, CultureInfo cultureInfo, uint decrementPercentage);
        string Add(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue addValue);
        string Subtract(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue subtractValue);
        string Multiply(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue multiplyValue);
        string Divide(TextValue value, string numberFormat, CultureInfo cultureInfo, TextValue divideValue);
        uint MaximumPercentageChange { get; set; }
    }

    /// <summary>
    /// Only the compound ConvertToPrimitive applies, since INumericDescriptor does not inherit
    /// IBasicDataTypeDescriptor.
    /// </summary>
    public interface IArrayDescriptor : INumericDescriptor, ICompoundDataTypeDescriptor
    {
        IDataTypeDescriptor DataTypeDescriptor { get; }
        int Size { get; }
        string[] FormatValues(IFormattable[] values, CultureInfo cultureInfo);
        bool IsMonotonicRestricted { get; set; }
        TextValue UserToDevice(TextValue userValue);
        /// <summary>
        /// The two conversions are asymmetric: only the device-to-user direction takes a number
        /// format and culture.
        /// </summary>
        TextValue DeviceToUser(TextValue deviceValue, string format, CultureInfo cultureInfo);
        IDataTypeDescriptor DeviceDataType { get; }
    }

    /// <summary>
    /// Implementers must also supply ISerializable's GetObjectData.
    /// </summary>
    public interface IEventAttributeDescriptor : ISerializable
    {
        string Name { get; }
        string Description { get; }
        IDataTypeDescriptor DataTypeDescriptor { get; }
    }

    public interface IFunctionDescriptor : IParameterDescriptor
    {
        ParameterDescriptor InvokeParameterDescriptor { get; }
    }
}
