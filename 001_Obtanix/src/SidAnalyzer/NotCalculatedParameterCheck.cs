/*
 * Converts a plain numeric parameter. The value comes from the source, the first map entry or the
 * default, is clamped to the parameter's validated Minimum and Maximum, and is written to the
 * target settings as a double. The factory also uses this class for the base parameter behind a
 * calculated parameter, and the bit-field check uses it for the whole parameter value.
 */
namespace Obtanix.SidAnalyzer
{
    using System.Collections.Generic;
    using System.Globalization;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    public class NotCalculatedParameterCheck : ParameterConversion
    {
        /// <summary>
        /// HasCalc is true exactly when this property is not null.
        /// </summary>
        public ParameterConversion CalculatedParameterCheck { get; set; }

        public bool HasCalc
        {
            get { return CalculatedParameterCheck == null ? false : true; }
        }

        public NotCalculatedParameterCheck(
            string targetSidSpec,
            IParameterDescriptor parameterDescriptor,
            List<string> targetParamSettingsGroups) : base(
                "",
                targetSidSpec,
                parameterDescriptor,
                targetParamSettingsGroups)
        {
        }

        public override void Convert(ISettingsAccess2 settingsAccess, ConversionMessages userMessages, ConverterData converterData, List<Obtanix.SidParameterMapper.ConversionElement> mapData)
        {
            base.Convert(settingsAccess, userMessages, converterData, mapData);

            // _valueToBeSet starts at 0, which stays the value before clamping when no source, map
            // or initial value supplies one.
            _valueToBeSet = 0;
            string parameterName = ParameterDescriptor.Name.EscapedName.ToString();
            ParameterExistenceState parameterExistenceState = CheckParameterExistenceState();

            if (parameterExistenceState == ParameterExistenceState.InSource)
            {
                // When there is a map entry, the source value is not read here. If that entry is
                // not accessible, the default is used below.
                if (parameterMapData == null)
                {
                    _valueToBeSet = SettingsAccess.SourceBasicSetting(parameterName).Value;
                }
            }

            switch (parameterExistenceState)
            {
                case ParameterExistenceState.InSource:
                    // IsMappedValueAccessible is false for a null entry, so with no map entry
                    // neither branch runs and the source value read above is kept.
                    if (IsMappedValueAccessible(parameterMapData))
                    {
                        ValueFromMap(ref _valueToBeSet, parameterMapData);
                    }
                    else if (parameterMapData != null)
                    {
                        SetDefaultValue(ref _valueToBeSet, parameterMapData);
                    }
                    // _previousValue is captured before clamping, so PreviousValue and
                    // ConvertedValue show the value before and after the fix.
                    _previousValue = _valueToBeSet;
                    // The value is clamped to the limits and, as in the NotInSource branch, the
                    // change is reported.
                    if (IsValueRangeFixed(ref _valueToBeSet, ParameterDescriptor))
                    {
                        userMessages.UpdateMessages(this);
                    }
                    SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet.ToDouble(CultureInfo.InvariantCulture));
                    SettingsFileData.EditSettings.Select(this);
                    break;

                case ParameterExistenceState.NotInSource:
                    if (IsMappedValueAccessible(parameterMapData))
                    {
                        ValueFromMap(ref _valueToBeSet, parameterMapData);
                    }
                    else
                    {
                        SetDefaultValue(ref _valueToBeSet, parameterMapData);
                    }

                    _previousValue = _valueToBeSet;
                    if (IsValueRangeFixed(ref _valueToBeSet, ParameterDescriptor))
                    {
                        userMessages.UpdateMessages(this);
                    }

                    SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet.ToDouble(CultureInfo.InvariantCulture));
                    SettingsFileData.EditSettings.Select(this);
                    break;

                case ParameterExistenceState.OutsideCurrentSettingsGroup:
                    // A parameter outside the current settings group, or missing from a partial
                    // source file, is removed from the target.
                    SettingsAccess.RemoveSettingFromTarget(parameterName);
                    break;
            }
        }
    }
}
