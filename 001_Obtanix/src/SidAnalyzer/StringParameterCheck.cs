/*
 * Converts a text parameter. The value comes from the source, the first map entry or the default,
 * is written to the target settings as it is with no range check, and the check is then passed to
 * EditSettings.Select. A parameter outside the settings group, or missing from a partial source
 * file, is removed from the target.
 */
namespace Obtanix.SidAnalyzer
{
    using System.Collections.Generic;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.SidParameterMapper;

    /// <summary>
    /// Represents a string parameter difference when comparing two sid files.
    /// </summary>
    public class StringParameterCheck : ParameterConversion
    {
        public StringParameterCheck(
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

            // _valueToBeSet starts empty, so an empty string is written when no map entry applies
            // and the parameter has no initial value.
            _valueToBeSet = "";
            string parameterName = ParameterDescriptor.Name.EscapedName.ToString();
            string initialValue = "";
            if (ParameterDescriptor.InitialValue != null)
            {
                initialValue = ParameterDescriptor.InitialValue.ToString();
            }

            switch (CheckParameterExistenceState())
            {
                case ParameterExistenceState.InSource:
                    if (parameterMapData == null)
                    {
                        // With no map entry the source value is kept; an inaccessible map entry
                        // falls back to the default below, as in the numeric check.
                        _valueToBeSet = SettingsAccess.SourceBasicSetting(parameterName).Value;
                    }
                    else
                    {
                        if (IsMappedValueAccessible(parameterMapData))
                        {
                            // Through the base ValueFromMap, a constant is copied as text and, for
                            // MapEnumeration, the last matching mapping wins.
                            ValueFromMap(ref _valueToBeSet, parameterMapData);
                        }
                        else
                        {
                            SetDefaultValue(ref _valueToBeSet, parameterMapData);
                        }
                    }

                    SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet);
                    SettingsFileData.EditSettings.Select(this);
                    break;

                case ParameterExistenceState.NotInSource:
                    // With no map entry, IsMappedValueAccessible is false, so the default branch
                    // runs.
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
                    // Removal uses the escaped parameter name, the same key the other branches
                    // write.
                    SettingsAccess.RemoveSettingFromTarget(parameterName);
                    break;
            }
        }
    }
}
