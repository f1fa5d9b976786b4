namespace Obtanix.Sid
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    /// <summary>
    /// The text value converter.
    /// </summary>
    public class TextValueConverter : TypeConverter
    {
        /// <summary>
        /// The can convert to.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="destinationType">
        /// The destination type.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // TextValue is offered as a destination type; ConvertTo hands a TextValue back as it is.
            return destinationType == typeof(TextValue) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts given value to the specified type
        /// </summary>
        /// <param name="context">ITypeDescriptorContext</param>
        /// <param name="culture">Culture Info</param>
        /// <param name="value">Value to be converted</param>
        /// <param name="destinationType">Type to convert it to</param>
        /// <returns>Converted value</returns>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value,
            Type destinationType)
        {
            // Only an exact TextValue is handled here. A subclass instance goes to the base
            // converter, which uses ToString.
            if (destinationType == typeof(string) && value != null && value.GetType() == typeof(TextValue))
            {
                var textValue = (TextValue)value;
                return textValue.AsString();
            }

            if (destinationType == typeof(TextValue) && value is TextValue)
            {
                return value;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// The can convert from.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <param name="sourceType">
        /// The source type.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts a value to TextValue
        /// </summary>
        /// <param name="context">ITypeDescriptorContext</param>
        /// <param name="culture">culture info</param>
        /// <param name="value">Object that is converted to TextValue</param>
        /// <returns>New text value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            var strValue = value as string;
            // An empty string gives null rather than an empty value. The string is never split, so
            // "1 2" becomes one element. The culture passed in may be null. Anything but a string
            // goes to the base converter.
            return strValue == null ? base.ConvertFrom(context, culture, value) :
                string.IsNullOrEmpty(strValue) ? null : new TextValue(strValue, culture);
        }

        /// <inheritdoc/>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        /// <inheritdoc/>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
