// Stands in for the configuration toolkit, which loads the conversion plug-in and cannot be had
// here. It does the toolkit's part and no more: reads a settings file, asks the plug-in to convert
// it, writes the converted file and prints the plug-in's messages.
//
// Settings file (this stand-in's own plain format): the first line is the file's SID
// specification, then one "name=value" line per setting, names as the SID escapes them (bit
// fields as "Name-Field"), values in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obtanix;
using Obtanix.SettingsConversion;

public static class Program
{
    private class Setting : IBasicSetting
    {
        private readonly Dictionary<string, IConvertible> _settings;
        private readonly string _name;

        public Setting(Dictionary<string, IConvertible> settings, string name)
        {
            _settings = settings;
            _name = name;
        }

        public IConvertible Value
        {
            get { return _settings[_name]; }
            set { _settings[_name] = value; }
        }
    }

    private class SettingsAccess : ISettingsAccess2
    {
        public readonly Dictionary<string, IConvertible> Source = new Dictionary<string, IConvertible>();
        public readonly Dictionary<string, IConvertible> Target = new Dictionary<string, IConvertible>();

        public ICollection<string> SourceSettingNames => Source.Keys;
        public IBasicSetting SourceBasicSetting(string name) => new Setting(Source, name);
        public IBasicSetting TargetBasicSetting(string name) => new Setting(Target, name);
        public void AddTargetBasicSetting(string name, IConvertible value) => Target.Add(name, value);
        public void RemoveSettingFromTarget(string name) => Target.Remove(name);
    }

    private class ConsoleMessages : IUserMessages
    {
        public void AddError(string error) => Console.WriteLine("Error: " + error);
        public void AddWarning(string warning) => Console.WriteLine("Warning: " + warning);
        public void AddInformation(string information) => Console.WriteLine("Information: " + information);
    }

    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Host <source settings file> <target settings file>");
            return 1;
        }

        string[] lines = File.ReadAllLines(args[0]);
        string specification = lines[0];
        var library = new ConversionClassLibrary();
        if (!library.CanConvertFrom(specification))
        {
            Console.Error.WriteLine("Error: settings of \"" + specification + "\" cannot be converted into \"" + library.Specification + "\".");
            return 1;
        }

        var access = new SettingsAccess();
        foreach (string line in lines.Skip(1).Where(line => line.Contains('=')))
        {
            int separator = line.IndexOf('=');
            access.Source.Add(line.Substring(0, separator), line.Substring(separator + 1));
        }

        library.Convert(specification, access, new ConsoleMessages());

        File.WriteAllLines(args[1], new[] { library.Specification }.Concat(
            access.Target.Select(setting => setting.Key + "=" + setting.Value.ToString(CultureInfo.InvariantCulture))));
        Console.WriteLine("Converted " + access.Source.Count + " settings of \"" + specification + "\" into " + access.Target.Count + " settings of \"" + library.Specification + "\": " + args[1]);
        return 0;
    }
}
