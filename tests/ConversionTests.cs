/*
 * Runs ConversionClassLibrary end to end against in-memory settings and checks what it writes,
 * removes and reports. DictionarySettingsAccess keeps source and target settings in dictionaries
 * and records every removal. MessageList keeps each message with its kind as a prefix. The
 * expected values follow from the map and SID deployed with the library, so changing either
 * changes these results. The tests cover a full conversion of a registered revision, which
 * specifications are accepted, and that two conversions on one library instance each use only
 * their own arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.SettingsConversion;
using Xunit;

namespace Obtanix.Tests
{
    /// <summary>
    /// The host's settings access over two dictionaries: adding a setting the target already holds
    /// fails, as the host's does.
    /// </summary>
    public class DictionarySettingsAccess : ISettingsAccess2
    {
        private class Setting : IBasicSetting
        {
            /// <summary>
            /// A source setting is built without Set, so assigning its Value invokes a null
            /// delegate and throws NullReferenceException.
            /// </summary>
            public Func<IConvertible> Get;
            public Action<IConvertible> Set;
            public IConvertible Value { get => Get(); set => Set(value); }
        }

        public Dictionary<string, IConvertible> Source = new Dictionary<string, IConvertible>();
        public Dictionary<string, IConvertible> Target = new Dictionary<string, IConvertible>();
        /// <summary>
        /// Records each RemoveSettingFromTarget call in order, even for names the target never
        /// held, so a test can see removals that leave no trace in Target.
        /// </summary>
        public List<string> Removed = new List<string>();

        public ICollection<string> SourceSettingNames => Source.Keys;
        public IBasicSetting SourceBasicSetting(string name) => new Setting { Get = () => Source[name] };
        public IBasicSetting TargetBasicSetting(string name) => new Setting { Get = () => Target[name], Set = value => Target[name] = value };
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a name already in Target, matching the
        /// contract's rule for duplicates.
        /// </summary>
        public void AddTargetBasicSetting(string name, IConvertible value) => Target.Add(name, value);
        public void RemoveSettingFromTarget(string name) { Removed.Add(name); Target.Remove(name); }
    }

    public class MessageList : IUserMessages
    {
        public List<string> Lines = new List<string>();
        public void AddError(string error) => Lines.Add("Error: " + error);
        public void AddWarning(string warning) => Lines.Add("Warning: " + warning);
        public void AddInformation(string information) => Lines.Add("Information: " + information);
    }

    public class ConversionTests
    {
        private const string Prefix = "_VaristrokeUserParms.";
        private const string Registered = "VS1 54187897B Version-378";

        /// <summary>
        /// Every name gets Prefix; passing the same name twice throws from Dictionary.Add.
        /// </summary>
        private static DictionarySettingsAccess Source(params (string Name, IConvertible Value)[] settings)
        {
            var access = new DictionarySettingsAccess();
            foreach (var setting in settings)
            {
                access.Source.Add(Prefix + setting.Name, setting.Value);
            }
            return access;
        }

        [Fact]
        public void ConvertsARegisteredRevisionIntoTheTargetSettings()
        {
            // The input mixes cases the map treats differently: _StrokeSeconds reappears under
            // another name, _FailMode is an enumeration value to map, _Deadband and
            // _SupplyPressure lie above the target's range, _SpanPercent is calculated and
            // _FactoryTrim ends up removed.
            var access = Source(("_SupplyPressure", 12.0), ("_StrokeSeconds", 12.5), ("_Deadband", 150.0), ("_CutoffLevel", 4.0),
                ("_ResponseDelay", 7.0), ("_Span", 400.0), ("_SpanPercent", 99.0), ("_FailMode", 0), ("_PowerUpState", 2),
                ("_Characteristic", 7), ("_AlarmEnable", true), ("_Tag", "PUMP-7"), ("_FactoryTrim", 0.5), ("_SerialNumber", 1234.0));
            var messages = new MessageList();

            new ConversionClassLibrary().Convert(Registered, access, messages);

            // Keys lose Prefix and values compare as their ToString text, e.g. a clamped value
            // reads "10" and a bool "True".
            var target = access.Target.ToDictionary(setting => setting.Key.Substring(Prefix.Length), setting => setting.Value.ToString());
            Assert.Equal(new Dictionary<string, string>
            {
                { "_SupplyPressure", "10" },     // clamped, and left out of the messages
                { "_StrokeTime", "12.5" },       // MapValue from a renamed source setting
                { "_Deadband", "100" },          // clamped with a warning
                { "_TravelLimit", "1000" },      // absent from the source: the SID's initial value
                { "_CutoffLevel", "2.5" },       // Constant
                { "_ResponseDelay", "3" },       // map source absent: the override
                { "_Span", "400" },              // base of the calculated _SpanPercent, which is not written
                { "_FailAction", "Close" },      // MapEnumeration
                { "_PowerUpState", "2" },        // enumeration kept
                { "_Characteristic", "Linear" }, // not an element: the default, with a warning
                { "_Options", "33" },
                { "_Options-Invert", "True" },   // FromSid entry whose source is absent: the SID's bit 0
                { "_Options-Alarm", "True" },    // bit mapped by SubName
                { "_Options-Latch", "True" },    // no entry: the SID's bit at Position 5
                { "_Tag", "PUMP-7" },            // string kept
            }, target);
            // _FactoryTrim is also absent from the expected target; this shows it went through
            // RemoveSettingFromTarget rather than simply never being added.
            Assert.Contains(Prefix + "_FactoryTrim", access.Removed);
            // Sorted so the check does not depend on the order of reporting; only two warnings are
            // expected, so the clamp of _SupplyPressure must produce no message.
            Assert.Equal(new[]
            {
                "Warning: _VaristrokeUserParms._Characteristic: Source value modified based on the Target default value from: 7 to: Linear",
                "Warning: _VaristrokeUserParms._Deadband: Source value modified based on the Target range value from: 150 to: 100",
            }, messages.Lines.OrderBy(line => line));
        }

        [Fact]
        public void ConvertsOnlyRegisteredRevisions()
        {
            var library = new ConversionClassLibrary();
            Assert.Equal("VS1 54187897C Version-379", library.Specification);
            Assert.True(library.CanConvertFrom("VS1 54186606A Version-306"));
            // The lowercase "c" shows the specification match is case-sensitive; Convert with a
            // refused specification throws rather than returning quietly.
            Assert.False(library.CanConvertFrom("VS1 54187897c Version-379"));
            Assert.ThrowsAny<Exception>(() => library.Convert("VS1 54187897c Version-379", Source(), new MessageList()));
        }

        [Fact]
        public void EachConversionOfOneLibraryUsesItsOwnArguments()
        {
            var library = new ConversionClassLibrary();
            var mapped = Source(("_StrokeSeconds", 12.5), ("_CutoffLevel", 4.0));
            // Both accesses hold the same input and differ only in the specification they are
            // converted with, so any difference in output comes from the dialect.
            var byName = Source(("_StrokeSeconds", 12.5), ("_CutoffLevel", 4.0));

            library.Convert(Registered, mapped, new MessageList());
            library.Convert("VS1 54186606A Version-306", byName, new MessageList());

            // The registered revision applies its map: _CutoffLevel becomes the constant 2.5 and
            // _StrokeTime takes 12.5 from _StrokeSeconds. The second revision keeps _CutoffLevel's
            // 4.0 and gives _StrokeTime 5.0, not 12.5, so the first call's map elements did not
            // carry over.
            Assert.Equal(2.5, mapped.Target[Prefix + "_CutoffLevel"]);
            Assert.Equal(12.5, mapped.Target[Prefix + "_StrokeTime"]);
            Assert.Equal(4.0, byName.Target[Prefix + "_CutoffLevel"]);
            Assert.Equal(5.0, byName.Target[Prefix + "_StrokeTime"]);
        }
    }
}
