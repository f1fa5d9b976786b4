namespace Obtanix.SidAnalyzer
{
    using System.Collections.Generic;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.SidParameterMapper;

    /// <summary>
    /// Converts a setting that the SID calculates from a base parameter. Only the base is
    /// converted, through its own check; the calculated value itself is not written.
    /// </summary>
    public class CalculatedParameterCheck : ParameterConversion
    {
        private readonly NotCalculatedParameterCheck _baseParameterCheck;

        public CalculatedParameterCheck(
            string targetSidSpec,
            IParameterDescriptor parameterDescriptor,
            NotCalculatedParameterCheck baseParameterCheck,
            List<string> targetParamSettingsGroups) : base(
                "",
                targetSidSpec,
                parameterDescriptor,
                targetParamSettingsGroups)
        {
            _baseParameterCheck = baseParameterCheck;
            _baseParameterCheck.CalculatedParameterCheck = this;
        }

        /// <summary>
        /// The map data is the base parameter's.
        /// </summary>
        public override void Convert(ISettingsAccess2 settingsAccess, ConversionMessages userMessages, ConverterData converterData, List<ConversionElement> mapData)
        {
            base.Convert(settingsAccess, userMessages, converterData, mapData);
            _baseParameterCheck.Convert(settingsAccess, userMessages, converterData, mapData);
        }
    }
}
