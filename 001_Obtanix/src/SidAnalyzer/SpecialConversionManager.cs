/*
 * Holds the inputs of a special settings conversion, all passed once through the constructor:
 * converter data, the SID differences, the conversion map, settings access and a message sink.
 * Process checks in debug builds only that a map document was supplied.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;
using Obtanix.SidParameterMapper;
using Obtanix.SettingsConversion;

namespace Obtanix.SidAnalyzer
{
    class SpecialConversionManager
    {
        private ConverterData _converterData;
        private List<ISidDifference> _differences;
        private SettingsConversionMap _mapDocument;
        private ISettingsAccess2 _settingsAccess;
        /// <summary>
        /// Qualified because both Obtanix.Sid and Obtanix.SettingsConversion are imported and each
        /// declares an IUserMessages.
        /// </summary>
        private Obtanix.SettingsConversion.IUserMessages _userMessages;

        public SpecialConversionManager(ConverterData converterData, List<ISidDifference> differences, SettingsConversionMap mapDocument, ISettingsAccess2 settingsAccess, Obtanix.SettingsConversion.IUserMessages userMessages)
        {
            _converterData = converterData;
            _differences = differences;
            _mapDocument = mapDocument;
            _settingsAccess = settingsAccess;
            _userMessages = userMessages;
        }

        public void Process()
        {
            Debug.Assert(_mapDocument != null);

        }
    }
}
