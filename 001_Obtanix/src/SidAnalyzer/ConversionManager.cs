/*
 * Converts source settings into the settings of a target SID by pairing each setting of that SID
 * with a conversion check and the map's rules for it. ConvertParameters loads the map and the SID
 * from the folder of this assembly and creates the check factory. It then passes itself as the
 * callback to SelectSettings. ClassifySettings adds a check for each supported descriptor type, so
 * it needs _targetSidDocument and _parameterCheckFactory set before that call. Each check converts
 * with its base parameter's map elements for the dialect. SpecialConversionManager then works over
 * the same checks, and only afterwards are messages written to EditSettings and copied out.
 */
namespace Obtanix.SidAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.SidParameterMapper;

    /// <summary>
    /// Converts the source settings into the target SID's settings. The target SID and its map
    /// (the SID file name with the extension ".map") lie in the folder of this library.
    /// </summary>
    public class ConversionManager : ISidDifferencesCallbackExtended
    {
        private readonly ConverterData _converterData;
        private readonly ISettingsAccess2 _settingsAccess;
        private readonly Obtanix.SettingsConversion.IUserMessages _userMessages;
        /// <summary>
        /// Filled only by ClassifySettings; every entry is read back as a ParameterConversion in
        /// ConvertParameters, so an entry of another type would throw InvalidCastException there.
        /// </summary>
        private readonly List<ISidDifference> _differences = new List<ISidDifference>();
        private SidDocumentwSettingsGroup _targetSidDocument;
        private ParameterCheckFactory _parameterCheckFactory;

        public ConversionManager(ConverterData converterData, ISettingsAccess2 settingsAccess, Obtanix.SettingsConversion.IUserMessages userMessages)
        {
            _converterData = converterData;
            _settingsAccess = settingsAccess;
            _userMessages = userMessages;
        }

        public void ConvertParameters()
        {
            string folder = Path.GetDirectoryName(typeof(ConversionManager).Assembly.Location);
            // The map shares the SID's file name with the extension replaced, e.g. "Target.sid"
            // gives "Target.map"; File.OpenRead in Load throws when that file is absent, before
            // the SID is opened.
            SettingsConversionMap map = SettingsConversionMap.Load(Path.Combine(folder, Path.ChangeExtension(_converterData.SidFileName, ".map")));
            var messages = new ConversionMessages();

            // The using disposes the SID when the loop ends, so every step that needs the document
            // has to happen inside this block.
            using (_targetSidDocument = new SidDocumentwSettingsGroup(Path.Combine(folder, _converterData.SidFileName)))
            {
                _parameterCheckFactory = new ParameterCheckFactory(_targetSidDocument);
                _targetSidDocument.SelectSettings(this);

                foreach (ParameterConversion check in _differences)
                {
                    // A calculated parameter is converted through its base, so the base's map
                    // elements apply; any other parameter is its own base.
                    string mapParameterName = _targetSidDocument.GetBaseParameterDescriptor(check.ParameterDescriptor).Name.EscapedName;
                    // GetConversionElements returns null when the dialect has no group or the name
                    // has no elements, and Convert receives that null.
                    check.Convert(_settingsAccess, messages, _converterData, map.GetConversionElements(_converterData.Dialect, mapParameterName));
                }
            }

            // Runs after every per-parameter conversion, over the same checks and map.
            new SpecialConversionManager(_converterData, _differences, map, _settingsAccess, _userMessages).Process();
            messages.UpdateMessages(_converterData.EditSettings);
            messages.Copy(_userMessages);
        }

        /// <summary>
        /// Makes a check for each parameter of a kind the factory handles.
        /// </summary>
        public void ClassifySettings(IParameterDescriptor referenceParameterDescriptor, IEnumerable<ParameterDifferenceTypeExtended> differences)
        {
            // The cast throws InvalidCastException for a descriptor of any other implementation.
            var parameterDescriptor = (ParameterDescriptor)referenceParameterDescriptor;
            // Descriptor types not listed get no check, so the loop in ConvertParameters never
            // converts them.
            switch (_targetSidDocument.GetParameterDescriptorType(parameterDescriptor))
            {
                case ParameterDescriptorType.CalculatedNumeric:
                case ParameterDescriptorType.NotCalculatedNumeric:
                case ParameterDescriptorType.Enumeration:
                case ParameterDescriptorType.BitField:
                case ParameterDescriptorType.String:
                    _differences.Add(_parameterCheckFactory.Create(parameterDescriptor));
                    break;
            }
        }

        public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceTypeExtended> differences)
        {
            throw new NotImplementedException();
        }

        public void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences)
        {
            throw new NotImplementedException();
        }

        public void ParameterRemoved(IParameterDescriptor otherParameterDescriptor)
        {
            throw new NotImplementedException();
        }

        public void ParameterAdded(IParameterDescriptor referenceParameterDescriptor)
        {
            throw new NotImplementedException();
        }
    }
}
