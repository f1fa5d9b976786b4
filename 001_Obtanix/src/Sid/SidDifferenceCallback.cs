/*
 * Collects the kinds of parameter difference reported during a SID comparison and exposes each
 * kind once.
 */
using System.Collections.Generic;
using System.Linq;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    internal class SidDifferenceCallback : ISidDifferencesCallback
    {
        private List<ParameterDifferenceType> _differences = new List<ParameterDifferenceType>();

        /// <summary>
        /// Distinct runs each time Differences is enumerated, so the result reflects every report
        /// received so far, with repeats dropped.
        /// </summary>
        public IEnumerable<ParameterDifferenceType> Differences => _differences.Distinct();

        #region ISidDifferencesCallback Members

        public void ParameterRemoved(IParameterDescriptor otherParameterDescriptor)
        {
            throw new System.NotImplementedException();
        }

        public void ParameterAdded(IParameterDescriptor referenceParameterDescriptor)
        {
            throw new System.NotImplementedException();
        }

        public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
        {
            // Appends the kinds for one changed parameter; repeats across parameters are kept here
            // and removed only when Differences is read.
            _differences.AddRange(differences);
        }

        #endregion
    }
}
