using System;
using System.Reflection;
using Obtanix.SettingsConversion;
using System.IO;
using static System.Environment;

namespace Obtanix
{
    public class VS154187897CVersion379Converter : ISettingsConverter
    {
        private readonly string _sourceSidSpecification;
        private readonly ISettingsAccess2 _settingsAccess;
        private IUserMessages _userMessages;
        private string _settingsGroup = "No Groups";

        public VS154187897CVersion379Converter(string sourceSidSpecification, ISettingsAccess2 settingsAccess)
        {
            _sourceSidSpecification = sourceSidSpecification;
            _settingsAccess = settingsAccess;
            // The handler is attached on every construction and never removed; the library
            // creates a converter for each Convert call.
            AppDomain.CurrentDomain.AssemblyResolve += FindAssembly;
        }

        public static Assembly FindAssembly(object sender, ResolveEventArgs args)
        {
            string sAssemblyName = (new AssemblyName(args.Name)).Name;
            // Only this one assembly name is resolved here; returning null lets other resolve
            // handlers, or the default failure, deal with every other name.
            if (!string.Equals(sAssemblyName, "9927-2177M", StringComparison.OrdinalIgnoreCase))
                return null;
            // The path is fixed below the common application data folder; if the file is missing,
            // resolution fails in the normal way rather than here.
            string assemblyPath = GetFolderPath(SpecialFolder.CommonApplicationData) + "\\Obtanix\\ToolKit\\SettingsConversion\\9927-2177M.dll";
            if (!File.Exists(assemblyPath))
                return null;
            return Assembly.LoadFrom(assemblyPath);
        }


        private string DetermineSettingsGroup()
        {
                // Converted values always go to the user configuration group, whatever the source
                // revision.
                return "User Configuration";

        }

        /// <summary>
        /// Toplevel function triggered by Conversion DLL loader
        /// </summary>
        /// <param name="userMessages">User message interface</param>
        public void Convert(IUserMessages userMessages)
        {

            _userMessages = userMessages;

            //Obtain the destination settings group, to be used for conversion of this old settings.
            _settingsGroup = DetermineSettingsGroup();

            string dialect = _sourceSidSpecification;
            // The source specification is passed as the dialect, which is what lets a single
            // converter handle every registered older revision.
            SidAnalyzer.ConverterData data = new SidAnalyzer.ConverterData("VS1 54187897C.sid", dialect, _settingsGroup);

            SidAnalyzer.ConversionManager cm = new SidAnalyzer.ConversionManager(data, _settingsAccess, _userMessages);
            cm.ConvertParameters();
        }

    }
}
