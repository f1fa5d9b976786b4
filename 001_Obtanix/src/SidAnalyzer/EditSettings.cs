namespace Obtanix.SidAnalyzer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The converted parameters kept for an interactive edit, by escaped name: their checks and
    /// the values they were given. Selected lists the names a user edited; this program does not
    /// edit interactively, so nothing is selected and no edit is reported.
    /// </summary>
    public class EditSettings
    {
        public Dictionary<string, ParameterConversion> EditSettingsData { get; } = new Dictionary<string, ParameterConversion>();

        public Dictionary<string, IConvertible> EditedValues { get; } = new Dictionary<string, IConvertible>();

        public List<string> Selected { get; } = new List<string>();

        /// <summary>
        /// Keeps a converted parameter; a later call for the same name replaces it.
        /// </summary>
        public void Select(ParameterConversion parameterConversion)
        {
            EditSettingsData[parameterConversion.ParameterName] = parameterConversion;
            EditedValues[parameterConversion.ParameterName] = parameterConversion.ConvertedValue;
        }
    }
}
