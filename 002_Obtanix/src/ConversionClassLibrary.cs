/*
 * Converts settings saved under any of a fixed set of older specification strings to the one
 * target specification this library reports. The constructor fills a dictionary that maps each
 * source specification to a handler. CanConvertFrom and Convert both look up the incoming string
 * there, so a caller asks CanConvertFrom first and calls Convert only for accepted strings. Every
 * registered key points to the same handler. That handler builds a VS154187897CVersion379Converter
 * from the source specification and settings access, then runs its Convert with the user messages.
 */
using System;
using System.Collections.Generic;
using Obtanix.SettingsConversion;

namespace Obtanix
{
    /// <summary>
    /// SID conversion classes to convert settings from previous versions
    /// </summary>
    public class ConversionClassLibrary : ISettingsConversionLibrary2
    {
        /// <summary>
        /// Specification returns this as the version settings are converted to. It is not itself a
        /// dictionary key, so CanConvertFrom returns false for it.
        /// </summary>
        private const string TargetSpecification = "VS1 54187897C Version-379";
        /// <summary>
        /// Holds only the converter built by the latest handler call; each call replaces it, and it
        /// stays null until the first conversion.
        /// </summary>
        private VS154187897CVersion379Converter _VS154187897CVersion379Converter;
        /// <summary>
        /// Keys are matched with the default string comparer, so lookup is exact and
        /// case-sensitive. A specification that differs only in case or spacing is not convertible.
        /// </summary>
        private Dictionary<string, Action<string, ISettingsAccess2, IUserMessages>> _conversionClasses = new Dictionary<string, Action<string, ISettingsAccess2, IUserMessages>>();

        public ConversionClassLibrary()
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so repeating an entry
            // already listed makes construction fail. Each new source specification needs its own
            // distinct string.
            _conversionClasses.Add("VS1 54187897B Version-378", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897B Version-369", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-374", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-368", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-365", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-370", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-365", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-364", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-319", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-318", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-317", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606C Version-317", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606C Version-316", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606A Version-317", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606A Version-316", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606A Version-306", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606NEW Version-317", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606NEW Version-316", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606NEW Version-305", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897C Version-632", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897B Version-629", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897B Version-628", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897B Version-617", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-625", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-624", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-616", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-613", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897A Version-612", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-621", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-620", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-613", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-612", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187897- Version-611", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-603", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-602", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-601", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54187525NEW Version-600", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606C Version-602", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606C Version-601", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606A Version-602", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606A Version-601", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606NEW Version-602", ExecuteVS154187897CVersion379Converter);
            _conversionClasses.Add("VS1 54186606NEW Version-601", ExecuteVS154187897CVersion379Converter);
        }

        public string Specification
        {
            get { return TargetSpecification; }
        }

        public bool CanConvertFrom(string sidSpecification)
        {
            // A null specification makes ContainsKey throw ArgumentNullException rather than
            // return false.
            return _conversionClasses.ContainsKey(sidSpecification);
        }

        public void Convert(string sidSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages)
        {
            // Repeats the CanConvertFrom check, so an unregistered specification ends in a plain
            // Exception with no message before any settings are touched.
            if(!_conversionClasses.ContainsKey(sidSpecification))
                throw new Exception();

            // The source specification is passed on to the handler, so the converter learns which
            // older dialect it reads from even though all keys share one handler.
            _conversionClasses[sidSpecification].Invoke(sidSpecification, settingsAccess, userMessages);
        }

        /// <summary>
        /// The signature matches the dictionary's Action value type; the specification, settings
        /// access and user messages arrive unchanged from Convert.
        /// </summary>
        private void ExecuteVS154187897CVersion379Converter(string sidSpecification, ISettingsAccess2 settingsAccess, IUserMessages userMessages)
        {
            // A converter is created for each call, so each conversion uses the specification and
            // settings access passed with it.
            _VS154187897CVersion379Converter = new VS154187897CVersion379Converter(sidSpecification, settingsAccess);
            // Any exception from the converter propagates out through Convert to its caller.
            _VS154187897CVersion379Converter.Convert(userMessages);
        }
    }
}
