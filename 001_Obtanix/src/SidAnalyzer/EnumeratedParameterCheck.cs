/*
 * Converts a parameter whose values come from an enumeration. The value is taken from the source,
 * the first map entry or the default, written to the target settings and passed to
 * EditSettings.Select. Map constants and mapped enumeration targets are turned into primitives
 * through the enumeration's ConvertToPrimitive. Only a value found in the source is checked
 * against the enumeration and the descriptor's Minimum and Maximum, and a value failing that check
 * is replaced by the default and reported through userMessages.
 */
namespace Obtanix.SidAnalyzer
{
    using System.Collections.Generic;
    using System.Globalization;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.SidParameterMapper;

    public class EnumeratedParameterCheck : ParameterConversion
    {
        public EnumeratedParameterCheck(
            string targetSidSpec,
            IParameterDescriptor parameterDescriptor,
            List<string> targetParamSettingsGroups) : base(
                "",
                targetSidSpec,
                parameterDescriptor,
                targetParamSettingsGroups)
        {
        }

        public override void Convert(ISettingsAccess2 settingsAccess, ConversionMessages userMessages, ConverterData converterData, List<ConversionElement> mapData)
        {
            base.Convert(settingsAccess, userMessages, converterData, mapData);

            _valueToBeSet = 0;
            string parameterName = ParameterDescriptor.Name.EscapedName.ToString();
            switch (CheckParameterExistenceState())
            {
                case ParameterExistenceState.InSource:
                    // The source value is read first, so it stays when there is no map entry. A
                    // map entry replaces it with the mapped value or, if the entry's source is
                    // missing and it is not a constant, with the default.
                    _valueToBeSet = SettingsAccess.SourceBasicSetting(parameterName).Value;
                    if (parameterMapData != null)
                    {
                        if (IsMappedValueAccessible(parameterMapData))
                        {
                            ValueFromMap(ref _valueToBeSet, parameterMapData);
                        }
                        else
                        {
                            SetDefaultValue(ref _valueToBeSet, parameterMapData);
                        }
                    }
                    // _previousValue keeps the value from before the range check, so PreviousValue
                    // and ConvertedValue differ after a replacement.
                    _previousValue = _valueToBeSet;
                    if (IsValueRangeFixed(ref _valueToBeSet, parameterMapData))
                    {
                        userMessages.UpdateMessages(this);
                    }

                    SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet);
                    SettingsFileData.EditSettings.Select(this);
                    break;

                case ParameterExistenceState.NotInSource:
                    // No range check runs in this branch; the mapped or default value is written
                    // as it is.
                    if (IsMappedValueAccessible(parameterMapData))
                    {
                        ValueFromMap(ref _valueToBeSet, parameterMapData);
                    }
                    else
                    {
                        SetDefaultValue(ref _valueToBeSet, parameterMapData);
                    }

                    SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet);
                    SettingsFileData.EditSettings.Select(this);
                    break;

                case ParameterExistenceState.OutsideCurrentSettingsGroup:
                    SettingsAccess.RemoveSettingFromTarget(parameterName);
                    break;
            }
        }

        /// <summary>
        /// Unlike the base version, a constant is converted from enumeration text to its primitive.
        /// For MapEnumeration, the first mapping whose SourceValue equals the source value's text
        /// wins, and the inner break only leaves the loop. With no matching mapping, valueToBeSet
        /// is left unchanged.
        /// </summary>
        protected override void ValueFromMap(ref System.IConvertible valueToBeSet, ConversionElement parameterMapData)
        {
            switch (parameterMapData.Action.Type)
            {
                case ActionElementTypes.Constant:
                    string consValue = parameterMapData.Action.ConstantValue;
                    valueToBeSet = (ParameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.ConvertToPrimitive(new TextValue(consValue));
                    break;

                case ActionElementTypes.MapValue:
                    valueToBeSet = SettingsAccess.SourceBasicSetting(parameterMapData.SourceParameter.Name).Value;
                    break;

                case ActionElementTypes.MapEnumeration:
                    System.IConvertible sourceValue = SettingsAccess.SourceBasicSetting(parameterMapData.SourceParameter.Name).Value;
                    foreach (MappingElement mappingValue in parameterMapData.Mappings.List)
                    {
                        if (mappingValue.SourceValue == sourceValue.ToString())
                        {
                            valueToBeSet = (ParameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.ConvertToPrimitive(new TextValue(mappingValue.TargetValue));
                            break;
                        }
                    }
                    break;
            }
        }

        protected override bool IsValueRangeFixed(ref System.IConvertible valueToBeSet, ConversionElement parameterMapData)
        {
            // Determine the highest acceptable value based on the enumeration elements.
            int maxEnumerationValue = 0;

            // A Maximum that does not parse leaves maximumValue at 0. The lowest enumeration value
            // starts from maximumValue and only drops when an element is lower.
            int.TryParse(ParameterDescriptor.Maximum.ConstantValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out int maximumValue);

            int minEnumerationValue = maximumValue;

            foreach (EnumerationDescriptor.EnumerationElement enumElement in (ParameterDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.Elements)
            {
                // A non-integer value is accepted when it equals an element's text, and an integer
                // value when it equals an element's Value; either match ends the check at once.
                if ((enumElement.ToString() == valueToBeSet.ToString()) && (!IsInteger(valueToBeSet)))
                {
                    return false;
                }
                if (IsInteger(valueToBeSet) && (enumElement.Value == valueToBeSet.ToInt32(CultureInfo.InvariantCulture)))
                {
                    return false;
                }

                int enumerationValue = enumElement.Value;
                if (enumerationValue > maxEnumerationValue)
                {
                    maxEnumerationValue = enumerationValue;
                }

                if (enumerationValue < minEnumerationValue)
                {
                    minEnumerationValue = enumerationValue;
                }
            }

            int.TryParse(ParameterDescriptor.Minimum.ConstantValue.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out int minimumValue);

            // An integer outside the enumeration's span is still accepted while it stays within
            // the descriptor's limits. Example: elements 0, 1 and 2 with Minimum 0 and Maximum 5.
            // The value 4 passes the first test (4 > 2 but not > 5) and is kept, while 7 fails all
            // three tests and is replaced by the default.
            if (int.TryParse(valueToBeSet.ToString(), out int valueToBeSetInt))
            {
                if ((valueToBeSetInt > maxEnumerationValue) && !(valueToBeSetInt > maximumValue))
                {
                    return false;
                }

                if ((valueToBeSetInt < minEnumerationValue) && !(valueToBeSetInt < minimumValue))
                {
                    return false;
                }

                if ((valueToBeSetInt <= maxEnumerationValue) && (valueToBeSetInt <= maximumValue) && (valueToBeSetInt >= minEnumerationValue) && (valueToBeSetInt >= minimumValue))
                {
                    return false;
                }
            }

            // This point is reached by an integer beyond the limits or by text matching no
            // element; the default replaces it and true reports the change.
            SetDefaultValue(ref valueToBeSet, parameterMapData);
            return true;
        }

        /// <summary>
        /// True when the value's invariant text parses as an int, so enumeration names and
        /// fractional values count as non-integers.
        /// </summary>
        private bool IsInteger(System.IConvertible valueToBeSet)
        {
            return int.TryParse(valueToBeSet.ToString(CultureInfo.InvariantCulture), out _);
        }
    }
}
