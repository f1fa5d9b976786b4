/*
 * Tests reading, comparing and encoding SID documents. Most tests load Data/Full.sid from the test
 * output folder, either directly or after a FormattedStream set up for gzipped SID XML followed by
 * the compressed file. Others build a small document from XML text through FromText.
 * RecordingCallback captures what Compare reports. Other tests build single descriptors from XML
 * fragments and round-trip values through MemoryDataStream. They also check that equal descriptors
 * from two loads hash alike, and round-trip descriptors through serialization and XML writing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Tests
{
    /// <summary>
    /// Records what SidDocument.Compare hands its callback.
    /// </summary>
    public class RecordingCallback : ISidDifferencesCallback
    {
        /// <summary>
        /// Each list keeps escaped names in the order Compare reports them; a change is stored as
        /// the name, a colon and the difference types joined by commas, e.g. "Kept:RangeLimit".
        /// </summary>
        public List<string> Added = new List<string>();
        public List<string> Removed = new List<string>();
        public List<string> Changed = new List<string>();

        public void ParameterAdded(IParameterDescriptor referenceParameterDescriptor) => Added.Add(referenceParameterDescriptor.Name.EscapedName);
        public void ParameterRemoved(IParameterDescriptor otherParameterDescriptor) => Removed.Add(otherParameterDescriptor.Name.EscapedName);
        public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences) =>
            Changed.Add(referenceParameterDescriptor.Name.EscapedName + ":" + string.Join(",", differences));
    }

    public class SidReaderTests
    {
        public static readonly string FullSid = Path.Combine(AppContext.BaseDirectory, "Data", "Full.sid");

        /// <summary>
        /// Wraps content in a ServiceInterfaceDefinition root with Specification "Small" and the
        /// given schema location, so a test can pass a schema name the reader refuses; the document
        /// reads from a MemoryStream over the UTF-8 bytes.
        /// </summary>
        public static SidDocument FromText(string content, string schema = "Sid21.xsd")
        {
            return new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"" +
                schema + "\" Specification=\"Small\">" + content + "</ServiceInterfaceDefinition>")));
        }

        private static Stream GZipSid()
        {
            var file = new MemoryStream();
            // The FormattedStream is created over the empty stream before any compressed bytes, so
            // whatever it writes comes first; the object itself is not kept.
            new FormattedStream(file, FormattedStream.FormatTypes.GZipXmlSid, 1);
            // leaveOpen true lets disposing the GZipStream flush the compressed data without
            // closing file, which is still read afterwards.
            using (var zip = new GZipStream(file, CompressionMode.Compress, true))
            {
                zip.Write(File.ReadAllBytes(FullSid));
            }
            // Rewinds so the reader starts at the beginning, where the format data written first
            // lies.
            file.Position = 0;
            return file;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadsEveryElementKindPlainAndGZip(bool gzip)
        {
            // Both branches must give the same document, so every assertion below applies to plain
            // and gzipped input alike.
            using var doc = gzip ? new SidDocument(GZipSid()) : new SidDocument(FullSid);

            Assert.Equal("Test Pump Version-1", doc.Specification);
            Assert.Equal(new ApplicationIdentifier("test/pump", ".sid"), doc.Identifier);
            Assert.Equal(16u, doc.IdentifierAddress);
            Assert.Equal("Test/Pump", doc.ApplicationDescription);
            Assert.Equal(2, doc.HandleSize);
            Assert.True(doc.IsMostSignificantByteFirst);

            var parameters = doc.ParameterDescriptors;
            // Parameters are looked up by ParameterName and cast to ParameterDescriptor to reach
            // limits, security level and data type.
            var speed = (ParameterDescriptor)parameters[new ParameterName("Speed")];
            Assert.Equal("3000", speed.Maximum.ConstantValue.AsString());
            Assert.Equal(2, speed.WriteSecurityLevel);
            Assert.True(((ParameterDescriptor)parameters[new ParameterName("SpeedPercent")]).IsDerived);
            Assert.IsType<EnumeratedIntegerDescriptor>(((ParameterDescriptor)parameters[new ParameterName("OperatingMode")]).DataTypeDescriptor);
            // Each field of a bit field appears as its own parameter named "Name-Field".
            Assert.IsType<BitFieldIntegerDescriptor>(((ParameterDescriptor)parameters[new ParameterName("Flags-Level")]).DataTypeDescriptor);
            Assert.NotNull(parameters[new ParameterName("Alarms-High")]);
            // Nested structure members are reached by dotted names.
            Assert.NotNull(parameters[new ParameterName("Motor.Limits.Torque")]);

            var tag = (ParameterDescriptor)parameters[new ParameterName("Tag")];
            Assert.True(tag.IsSetting);
            Assert.Equal("pump", tag.InitialValue.AsString());
            Assert.False(((ParameterDescriptor)parameters[new ParameterName("Serial")]).IsSetting);
            Assert.IsType<WgTimeDescriptor>(((ParameterDescriptor)parameters[new ParameterName("Uptime")]).DataTypeDescriptor);
            var delay = (ParameterDescriptor)parameters[new ParameterName("Delay")];
            Assert.Equal(TimeSpan.FromSeconds(2.5), delay.InitialValue.AsTimeSpan());

            // Keys are sorted because the collection gives them in no fixed order.
            Assert.Equal(new[] { "Curve", "CurveIndex", "Table" }, doc.ArrayDescriptors.Keys.Cast<ParameterName>().Select(n => n.EscapedName).OrderBy(n => n));
            Assert.Equal(6, doc.FunctionDescriptors.Count);
            Assert.Equal(2, doc.ConstantDescriptors.Count);
            Assert.Single(doc.LookupTableDescriptors);
            Assert.Equal(2, doc.EventStatusDescriptors.Count);
            Assert.Equal(2, doc.LogicManagerDescriptors.Count);
            Assert.True(doc.SupportsGroups);
            Assert.Equal(NonVolatileProtocolType.ServlinkSaveValues, doc.NonVolatileProtocol);
            Assert.True(doc.AllowPartialSettingsCreation);
            Assert.False(doc.AllowSettingsGroupCombinations);
            Assert.Equal(TimeSpan.FromMilliseconds(100), doc.XcpApplicationProtocolConfiguration.MaxResponseTime);
            Assert.Equal(new[] { "Operator", "Service" }, doc.SecurityDescriptor.SecurityLevels.Select(level => level.Name));
            Assert.Equal(2u, doc.CommandSecurityLevelDescriptors.Single().Level);

            // A structure parameter's initial value is its fields' values joined by a space, "-5
            // 5", while each field is also a parameter with its own initial value.
            var window = doc.StructureParameterDescriptors[new ParameterName("Motor.Window")];
            Assert.True(window.IsSetting);
            Assert.Equal("-5 5", window.InitialValue.AsString());
            Assert.Equal("5", ((ParameterDescriptor)parameters[new ParameterName("Motor.Window.High")]).InitialValue.AsString());
            var waypoints = doc.StructureParameterDescriptors[new ParameterName("Waypoints")];
            // ExtractValues splits the array's initial value into two elements; writing and
            // reading back through a MemoryDataStream checks that encoder and decoder agree,
            // giving 8 bytes and the text "1 2".
            Assert.Equal(2, ((ArrayDescriptor)waypoints.DataTypeDescriptor).ExtractValues(waypoints.InitialValue).Length);
            var stream = new MemoryDataStream(false, true);
            waypoints.DataTypeDescriptor.WriteValueToStream(waypoints.InitialValue, stream);
            Assert.Equal(8, stream.EncodedData.Length);
            Assert.Equal("1 2", waypoints.DataTypeDescriptor.ReadValueFromStream(new MemoryDataStream(stream.EncodedData, false, true)).AsString());
            Assert.Equal("4", ((ParameterDescriptor)parameters[new ParameterName("Waypoints.1.Y")]).InitialValue.AsString());
            // Fields of one array element can differ in IsSetting: X is a setting, Y is not.
            Assert.True(((StructureFieldParameterDescriptor)parameters[new ParameterName("Waypoints.1.X")]).IsSetting);
            Assert.False(((StructureFieldParameterDescriptor)parameters[new ParameterName("Waypoints.1.Y")]).IsSetting);
            // Settings includes the structure parameter itself, not only scalar parameters.
            Assert.Contains(window, doc.Settings);
        }

        [Fact]
        public void BitFieldThatIsNotUserVisibleGivesAHiddenParameter()
        {
            using var doc = new SidDocument(FullSid);
            // Flags-Service is expected hidden and Flags-Enable visible, though both come from the
            // same bit field.
            Assert.True(((ParameterDescriptor)doc.ParameterDescriptors[new ParameterName("Flags-Service")]).IsHidden);
            Assert.False(((ParameterDescriptor)doc.ParameterDescriptors[new ParameterName("Flags-Enable")]).IsHidden);
        }

        [Fact]
        public void UnsupportedSchemaOrBadAttributeGivesFormatException()
        {
            // Construction and the Specification read are both inside the lambda, so the
            // FormatException may come from either; Sid99.xsd is a schema name the reader refuses.
            Assert.Throws<FormatException>(() => FromText("", "Sid99.xsd").Specification);
            // HandleSize "two" is not a number, which must also give FormatException rather than
            // another exception type.
            Assert.Throws<FormatException>(() => new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid21.xsd\" HandleSize=\"two\"/>"))).Specification);
        }

        [Fact]
        public void CompareReportsAddedRemovedAndChangedParameters()
        {
            // Kept differs only in Maximum (100 against 200), Same is identical, New exists only
            // here and Old only in other.
            using var reference = FromText(
                "<DataItem Name=\"Kept\" Handle=\"1\" Access=\"ReadWrite\"><Integer Size=\"16\"/><Maximum>100</Maximum></DataItem>" +
                "<DataItem Name=\"Same\" Handle=\"2\" Access=\"ReadWrite\"><Float/></DataItem>" +
                "<DataItem Name=\"New\" Handle=\"3\" Access=\"ReadWrite\"><Float/></DataItem>");
            using var other = FromText(
                "<DataItem Name=\"Kept\" Handle=\"1\" Access=\"ReadWrite\"><Integer Size=\"16\"/><Maximum>200</Maximum></DataItem>" +
                "<DataItem Name=\"Same\" Handle=\"2\" Access=\"ReadWrite\"><Float/></DataItem>" +
                "<DataItem Name=\"Old\" Handle=\"4\" Access=\"ReadWrite\"><Float/></DataItem>");
            var callback = new RecordingCallback();

            // Compare is called on reference, so Added holds parameters only in reference and
            // Removed those only in other; Same, being identical, is not reported.
            reference.Compare(other, callback);

            Assert.Equal(new[] { "New" }, callback.Added);
            Assert.Equal(new[] { "Old" }, callback.Removed);
            Assert.Equal(new[] { "Kept:RangeLimit" }, callback.Changed);
        }

        [Fact]
        public void IdenticalLogicManagersAndLookupTablesCompareEqual()
        {
            // Two separate loads of one file share no instances, so finding no change and equal
            // lookup tables shows these descriptors compare by value.
            using var first = new SidDocument(FullSid);
            using var second = new SidDocument(FullSid);
            var callback = new RecordingCallback();

            first.Compare(second, callback);

            Assert.Empty(callback.Changed);
            Assert.Equal(first.LookupTableDescriptors[new ParameterName("Curve")], second.LookupTableDescriptors[new ParameterName("Curve")]);
        }

        [Fact]
        public void NewDataTypesRoundTripThroughADataStream()
        {
            var node = new XmlDocument();
            // Each call reloads the shared XmlDocument and returns its root, and each descriptor
            // is built from that root at once.
            XmlNode Element(string xml) { node.LoadXml(xml); return node.DocumentElement; }
            var text = new StringDescriptor(Element("<String Encoding=\"UTF-16BE\" Size=\"8\"/>"));
            var wgTime = new WgTimeDescriptor(Element("<WGTime/>"));
            var timer = new TimerDescriptor(Element("<Timer Resolution=\"0.01\"/>"));
            var structure = new Dictionary<string, StructureDescriptor>();
            // Parse adds the structure to the dictionary under its name "P", which the writes and
            // reads below look up.
            StructureDescriptor.Parse(Element("<Structure Name=\"P\"><Field Name=\"A\"><Integer Size=\"16\"/></Field><Field Name=\"B\"><Boolean Size=\"8\"/></Field></Structure>"),
                "Sid21.xsd", structure, new System.Collections.Hashtable(), "");

            var stream = new MemoryDataStream(false, true);
            text.WriteValueToStream(text.CreateValue("abc"), stream);
            wgTime.WriteValueToStream(wgTime.CreateValue("62 500"), stream);
            timer.WriteValueToStream(timer.CreateValue("00:00:02.5"), stream);
            structure["P"].WriteValueToStream(structure["P"].CreateValue("-7 True"), stream);
            // The expected length adds each value in write order: string 8, WGTime 8, Timer 4, and
            // 3 for the structure's 16-bit and 8-bit fields (2 + 1).
            Assert.Equal(8 + 8 + 4 + 3, stream.EncodedData.Length);
            // A value that does not fit the string's size is refused when the value is created,
            // before any writing.
            Assert.Throws<ArgumentException>(() => text.CreateValue("too long"));

            // One reader consumes the bytes in the order they were written, so the reads must
            // follow the order of the writes.
            var reader = new MemoryDataStream(stream.EncodedData, false, true);
            Assert.Equal("abc", text.ReadValueFromStream(reader).AsString());
            // WGTime text "62 500" reads back as 62.5 seconds, and Timer text "00:00:02.5" as 2.5
            // seconds.
            Assert.Equal(TimeSpan.FromSeconds(62.5), wgTime.ReadValueFromStream(reader).AsTimeSpan());
            Assert.Equal(TimeSpan.FromSeconds(2.5), timer.ReadValueFromStream(reader).AsTimeSpan());
            Assert.Equal("-7 True", structure["P"].ReadValueFromStream(reader).AsString());
        }

        [Fact]
        public void CommandWithSelectorUsedRunsOncePerEvent()
        {
            var node = new XmlDocument();
            node.LoadXml("<Command Name=\"Acknowledge\" InvokeValue=\"2\" Selector=\"Used\"/>");
            var command = new EventStatusDescriptor.CommandDescriptor(node.DocumentElement);
            var selectors = new List<int>();

            // With Selector "Used" the per-selector action runs once for each given id, in order,
            // receiving ids 4 and then 9.
            command.Execute((c, id) => selectors.Add(id), c => { }, new[] { 4, 9 });

            Assert.False(command.IsCommandAll);
            Assert.Equal(new[] { 4, 9 }, selectors);
        }

        [Fact]
        public void DescriptorsThatCompareEqualHashAlike()
        {
            using var first = new SidDocument(FullSid);
            using var second = new SidDocument(FullSid);
            // Starts with two SidDescription values built from equal arguments, then pairs each
            // descriptor of the first document with the one under the same key in the second.
            var pairs = new List<(object, object)> { (new SidDescription("S", "A"), new SidDescription("S", "A")) };
            foreach (DictionaryEntry entry in first.ParameterDescriptors.Cast<DictionaryEntry>().Concat(first.ArrayDescriptors.Cast<DictionaryEntry>()))
            {
                var one = (ParameterDescriptor)entry.Value;
                // A key taken from ArrayDescriptors is not in ParameterDescriptors, so the lookup
                // there yields null and ?? falls back to the array dictionary.
                var other = (ParameterDescriptor)(second.ParameterDescriptors[entry.Key] ?? second.ArrayDescriptors[entry.Key]);
                pairs.AddRange(new (object, object)[] { (one.DataTypeDescriptor, other.DataTypeDescriptor), (one.InitialValue, other.InitialValue) });
                if (one.DataTypeDescriptor is EnumeratedIntegerDescriptor enumerated)
                {
                    pairs.Add((enumerated.Enumeration, ((EnumeratedIntegerDescriptor)other.DataTypeDescriptor).Enumeration));
                }
            }
            foreach (var structure in first.StructureParameterDescriptors)
            {
                pairs.Add((structure.Value.DataTypeDescriptor, second.StructureParameterDescriptors[structure.Key].DataTypeDescriptor));
            }
            foreach (DictionaryEntry entry in first.EventStatusDescriptors)
            {
                var one = (EventStatusDescriptor)entry.Value;
                var other = (EventStatusDescriptor)second.EventStatusDescriptors[entry.Key];
                // Attributes, events and commands are paired by position, which relies on both
                // loads keeping the file's order.
                pairs.AddRange(one.Attributes.Zip(other.Attributes, (a, b) => ((object)a, (object)b)));
                pairs.AddRange(one.Events.Zip(other.Events, (a, b) => ((object)a, (object)b)));
                pairs.AddRange(one.Commands.Zip(other.Commands, (a, b) => ((object)a, (object)b)));
            }

            // Pairs whose first item is null are skipped, since calling GetHashCode on null would
            // throw.
            foreach (var (one, other) in pairs.Where(pair => pair.Item1 != null))
            {
                Assert.Equal(one, other);
                // The message names the type and value so a failing pair can be identified.
                Assert.True(one.GetHashCode() == other.GetHashCode(), one.GetType().Name + " " + one);
            }
        }

        [Fact]
        public void CommunicationPropertiesWriteEveryAddress()
        {
            var text = new StringWriter();
            using (var writer = new XmlTextWriter(text))
            {
                // Writes the properties with an XCP address of 7 to XML and parses them back; the
                // address must survive the round trip.
                new CommunicationProperties(null, null, 7).Write(writer);
            }
            var node = new XmlDocument();
            node.LoadXml(text.ToString());
            Assert.Equal(7u, CommunicationProperties.Parse(node.DocumentElement).XcpAddress);
        }

        [Fact]
        public void EnumeratedIntegerKeepsItsBooleanForm()
        {
            var node = new XmlDocument();
            // Three elements with values 0, 1 and 2, so the enumeration has more than two values.
            node.LoadXml("<Enumeration Name=\"Mode\"><Element Name=\"Off\" Value=\"0\"/><Element Name=\"On\" Value=\"1\"/><Element Name=\"Auto\" Value=\"2\"/></Enumeration>");
            var boolean = new EnumeratedIntegerDescriptor(new EnumerationDescriptor(node.DocumentElement, ""));
#pragma warning disable SYSLIB0050 // the descriptor's own ISerializable members are what is tested
            var info = new SerializationInfo(typeof(EnumeratedIntegerDescriptor), new FormatterConverter());
#pragma warning restore SYSLIB0050
            // GetObjectData fills info, and the non-public constructor taking SerializationInfo
            // and StreamingContext rebuilds a copy from it, as deserialization would.
            boolean.GetObjectData(info, default);
            var copy = (EnumeratedIntegerDescriptor)Activator.CreateInstance(typeof(EnumeratedIntegerDescriptor),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { info, default(StreamingContext) }, null);
            var written = new MemoryDataStream(false, true);
            copy.WriteServlinkTypeIdToStream(written);
            // The rebuilt copy must write the one-byte type id 0x01.
            Assert.Equal(new byte[] { 0x01 }, written.EncodedData);
        }

        [Fact]
        public void IntegerTypeIdsMarkUnsignedWithTheHighBitAtEverySize()
        {
            foreach (var size in new[] { 8, 16, 32 })
            {
                foreach (var isSigned in new[] { true, false })
                {
                    var written = new MemoryDataStream(false, true);
                    new IntegerDescriptor(size, isSigned).WriteServlinkTypeIdToStream(written);
                    // For each size, the high bit (0x80) of the type id byte is set exactly when
                    // the integer is unsigned, and BuildDescriptor turns that byte back into an
                    // equal descriptor; e.g. a 16-bit unsigned integer gives a byte with 0x80 set.
                    Assert.Equal(!isSigned, (written.EncodedData[0] & 0x80) != 0);
                    Assert.Equal(new IntegerDescriptor(size, isSigned), IntegerDescriptor.BuildDescriptor(written.EncodedData[0]));
                }
            }
        }

        [Fact]
        public void BitFieldsSkipCommentsRefuseUnknownEnumerationsAndMaskNegativeValues()
        {
            // Packed has field A at bits 0-1 using enumeration Sign, whose Minus is -1, and field
            // B at bits 2-3; both containers start with an XML comment the parser must skip.
            using var doc = FromText(
                "<Enumeration Name=\"Sign\"><Element Name=\"Minus\" Value=\"-1\"/><Element Name=\"Zero\" Value=\"0\"/></Enumeration>" +
                "<DataItem Name=\"Packed\" Handle=\"1\" Access=\"ReadWrite\"><BitFields Size=\"8\"><!-- low --><BitField Name=\"A\" Position=\"0\" Size=\"2\" Enumeration=\"Sign\"/>" +
                "<BitField Name=\"B\" Position=\"2\" Size=\"2\"/></BitFields></DataItem>" +
                "<DataItem Name=\"Alarms\" Handle=\"3\" Access=\"ReadOnly\"><BitVector Size=\"8\"><!-- low --><Bit Name=\"Low\" Position=\"0\"/></BitVector></DataItem>");

            var packed = (BitFieldsDescriptor)((ParameterDescriptor)doc.ParameterDescriptors[new ParameterName("Packed")]).DataTypeDescriptor;
            // "Minus 0" gives A the value -1 and B the value 0; -1 masked to A's two bits is 0b11,
            // and B adds nothing, so the value read is 3.
            Assert.Equal("3", packed.GetValue(new TextValue("Minus 0", CultureInfo.InvariantCulture, true), 0).AsString());
            Assert.NotNull(doc.ParameterDescriptors[new ParameterName("Alarms")]);
            var node = new XmlDocument();
            node.LoadXml("<BitField Name=\"C\" Position=\"0\" Size=\"2\" Enumeration=\"Missing\"/>");
            // An enumeration name missing from the given empty table is refused with XmlException.
            Assert.Throws<XmlException>(() => new BitFieldDescriptor(node.DocumentElement, new Hashtable(), true));
            node.LoadXml("<BitVector Size=\"8\"><!-- low --><Bit Name=\"Low\" Position=\"0\"/></BitVector>");
            // The parser must skip the comment inside BitVector as well and return a
            // BitVectorDescriptor.
            Assert.IsType<BitVectorDescriptor>(new DataTypeParser("Sid21.xsd", new Hashtable()).ParseDataType(node.DocumentElement, null));
        }

        [Fact]
        public void ReadsLateAttributesAndLoadFunctions()
        {
            // The attribute Class comes after the Event element, so attributes are read wherever
            // they appear among the children; SettingsPolicies declares the pre- and post-load
            // functions.
            using var doc = FromText(
                "<EventStatus Name=\"Faults\" Handle=\"1\" StateHandle=\"2\" CommandHandle=\"3\"><Attribute Name=\"Code\" IsConst=\"true\"><Integer Size=\"16\" IsSigned=\"false\"/></Attribute>" +
                "<Event Identifier=\"7\"><Constants>70 1</Constants></Event><Attribute Name=\"Class\" IsConst=\"true\"><Integer Size=\"8\" IsSigned=\"false\"/></Attribute></EventStatus>" +
                "<SettingsPolicies><PreLoadFunction Name=\"Pre\" InvokeValue=\"1\"><InvokeDataItem Name=\"PreCommand\" Handle=\"8\" Access=\"ReadWrite\"><Integer Size=\"8\" IsSigned=\"false\"/></InvokeDataItem></PreLoadFunction>" +
                "<PostLoadFunction Name=\"Post\" InvokeValue=\"1\"><InvokeDataItem Name=\"PostCommand\" Handle=\"9\" Access=\"ReadWrite\"><Integer Size=\"8\" IsSigned=\"false\"/></InvokeDataItem></PostLoadFunction></SettingsPolicies>");

            Assert.Equal("Pre", doc.PreSettingsLoadFunction.Name.EscapedName);
            Assert.Equal("Post", doc.PostSettingsLoadFunction.Name.EscapedName);
            Assert.Contains("Class", ((EventStatusDescriptor)doc.EventStatusDescriptors[new ParameterName("Faults")]).Attributes.Select(attribute => attribute.Name));
            // With no command security levels declared, the property is null rather than empty.
            Assert.Null(doc.CommandSecurityLevelDescriptors);
        }

        [Fact]
        public void ValuesAndArraysKeepWhatTheyAreGiven()
        {
            // With comma as the decimal separator, a TextValue built from 1.5 must still read back
            // 1.5; finally restores the culture so later tests on the same thread are unaffected.
            var commaCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            commaCulture.NumberFormat.NumberDecimalSeparator = ",";
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = commaCulture;
            try
            {
                Assert.Equal(1.5, new TextValue(new[] { 1.5 }).AsDouble());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // A two-element array of signed 16-bit integers scaled by an expression;
            // MaximumPercentageChange set to 25 reads back as 25u.
            var array = new ArrayDescriptor(new IntegerDescriptor(16, true), 2, new ExpressionDescriptor("Speed", 0.1, 0));
            array.MaximumPercentageChange = 25;
            Assert.Equal(25u, array.MaximumPercentageChange);
        }

        [Fact]
        public void ApplicationIdentifierHashesLikeItCompares()
        {
            var byId = new Dictionary<ApplicationIdentifier, int> { { new ApplicationIdentifier("ABC", ".sid"), 1 } };
            // "abc" finds the entry stored as "ABC", so equality ignores case and GetHashCode must
            // agree with it for the dictionary lookup to succeed.
            Assert.True(byId.ContainsKey(new ApplicationIdentifier("abc", ".sid")));
        }
    }
}
