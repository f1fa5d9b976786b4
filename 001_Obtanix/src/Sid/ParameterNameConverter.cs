/*
 * Lets TypeConverter-based code turn a string into a ParameterName by passing it to the
 * ParameterName constructor, and turn a ParameterName back into its EscapedName. Every other
 * source type, target type or value is left to the base TypeConverter.
 */
namespace Obtanix.Sid
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Converts a ParameterName to and from its escaped text.
    /// </summary>
    public class ParameterNameConverter : TypeConverter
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
            // Non-string input goes to the base converter, which throws NotSupportedException for
            // a type it cannot convert.
            return strValue == null ? base.ConvertFrom(context, culture, value) : new ParameterName(strValue);
        }

        /// <inheritdoc/>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var name = value as ParameterName;
            if (destinationType == typeof(string) && name != null)
            {
                return name.EscapedName;
            }

            // Any other target type, or a value that is not a ParameterName, falls back to the
            // base conversion.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
