/*
 * Writes one parameter whose type is a set of named bit fields into the target settings. The whole
 * parameter first goes through a NotCalculatedParameterCheck, and then each bit becomes its own
 * boolean setting named after the parameter, a hyphen and the bit's name. A map entry belongs to a
 * bit when its TargetParameter.SubName equals the bit's name, and the entry with an empty sub name
 * belongs to the whole parameter. Convert must run before the private helpers, since they read the
 * settings access, converter data and map data that the base Convert stores.
 */
namespace Obtanix.SidAnalyzer
{
    using System.Collections.Generic;
    using System.Globalization;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.SidParameterMapper;

    /// <summary>
    /// Represents a bit field parameter difference when comparing two sid files.
    /// </summary>
    public class BitFieldParameterCheck : ParameterConversion
    {
        /// <summary>
        /// Holds the map entry found for the bit handled most recently in Convert, or null when
        /// that bit has none; each loop pass overwrites it.
        /// </summary>
        public ConversionElement bitFieldMapData;

        public BitFieldParameterCheck(
            string targetSidSpec,
            IParameterDescriptor parameterDescriptor,
            List<string> targetParamSettingsGroups) : base(
                "",
                targetSidSpec,
                parameterDescriptor,
                targetParamSettingsGroups)
        {
        }

        /// <summary>
        /// Unlike the base check, this one ignores whether the source file is partial. Outside the
        /// settings group the bit is removed; otherwise it is InSource only when the name made of
        /// the parameter, a hyphen and the bit is among the source setting names.
        /// </summary>
        private ParameterExistenceState CheckParameterExistenceState(string bitFieldName)
        {
            if (!IsInCurrentSettingsGroup())
            {
                return ParameterExistenceState.OutsideCurrentSettingsGroup;
            }
            else if (ExistInSource(ParameterDescriptor.Name.EscapedName.ToString() + "-" + bitFieldName))
            {
                return ParameterExistenceState.InSource;
            }
            else
            {
                return ParameterExistenceState.NotInSource;
            }
        }

        private void SetDefaultValue(ref System.IConvertible valueToBeSet, string bitFieldName, ConversionElement parameterMapData)
        {
            // The override is used only when FromSid is exactly "No"; otherwise the bit takes the
            // SID's initial value, with or without a map entry.
            if (parameterMapData != null && parameterMapData.Default.FromSid == "No")
            {
                valueToBeSet = parameterMapData.Default.OverrideValue;
            }
            else
            {
                if (ParameterDescriptor.InitialValue != null)
                {
                    // The bit's default comes from the whole parameter's initial value, read as an
                    // integer and handed to SidDifferencesUtils.IsBitSet together with the
                    // matching field's index.
                    System.IConvertible parameterInitialValue = ParameterDescriptor.InitialValue.AsInt();

                    BitFieldDescriptor[] bitFieldDescriptors = (ParameterDescriptor.DataTypeDescriptor as BitFieldsDescriptor).GetFields();

                    int bitFieldIndex = -1;
                    foreach (var bitField in bitFieldDescriptors)
                    {
                        if (bitField.Name == bitFieldName)
                        {
                            // A bit's index is its Position in the value. If no name matches, -1 is
                            // passed to IsBitSet.
                            bitFieldIndex = bitField.Position;
                            break;
                        }
                    }

                    valueToBeSet = SidDifferencesUtils.IsBitSet((int)parameterInitialValue, bitFieldIndex);
                }
            }
        }

        public override void Convert(ISettingsAccess2 settingsAccess, ConversionMessages userMessages, ConverterData converterData, List<ConversionElement> mapData)
        {
            base.Convert(settingsAccess, userMessages, converterData, mapData);

            List<ConversionElement> parameterMapDataList = new List<ConversionElement>();
            // GetBitFieldMapData("") picks the entry meant for the whole parameter. When there is
            // none, the list holds a single null, which the base Convert then takes as the
            // parameter's map entry, so the whole value is kept or defaulted as if unmapped.
            parameterMapDataList.Add(GetBitFieldMapData(""));

            // The whole parameter is written as a number before its bits, with the same descriptor
            // and settings groups.
            var paramCheck = new NotCalculatedParameterCheck(OtherSidSpecfication, ParameterDescriptor, SettingsGroupsDescriptors);
            paramCheck.Convert(settingsAccess, userMessages, converterData, parameterMapDataList);

            BitFieldDescriptor[] bitFieldDescriptors = (ParameterDescriptor.DataTypeDescriptor as BitFieldsDescriptor).GetFields();

            foreach (var bitField in bitFieldDescriptors)
            {
                bitFieldMapData = GetBitFieldMapData(bitField.Name.ToString());
                ConvertBit(bitField.Name.ToString(), bitFieldMapData);
            }
        }

        private void ConvertBit(string bitFieldName, ConversionElement bitFieldMapData)
        {
            // _valueToBeSet is reset for each bit, so no value carries over from the previous bit;
            // a 0 that no branch replaces is written as false.
            _valueToBeSet = 0;
            string parameterName = ParameterDescriptor.Name.EscapedName.ToString() + "-" + bitFieldName;
            switch (CheckParameterExistenceState(bitFieldName))
            {
                case ParameterExistenceState.InSource:
                    if (bitFieldMapData == null)
                    {
                        _valueToBeSet = SettingsAccess.SourceBasicSetting(parameterName).Value;
                    }
                    else
                    {
                        if (IsMappedValueAccessible(bitFieldMapData))
                        {
                            ValueFromMap(ref _valueToBeSet, bitFieldMapData);
                        }
                        else
                        {
                            SetDefaultValue(ref _valueToBeSet, bitFieldName, bitFieldMapData);
                        }
                    }
                    // If AddTargetBasicSetting throws, the catch writes the same boolean to the
                    // existing target setting instead. Whichever path ran, the finally step then
                    // passes this check to EditSettings.Select.
                    try
                    {
                        SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet.ToBoolean(CultureInfo.InvariantCulture));
                    }
                    catch (System.Exception)
                    {
                        SettingsAccess.TargetBasicSetting(parameterName).Value = _valueToBeSet.ToBoolean(CultureInfo.InvariantCulture);
                    }
                    finally
                    {
                        SettingsFileData.EditSettings.Select(this);
                    }

                    break;

                case ParameterExistenceState.NotInSource:
                    if (IsMappedValueAccessible(bitFieldMapData))
                    {
                        ValueFromMap(ref _valueToBeSet, bitFieldMapData);
                    }
                    else
                    {
                        SetDefaultValue(ref _valueToBeSet, bitFieldName, bitFieldMapData);
                    }

                    SettingsAccess.AddTargetBasicSetting(parameterName, _valueToBeSet.ToBoolean(CultureInfo.InvariantCulture));
                    SettingsFileData.EditSettings.Select(this);
                    break;

                case ParameterExistenceState.OutsideCurrentSettingsGroup:
                    // Bits of a parameter outside the current settings group are removed from the
                    // target.
                    SettingsAccess.RemoveSettingFromTarget(parameterName);
                    break;
            }
        }

        /// <summary>
        /// Returns the first entry of the stored map list whose target sub name equals the given
        /// name, or null when the list is null or nothing matches; an empty name selects the entry
        /// for the whole parameter.
        /// </summary>
        private ConversionElement GetBitFieldMapData(string bitFieldName)
        {
            if (MapData != null)
            {
                foreach (var paramMapData in MapData)
                {
                    if (paramMapData.TargetParameter.SubName == bitFieldName)
                    {
                        return paramMapData;
                    }
                }
            }

            return null;
        }
    }
}
