using System.Collections.Generic;

using Obtanix.Sid;

namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// Callback for SID differences including settings groups and classification of settings.
    /// </summary>
    public interface ISidDifferencesCallbackExtended : ISidDifferencesCallback
    {
        /// <summary>
        /// Same as the base ParameterChanged but with the extended difference kinds, so
        /// settings-group and range-check differences can be reported.
        /// </summary>
        void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceTypeExtended> differences);
        /// <summary>
        /// Called once per parameter with no second descriptor, for sorting settings rather than
        /// reporting a change.
        /// </summary>
        void ClassifySettings(IParameterDescriptor referenceParameterDescriptor, IEnumerable<ParameterDifferenceTypeExtended> differences);
    }
}
