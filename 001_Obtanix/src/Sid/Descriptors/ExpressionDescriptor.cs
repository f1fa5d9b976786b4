/*
 * Models a linear scaling expression written as a parameter name followed by a multiplier and an
 * offset, such as "Speed 2 10". Evaluate turns a base value into a scaled value as base *
 * multiplier + offset. InverseEvaluate undoes that step, rounds the result when the base type is
 * an integer, and checks it against the base type's default range. Equality and hashing cover the
 * name, multiplier and offset together.
 */
using System;
using System.Globalization;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class ExpressionDescriptor
    {
        /// <summary>
        /// Stays null when the expression has no name part, for example when parsed from "2 10" or
        /// built with a null or empty name.
        /// </summary>
        private readonly ParameterName _paramName;
        private readonly double _multiplier;
        private readonly double _offset;

        public ExpressionDescriptor(XmlNode expressionNode)
        {
            // Parse expression string
            string exprString = expressionNode.InnerText;
            // Only the last two space-separated terms are read as numbers; everything before them
            // becomes the name, so the name may itself contain spaces.
            string[] terms = exprString.Split(' ');
            if (exprString == null || terms.Length < 2)
            {
                throw new ArgumentException("Expression contains too few terms.");
            }

            string offsetStr = terms[terms.Length - 1];
            string multiplierStr = terms[terms.Length - 2];

            _offset = XmlConvert.ToDouble(offsetStr);
            _multiplier = XmlConvert.ToDouble(multiplierStr);
            // Zero is rejected here because InverseEvaluate divides by the multiplier.
            if (_multiplier == 0)
            {
                throw new ArgumentException("Multiplier in expression cannot be zero.");
            }

            // Searches backwards for the multiplier text, starting just before the offset's last
            // occurrence. For "Speed 2 10" the offset "10" is found at index 8, the search starts
            // at 7, and the multiplier "2" is found at 6, so the name is "Speed".
            int multiplierIndex = exprString.LastIndexOf(multiplierStr, exprString.LastIndexOf(offsetStr) - 1);
            string paramNameStr = exprString.Substring(0, multiplierIndex).Trim();
            if (paramNameStr.Length > 0)
            {
                _paramName = new ParameterName(paramNameStr);
            }
        }

        public ExpressionDescriptor(string paramName) : this(paramName, 1.0, 0.0)
        {
            
        }

        public ExpressionDescriptor(string paramName, double multiplier, double offset)
        {
            if (!string.IsNullOrEmpty(paramName))
            {
                _paramName = new ParameterName(paramName);
            }            
            _multiplier = multiplier;
            _offset = offset;
        }

        public ParameterName ParameterName => _paramName;

        public override bool Equals(object obj)
        {
            if (!(obj is ExpressionDescriptor expression))
            {
                return false;
            }

            // The static object.Equals treats two null names as equal and a null name and a
            // non-null name as different.
            return Equals(_paramName, expression._paramName) &&
                   _multiplier == expression._multiplier &&
                   _offset == expression._offset;
        }

        public override int GetHashCode()
        {
            // A missing name contributes 0 to the XOR.
            return (_paramName == null ? 0 : _paramName.GetHashCode()) ^ _multiplier.GetHashCode() ^ _offset.GetHashCode();
        }

        public double Evaluate(TextValue baseValue)
        {
            double inputValueAsDouble = baseValue.AsDouble();
            // With "Speed 2 10", a base value of 5 gives 5 * 2 + 10 = 20.
            return inputValueAsDouble * _multiplier + _offset;
        }

        public TextValue Evaluate(TextValue baseValue, string numberFormat, CultureInfo cultureInfo)
        {
            // A null or empty format falls back to "r", round-trip, so the text parses back to the
            // same double.
            string format = string.IsNullOrEmpty(numberFormat) ? "r" : numberFormat;
            return new TextValue(Evaluate(baseValue).ToString(format, cultureInfo), cultureInfo);
        }

        public TextValue InverseEvaluate(TextValue computedValue, CultureInfo cultureInfo, IDataTypeDescriptor baseDataTypeDescriptor)
        {
            double computedValueAsDouble = computedValue.AsDouble();
            // With offset 10 and multiplier 2, a computed value of 25 gives (25 - 10) / 2 = 7.5.
            double result = (computedValueAsDouble - _offset) / _multiplier;

            // Use min and max range limits from default data type descriptor
            double upperLimit = baseDataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble();
            double lowerLimit = baseDataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble();

            // Round the result to a whole number in the event that the base data type is an integer
            if (baseDataTypeDescriptor is IntegerDescriptor)
            {
                // Math.Round defaults to banker's rounding: 7.5 becomes 8 and 6.5 becomes 6.
                result = Math.Round(result);
            }

            // Assume that invalid value is due to set violation.
            if ((result < lowerLimit) || (result > upperLimit))
            {
                // The check runs after rounding, and values equal to either limit are accepted.
                throw new ArgumentOutOfRangeException();
            }

            return new TextValue(result.ToString("r", cultureInfo), cultureInfo);
        }
    }
}
