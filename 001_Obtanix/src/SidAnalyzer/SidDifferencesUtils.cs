namespace Obtanix.SidAnalyzer
{
    using System;
    using System.Globalization;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Helpers shared by the parameter checks.
    /// </summary>
    public static class SidDifferencesUtils
    {
        /// <summary>
        /// Returns the limit to check values against: the given limit, or the data type's default
        /// when there is none (null for types without limits). A constant numeric limit is
        /// rounded to the given number of decimals, so a limit derived through an expression,
        /// such as 300.00000000000006, reads as 300.
        /// </summary>
        public static RangeLimitDescriptor ValidateRangeLimit(RangeLimitDescriptor rangeLimit, ParameterRangeLimitType rangeLimitType, IDataTypeDescriptor dataTypeDescriptor, int decimals)
        {
            if (rangeLimit == null)
            {
                rangeLimit = rangeLimitType == ParameterRangeLimitType.Minimum
                    ? dataTypeDescriptor.DefaultMinimumRangeLimit()
                    : dataTypeDescriptor.DefaultMaximumRangeLimit();
            }
            if (rangeLimit == null || !rangeLimit.IsConstant || !rangeLimit.ConstantValue.IsNumeric)
            {
                return rangeLimit;
            }
            double value = rangeLimit.ConstantValue.AsDouble();
            double rounded = Math.Round(value, decimals);
            return rounded == value
                ? rangeLimit
                : new RangeLimitDescriptor(rangeLimit.Inclusive, new TextValue(rounded.ToString("R", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// True when bit number bit of value is set; a negative bit number is never set.
        /// </summary>
        public static bool IsBitSet(int value, int bit)
        {
            return bit >= 0 && ((value >> bit) & 1) == 1;
        }
    }
}
