namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// What one conversion works with: the target SID file, the source revision (dialect) that
    /// picks the map's group, and the settings group converted values go to.
    /// </summary>
    public class ConverterData
    {
        public ConverterData(string sidFileName, string dialect, string settingsGroup)
        {
            SidFileName = sidFileName;
            Dialect = dialect;
            SettingsGroup = settingsGroup;
            EditSettings = new EditSettings();
        }

        public string SidFileName { get; }

        public string Dialect { get; }

        public string SettingsGroup { get; }

        /// <summary>
        /// False: the host hands over a whole source settings file.
        /// </summary>
        public bool IsSourceSetingsFilePartial { get; }

        public EditSettings EditSettings { get; }
    }
}
