/*
 * Holds what every parameter check shares: both specifications, the parameter descriptor and the
 * parameter's settings groups. The constructor sets all of these once, and ParameterName is
 * derived from the descriptor's escaped name.
 */
namespace Obtanix.SidAnalyzer
{
    using System.Collections.Generic;
    using Obtanix.Sid;

    /// <summary>
    /// Abstract base class for parameter differences.
    /// </summary>
    public abstract class ParameterDifference : ISidDifference
    {
        /// <summary>
        /// Subclasses supply the notes; ParameterConversion returns null.
        /// </summary>
        public abstract List<string> Notes { get; }

        protected ParameterDifference(string originalSidSpec, string otherSidSpec, IParameterDescriptor parameterDescriptor, List<string> settingsGroupsDescriptors)
        {
            OriginalSidSpecification = originalSidSpec;
            OtherSidSpecfication = otherSidSpec;
            ParameterDescriptor = parameterDescriptor;
            SettingsGroupsDescriptors = settingsGroupsDescriptors;
        }

        public string OriginalSidSpecification { get; }

        public string OtherSidSpecfication { get; }

        protected IParameterDescriptor ParameterDescriptor { get; set; }

        protected List<string> SettingsGroupsDescriptors { get; private set; }

        public string ParameterName
        {
            get
            {
                return ParameterDescriptor.Name.EscapedName.ToString();
            }
        }
    }
}
