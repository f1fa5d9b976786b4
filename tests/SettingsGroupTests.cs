/*
 * Checks that CompareSettingsGroups reports a setting that moved between settings groups only to
 * an ISidDifferencesCallbackExtended. It does so whether the method is called on the document or
 * through the SidDocumentwSettingsGroups type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Obtanix.Sid;
using Obtanix.SidAnalyzer;
using Xunit;

namespace Obtanix.Tests
{
    public class SettingsGroupTests
    {
        /// <summary>
        /// Records extended changes into the inherited Changed list, so plain and extended reports
        /// are checked the same way; ClassifySettings throws, so any call to it fails the test.
        /// </summary>
        private class ExtendedCallback : RecordingCallback, ISidDifferencesCallbackExtended
        {
            public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceTypeExtended> differences) =>
                Changed.Add(referenceParameterDescriptor.Name.EscapedName + ":" + string.Join(",", differences));

            public void ClassifySettings(IParameterDescriptor referenceParameterDescriptor, IEnumerable<ParameterDifferenceTypeExtended> differences) =>
                throw new NotImplementedException();
        }

        /// <summary>
        /// Builds an in-memory SID with Mover, Stayer and a parameter named by onlyHere; Stayer and
        /// onlyHere sit in group Tuning, while Mover's group is named by moverGroup.
        /// </summary>
        private static SidDocumentwSettingsGroup Sid(string moverGroup, string onlyHere)
        {
            const string item = "<DataItem Name=\"{0}\" Handle=\"{1}\" Access=\"ReadWrite\"><Float/></DataItem>";
            return new SidDocumentwSettingsGroup(new MemoryStream(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServiceInterfaceDefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Sid21.xsd\" Specification=\"Groups\">" +
                string.Format(item, "Mover", 1) + string.Format(item, "Stayer", 2) + string.Format(item, onlyHere, 3) +
                "<Group Name=\"Tuning\" Type=\"Settings\"><Parameter>Stayer</Parameter><Parameter>" + onlyHere + "</Parameter></Group>" +
                "<Group Name=\"" + moverGroup + "\" Type=\"Settings\"><Parameter>Mover</Parameter></Group>" +
                "</ServiceInterfaceDefinition>")));
        }

        [Fact]
        public void ReportsExactlyTheSettingThatMovedGroup()
        {
            // The documents differ in Mover's group and in one parameter each, so only Mover
            // should count as a group change; a parameter found in one document alone is not
            // reported as changed.
            using var reference = Sid("Basic", "OnlyInReference");
            using var other = Sid("Advanced", "OnlyInOther");
            var extended = new ExtendedCallback();
            var throughInterface = new ExtendedCallback();
            var plain = new RecordingCallback();

            reference.CompareSettingsGroups(other, extended);
            ((SidDocumentwSettingsGroups)reference).CompareSettingsGroups(other, throughInterface);
            reference.CompareSettingsGroups(other, plain);

            Assert.Equal(new[] { "Mover:SettingsGroup" }, extended.Changed);
            Assert.Equal(new[] { "Mover:SettingsGroup" }, throughInterface.Changed);
            // The plain callback gets no change even though Mover moved group.
            Assert.Empty(plain.Changed);
        }
    }
}
