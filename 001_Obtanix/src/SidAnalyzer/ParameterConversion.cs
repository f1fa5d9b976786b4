/*
 * Shared base for checks that write one parameter into the target settings during conversion.
 * Convert stores the settings access, converter data and map list, and picks the first map entry.
 * The subclass then uses CheckParameterExistenceState to decide whether to take the source value,
 * build a value from the map or default, or remove the setting. ValueFromMap, SetDefaultValue and
 * the two IsValueRangeFixed overloads supply the value, and ConvertedValue and PreviousValue
 * expose it after the run.
 */
namespace Obtanix.SidAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.SidParameterMapper;

    public abstract class ParameterConversion : ParameterDifference
    {
        protected IConvertible _valueToBeSet;
        protected IConvertible _previousValue;
        /// <summary>
        /// Range limits are validated once in the constructor and used by both range checks.
        /// </summary>
        private RangeLimitDescriptor _parameterMaxValue;
        private RangeLimitDescriptor _parameterMinValue;
        /// <summary>
        /// First map entry chosen by Convert, or null when there is none; it is reset on each call.
        /// </summary>
        public ConversionElement parameterMapData;

        public IConvertible ConvertedValue
        {
            get { return _valueToBeSet; }
        }

        public IConvertible PreviousValue
        {
            get { return _previousValue; }
        }

        /// <summary>
        /// Shares its name with the base class's IParameterDescriptor property; the constructor
        /// sets both to the same object, typed here as ParameterDescriptor.
        /// </summary>
        public ParameterDescriptor ParameterDescriptor { get; set; }

        public override List<string> Notes
        {
            get { return null; }
        }

        public ISettingsAccess2 SettingsAccess { get; set; }

        protected ConverterData SettingsFileData { get; set; }

        protected List<ConversionElement> MapData { get; set; }

        public ParameterConversion(string originalSidSpec, string otherSidSpec, IParameterDescriptor parameterDescriptor, List<string> settingsGroupsDescriptors) : base(originalSidSpec, otherSidSpec, parameterDescriptor, settingsGroupsDescriptors)
        {
            // The cast throws InvalidCastException for a descriptor that is not a
            // ParameterDescriptor.
            ParameterDescriptor = (ParameterDescriptor)parameterDescriptor;
            _parameterMinValue = SidDifferencesUtils.ValidateRangeLimit(ParameterDescriptor.Minimum, ParameterRangeLimitType.Minimum, ParameterDescriptor.DataTypeDescriptor, 6);
            _parameterMaxValue = SidDifferencesUtils.ValidateRangeLimit(ParameterDescriptor.Maximum, ParameterRangeLimitType.Maximum, ParameterDescriptor.DataTypeDescriptor, 6);
        }

        protected bool IsInCurrentSettingsGroup()
        {
            // True when the settings group being converted is one of this parameter's groups.
            // SettingsFileData is set by Convert, so Convert must run first.
            return SettingsGroupsDescriptors.Contains(SettingsFileData.SettingsGroup);
        }

        protected virtual bool ExistInSource(string parameterName)
        {
            return SettingsAccess.SourceSettingNames.Contains(parameterName);
        }

        /// <summary>
        /// True only for a map list that is not null and not empty.
        /// </summary>
        protected bool IsInMapFile()
        {
            if (MapData != null)
            {
                if (MapData.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual ParameterExistenceState CheckParameterExistenceState()
        {
            // The & operator evaluates both sides. Example: a partial source file that holds the
            // parameter gives InSource even outside the group. A partial file without it gives
            // OutsideCurrentSettingsGroup, and a full file, in the group, without it gives
            // NotInSource.
            if (!IsInCurrentSettingsGroup() & !SettingsFileData.IsSourceSetingsFilePartial)
            {
                return ParameterExistenceState.OutsideCurrentSettingsGroup;
            }
            else if (ExistInSource(ParameterDescriptor.Name.EscapedName.ToString()))
            {
                return ParameterExistenceState.InSource;
            }
            else
            {
                if (SettingsFileData.IsSourceSetingsFilePartial)
                {
                    return ParameterExistenceState.OutsideCurrentSettingsGroup;
                }
                else
                {
                    return ParameterExistenceState.NotInSource;
                }
            }
        }

        public virtual void Convert(ISettingsAccess2 settingsAccess, ConversionMessages userMessages, ConverterData converterData, List<ConversionElement> mapData)
        {
            SettingsAccess = settingsAccess;
            SettingsFileData = converterData;
            MapData = mapData;
            parameterMapData = null;
            if (MapData != null && MapData.Count > 0)
            {
                // Only the first map entry is used by the default steps; an empty list counts as
                // no map entry.
                parameterMapData = MapData[0];
            }
        }

        protected bool IsMappedValueAccessible(ConversionElement parameterMapData)
        {
            if (parameterMapData != null)
            {
                string sourceParamName = "";
                // A missing source name is looked up as an empty string.
                if (parameterMapData.SourceParameter.Name != null)
                {
                    sourceParamName = parameterMapData.SourceParameter.Name;
                }
                if (SettingsAccess.SourceSettingNames.Contains(sourceParamName))
                {
                    return true;
                }
                // A constant needs no source setting, so it counts as accessible even when its
                // source parameter is absent.
                if (parameterMapData.Action.Type == ActionElementTypes.Constant)
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual void ValueFromMap(ref IConvertible valueToBeSet, ConversionElement parameterMapData)
        {
            switch (parameterMapData.Action.Type)
            {
                case ActionElementTypes.Constant:
                    valueToBeSet = parameterMapData.Action.ConstantValue;
                    break;

                case ActionElementTypes.MapValue:
                    valueToBeSet = SettingsAccess.SourceBasicSetting(parameterMapData.SourceParameter.Name).Value;
                    break;

                case ActionElementTypes.MapEnumeration:
                    IConvertible sourceValue = SettingsAccess.SourceBasicSetting(parameterMapData.SourceParameter.Name).Value;
                    // Every mapping is checked without a break, so the last one matching the
                    // source value's text wins; with no match, the value is left unchanged. Target
                    // values are kept as text.
                    foreach (MappingElement mappingValue in parameterMapData.Mappings.List)
                    {
                        if (mappingValue.SourceValue == sourceValue.ToString())
                        {
                            valueToBeSet = mappingValue.TargetValue;
                        }
                    }
                    break;
            }
        }

        protected void SetDefaultValue(ref IConvertible valueToBeSet, ConversionElement parameterMapData)
        {
            // An override applies only when FromSid is exactly "No". Otherwise the initial value
            // is used as text, and with no initial value the caller's preset value stays.
            if (parameterMapData != null && parameterMapData.Default.FromSid == "No")
            {
                valueToBeSet = parameterMapData.Default.OverrideValue;
            }
            else
            {
                if (ParameterDescriptor.InitialValue != null)
                {
                    valueToBeSet = ParameterDescriptor.InitialValue.ToString();
                }
            }
        }

        protected bool IsValueRangeFixed(ref IConvertible valueToBeSet, ParameterDescriptor parameterDescriptor)
        {
            // Only the data type comes from the argument; the limits are this instance's validated
            // ones.
            IBasicDataTypeDescriptor dataTypeDescriptor = (IBasicDataTypeDescriptor)parameterDescriptor.DataTypeDescriptor;
            // Both the value and the limits go through text so the data type's Compare can order
            // them. Example: with limits 0 and 100, the value 150 compares above the maximum, so
            // it becomes the primitive for 100 and true is returned.
            TextValue valueToBeSetText = new TextValue(valueToBeSet.ToDouble(CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            TextValue minValue = new TextValue(dataTypeDescriptor.ConvertToPrimitive(_parameterMinValue.ConstantValue).ToString(CultureInfo.InvariantCulture));
            TextValue maxValue = new TextValue(dataTypeDescriptor.ConvertToPrimitive(_parameterMaxValue.ConstantValue).ToString(CultureInfo.InvariantCulture));
            if ((dataTypeDescriptor.Compare(valueToBeSetText, minValue) < 0) || (dataTypeDescriptor.Compare(valueToBeSetText, maxValue) > 0))
            {
                if (dataTypeDescriptor.Compare(valueToBeSetText, minValue) < 0)
                {
                    valueToBeSet = dataTypeDescriptor.ConvertToPrimitive(minValue);
                }
                else if (dataTypeDescriptor.Compare(valueToBeSetText, maxValue) > 0)
                {
                    valueToBeSet = dataTypeDescriptor.ConvertToPrimitive(maxValue);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// An out-of-range value is replaced by the default instead of being clamped, and true
        /// reports the change.
        /// </summary>
        protected virtual bool IsValueRangeFixed(ref IConvertible valueToBeSet, ConversionElement parameterMapData)
        {
            double parameterMinValue = _parameterMinValue.ConstantValue.AsDouble();
            double parameterMaxValue = _parameterMaxValue.ConstantValue.AsDouble();

            if ((valueToBeSet.ToDouble(CultureInfo.InvariantCulture) < parameterMinValue)
                || (valueToBeSet.ToDouble(CultureInfo.InvariantCulture) > parameterMaxValue))
            {
                SetDefaultValue(ref valueToBeSet, parameterMapData);
                return true;
            }
            return false;
        }
    }
}
