/*
 * Extends ISidDocument with a comparison of settings groups against another SidDocument, reported
 * through a differences callback.
 */
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.SidAnalyzer
{
    public interface SidDocumentwSettingsGroups : ISidDocument
    {
        void CompareSettingsGroups(SidDocument otherSidDocument, ISidDifferencesCallback differencesCallback);
    }
}
