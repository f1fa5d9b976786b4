using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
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

        public static SidDocument FromText(string content, string schema = "Sid21.xsd")
        {
            return new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"" +
                schema + "\" Specification=\"Small\">" + content + "</ServiceInterfaceDefinition>")));
        }

        private static Stream GZipSid()
        {
            var file = new MemoryStream();
            new FormattedStream(file, FormattedStream.FormatTypes.GZipXmlSid, 1);
            using (var zip = new GZipStream(file, CompressionMode.Compress, true))
            {
                zip.Write(File.ReadAllBytes(FullSid));
            }
            file.Position = 0;
            return file;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadsEveryElementKindPlainAndGZip(bool gzip)
        {
            using var doc = gzip ? new SidDocument(GZipSid()) : new SidDocument(FullSid);

            Assert.Equal("Test Pump Version-1", doc.Specification);
            Assert.Equal(new ApplicationIdentifier("test/pump", ".sid"), doc.Identifier);
            Assert.Equal(16u, doc.IdentifierAddress);
            Assert.Equal("Test/Pump", doc.ApplicationDescription);
            Assert.Equal(2, doc.HandleSize);
            Assert.True(doc.IsMostSignificantByteFirst);

            var parameters = doc.ParameterDescriptors;
            var speed = (ParameterDescriptor)parameters[new ParameterName("Speed")];
            Assert.Equal("3000", speed.Maximum.ConstantValue.AsString());
            Assert.Equal(2, speed.WriteSecurityLevel);
            Assert.True(((ParameterDescriptor)parameters[new ParameterName("SpeedPercent")]).IsDerived);
            Assert.IsType<EnumeratedIntegerDescriptor>(((ParameterDescriptor)parameters[new ParameterName("OperatingMode")]).DataTypeDescriptor);
            Assert.IsType<BitFieldIntegerDescriptor>(((ParameterDescriptor)parameters[new ParameterName("Flags-Level")]).DataTypeDescriptor);
            Assert.NotNull(parameters[new ParameterName("Alarms-High")]);
            Assert.NotNull(parameters[new ParameterName("Motor.Limits.Torque")]);

            var tag = (ParameterDescriptor)parameters[new ParameterName("Tag")];
            Assert.True(tag.IsSetting);
            Assert.Equal("pump", tag.InitialValue.AsString());
            Assert.False(((ParameterDescriptor)parameters[new ParameterName("Serial")]).IsSetting);
            Assert.IsType<WgTimeDescriptor>(((ParameterDescriptor)parameters[new ParameterName("Uptime")]).DataTypeDescriptor);
            var delay = (ParameterDescriptor)parameters[new ParameterName("Delay")];
            Assert.Equal(TimeSpan.FromSeconds(2.5), delay.InitialValue.AsTimeSpan());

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

            var window = doc.StructureParameterDescriptors[new ParameterName("Motor.Window")];
            Assert.True(window.IsSetting);
            Assert.Equal("-5 5", window.InitialValue.AsString());
            Assert.Equal("5", ((ParameterDescriptor)parameters[new ParameterName("Motor.Window.High")]).InitialValue.AsString());
            var waypoints = doc.StructureParameterDescriptors[new ParameterName("Waypoints")];
            Assert.Equal(2, ((ArrayDescriptor)waypoints.DataTypeDescriptor).ExtractValues(waypoints.InitialValue).Length);
            var stream = new MemoryDataStream(false, true);
            waypoints.DataTypeDescriptor.WriteValueToStream(waypoints.InitialValue, stream);
            Assert.Equal(8, stream.EncodedData.Length);
            Assert.Equal("1 2", waypoints.DataTypeDescriptor.ReadValueFromStream(new MemoryDataStream(stream.EncodedData, false, true)).AsString());
            Assert.Equal("4", ((ParameterDescriptor)parameters[new ParameterName("Waypoints.1.Y")]).InitialValue.AsString());
            Assert.True(((StructureFieldParameterDescriptor)parameters[new ParameterName("Waypoints.1.X")]).IsSetting);
            Assert.False(((StructureFieldParameterDescriptor)parameters[new ParameterName("Waypoints.1.Y")]).IsSetting);
            Assert.Contains(window, doc.Settings);
        }

        [Fact]
        public void BitFieldThatIsNotUserVisibleGivesAHiddenParameter()
        {
            using var doc = new SidDocument(FullSid);
            Assert.True(((ParameterDescriptor)doc.ParameterDescriptors[new ParameterName("Flags-Service")]).IsHidden);
            Assert.False(((ParameterDescriptor)doc.ParameterDescriptors[new ParameterName("Flags-Enable")]).IsHidden);
        }

        [Fact]
        public void UnsupportedSchemaOrBadAttributeGivesFormatException()
        {
            Assert.Throws<FormatException>(() => FromText("", "Sid99.xsd").Specification);
            Assert.Throws<FormatException>(() => new SidDocument(new MemoryStream(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid21.xsd\" HandleSize=\"two\"/>"))).Specification);
        }

        [Fact]
        public void CompareReportsAddedRemovedAndChangedParameters()
        {
            using var reference = FromText(
                "<DataItem Name=\"Kept\" Handle=\"1\" Access=\"ReadWrite\"><Integer Size=\"16\"/><Maximum>100</Maximum></DataItem>" +
                "<DataItem Name=\"Same\" Handle=\"2\" Access=\"ReadWrite\"><Float/></DataItem>" +
                "<DataItem Name=\"New\" Handle=\"3\" Access=\"ReadWrite\"><Float/></DataItem>");
            using var other = FromText(
                "<DataItem Name=\"Kept\" Handle=\"1\" Access=\"ReadWrite\"><Integer Size=\"16\"/><Maximum>200</Maximum></DataItem>" +
                "<DataItem Name=\"Same\" Handle=\"2\" Access=\"ReadWrite\"><Float/></DataItem>" +
                "<DataItem Name=\"Old\" Handle=\"4\" Access=\"ReadWrite\"><Float/></DataItem>");
            var callback = new RecordingCallback();

            reference.Compare(other, callback);

            Assert.Equal(new[] { "New" }, callback.Added);
            Assert.Equal(new[] { "Old" }, callback.Removed);
            Assert.Equal(new[] { "Kept:RangeLimit" }, callback.Changed);
        }

        [Fact]
        public void IdenticalLogicManagersAndLookupTablesCompareEqual()
        {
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
            XmlNode Element(string xml) { node.LoadXml(xml); return node.DocumentElement; }
            var text = new StringDescriptor(Element("<String Encoding=\"UTF-16BE\" Size=\"8\"/>"));
            var wgTime = new WgTimeDescriptor(Element("<WGTime/>"));
            var timer = new TimerDescriptor(Element("<Timer Resolution=\"0.01\"/>"));
            var structure = new Dictionary<string, StructureDescriptor>();
            StructureDescriptor.Parse(Element("<Structure Name=\"P\"><Field Name=\"A\"><Integer Size=\"16\"/></Field><Field Name=\"B\"><Boolean Size=\"8\"/></Field></Structure>"),
                "Sid21.xsd", structure, new System.Collections.Hashtable(), "");

            var stream = new MemoryDataStream(false, true);
            text.WriteValueToStream(text.CreateValue("abc"), stream);
            wgTime.WriteValueToStream(wgTime.CreateValue("62 500"), stream);
            timer.WriteValueToStream(timer.CreateValue("00:00:02.5"), stream);
            structure["P"].WriteValueToStream(structure["P"].CreateValue("-7 True"), stream);
            Assert.Equal(8 + 8 + 4 + 3, stream.EncodedData.Length);
            Assert.Throws<ArgumentException>(() => text.CreateValue("too long"));

            var reader = new MemoryDataStream(stream.EncodedData, false, true);
            Assert.Equal("abc", text.ReadValueFromStream(reader).AsString());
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

            command.Execute((c, id) => selectors.Add(id), c => { }, new[] { 4, 9 });

            Assert.False(command.IsCommandAll);
            Assert.Equal(new[] { 4, 9 }, selectors);
        }

        [Fact]
        public void ApplicationIdentifierHashesLikeItCompares()
        {
            var byId = new Dictionary<ApplicationIdentifier, int> { { new ApplicationIdentifier("ABC", ".sid"), 1 } };
            Assert.True(byId.ContainsKey(new ApplicationIdentifier("abc", ".sid")));
        }
    }
}
