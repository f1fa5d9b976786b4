using System.Collections.Generic;

namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// Difference of a parameter between two SIDs.
    /// </summary>
    public interface ISidDifference
    {
        string OriginalSidSpecification { get; }
        string OtherSidSpecfication { get; }
        List<string> Notes { get; }
        string ParameterName { get; }
    }
}
