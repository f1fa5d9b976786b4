namespace Obtanix.Sid
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Converts a RangeLimitDescriptor to and from text: a constant limit is its value, a limit
    /// bound to a parameter is that parameter's escaped name. Text becomes an inclusive constant
    /// limit.
    /// </summary>
    public class RangeLimitDescriptorConverter : TypeConverter
    {
        /// <inheritdoc/>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <inheritdoc/>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var strValue = value as string;
            return strValue == null ? base.ConvertFrom(context, culture, value) :
                new RangeLimitDescriptor(true, new TextValue(strValue, culture ?? CultureInfo.InvariantCulture));
        }

        /// <inheritdoc/>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var limit = value as RangeLimitDescriptor;
            if (destinationType == typeof(string) && limit != null)
            {
                return limit.IsConstant ? limit.ConstantValue.AsString() : limit.ParameterName.EscapedName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
