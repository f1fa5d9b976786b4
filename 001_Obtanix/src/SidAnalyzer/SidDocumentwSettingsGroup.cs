using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;


namespace Obtanix.SidAnalyzer
{
    /// <summary>
    /// SID Document with methods to access settings groups and securities of Sid parameters.
    /// </summary>
    public class SidDocumentwSettingsGroup : SidDocument, SidDocumentwSettingsGroups
    {
        /// <summary>
        /// Keyed by escaped parameter name; a parameter listed in several groups gets one entry per
        /// group, in the order the groups are enumerated.
        /// </summary>
        private Dictionary<string, List<string>> settingsGroups;
        /// <summary>
        /// Maps a derived (calculated) parameter to the non-derived parameter its expression names.
        /// Keys are derived parameters, values are bases.
        /// </summary>
        private Dictionary<ParameterDescriptor, ParameterDescriptor> baseParameter;
        /// <summary>
        /// Filled once at construction; parameters that never get an entry read back as Unknown.
        /// </summary>
        private Dictionary<ParameterDescriptor, ParameterDescriptorType> parameterDescriptorType;
        private const string noneSettingsGroupName = "No Groups";
        private const string defaultSettingsGroupName = "User Configuration";

        public SidDocumentwSettingsGroup(Stream inStream)
            : base(inStream)
        {
            // Both constructors must run this after the base class has loaded the descriptors,
            // since every lookup table is built from them.
            Initialize();

        }
        public SidDocumentwSettingsGroup(string sidFilePath)
            : base(sidFilePath)
        {
            Initialize();
        }

        /// <summary>
        /// Order matters: SelectParameterTypes calls HasCalculatedParameter, so the base-parameter
        /// map must be built first, or no parameter would be classed as BaseNumeric.
        /// </summary>
        private void Initialize()
        {
            settingsGroups = new Dictionary<string, List<string>>();
            SelectSettingsGroups();
            baseParameter = new Dictionary<ParameterDescriptor, ParameterDescriptor>();
            SelectBaseParameters();
            parameterDescriptorType = new Dictionary<ParameterDescriptor, ParameterDescriptorType>();
            SelectParameterTypes();
        }

        /// <summary>
        /// Returns the setting group list of given parameter. 
        /// Every settings parameter must have one or more settings group. If no setting group 
        /// is defined, the default settings group is returned.
        /// </summary>
        /// <param name="parameterDescriptor"></param>
        /// <returns></returns>
        public List<string> GetParameterSettingsGroups(ParameterDescriptor parameterDescriptor)
        {
            List<string> settingsGroupsForParameter;
            // Lookup is by escaped name, not by descriptor, so two descriptors sharing an escaped
            // name share one group list.
            if (!settingsGroups.TryGetValue(parameterDescriptor.Name.EscapedName, out settingsGroupsForParameter))
            {
                // A fresh list is built on each miss, so callers may change it without touching
                // the stored table; a hit returns the stored list itself.
                settingsGroupsForParameter = new List<string>();
                settingsGroupsForParameter.Add(defaultSettingsGroupName); // default in newere SID.
            }
            return settingsGroupsForParameter;
        }
        /// <summary>
        /// If the given parameter is a calculated setting provided by the SID the parameters returns
        /// the base settings parameter. Returns the given parameterDescriptor if no base parameter exists.
        /// </summary>
        /// <param name="parameterDescriptor"></param>
        /// <returns></returns>
        public ParameterDescriptor GetBaseParameterDescriptor(ParameterDescriptor parameterDescriptor)
        {
            ParameterDescriptor result;
            if (baseParameter.TryGetValue(parameterDescriptor, out result))
            {
                return result;
            }
            return parameterDescriptor;
        }
        /// <summary>
        /// Returns true, if the SID provides a calculated parameter for the given parameter.
        /// </summary>
        /// <param name="parameterDescriptor"></param>
        /// <returns></returns>
        public bool HasCalculatedParameter(ParameterDescriptor parameterDescriptor)
        {
            // ContainsValue is a linear scan over all derived parameters, so classifying every
            // parameter costs parameters times derived parameters.
            return baseParameter.ContainsValue(parameterDescriptor);
        }
        /// <summary>
        /// Return true, if the given parameter is a calculated parameter provided by the SID.
        /// </summary>
        /// <param name="parameterDescriptor"></param>
        /// <returns></returns>
        public bool HasBaseParameter(ParameterDescriptor parameterDescriptor)
        {
            return baseParameter.ContainsKey(parameterDescriptor);
        }

        /// <summary>
        /// Returns the kind of the parameter type.
        /// </summary>
        /// <param name="parameterDescriptor"></param>
        /// <returns></returns>
        public ParameterDescriptorType GetParameterDescriptorType(ParameterDescriptor parameterDescriptor)
        {
            ParameterDescriptorType result;
            if (parameterDescriptorType.TryGetValue(parameterDescriptor, out result))
            {
                return result;
            }
            return ParameterDescriptorType.Unknown;
        }

        /// <summary>
        /// Compares the setting groups of two SIDs. 
        /// Each setting of this SID that the other SID also has is reported when its settings
        /// groups differ, whatever their order.
        /// </summary>
        /// <param name="otherSidDocument">A SID document with settings groups.</param>
        /// <param name="differencesCallback"></param>
        public void CompareSettingsGroups(SidDocument otherSidDocument, ISidDifferencesCallbackExtended differencesCallback)
        {
            SidDocumentwSettingsGroup otherDocument = (SidDocumentwSettingsGroup)otherSidDocument;
            foreach (ParameterDescriptor parameterDescriptor in ParameterDescriptors.Values)
            {
                ParameterDescriptor otherParameterDescriptor = otherDocument.ParameterDescriptors[parameterDescriptor.Name] as ParameterDescriptor;
                if (parameterDescriptor.IsSetting && otherParameterDescriptor != null &&
                    !new HashSet<string>(GetParameterSettingsGroups(parameterDescriptor)).SetEquals(otherDocument.GetParameterSettingsGroups(otherParameterDescriptor)))
                {
                    differencesCallback.ParameterChanged(parameterDescriptor, otherParameterDescriptor,
                        new List<ParameterDifferenceTypeExtended> { ParameterDifferenceTypeExtended.SettingsGroup });
                }
            }
        }

        /// <summary>
        /// Compares the setting groups of two SIDs. 
        /// Only an extended callback can receive a settings-group difference; a plain callback is
        /// told nothing.
        /// </summary>
        /// <param name="otherSidDocument"></param>
        /// <param name="differencesCallback"></param>
        public void CompareSettingsGroups(SidDocument otherSidDocument, ISidDifferencesCallback differencesCallback)
        {
            if (differencesCallback is ISidDifferencesCallbackExtended extendedCallback)
            {
                CompareSettingsGroups(otherSidDocument, extendedCallback);
            }
        }

        /// <summary>
        /// Classifies all parameters.
        /// </summary>
        /// <param name="differencesCallback"></param>
        public void SelectSettings(ISidDifferencesCallbackExtended differencesCallback)
        {
            // Every parameter is reported with the same one-item list holding only RangeToCheck;
            // the same list instance is passed on each call.
            List<ParameterDifferenceTypeExtended> noDifferences =
                new List<ParameterDifferenceTypeExtended> { ParameterDifferenceTypeExtended.RangeToCheck };
            // Entries are read through the non-generic IDictionary, so each value is cast; a value
            // that is not a ParameterDescriptor throws InvalidCastException.
            foreach (DictionaryEntry parameterDescriptorEntry in ParameterDescriptors)
            {
                ParameterDescriptor currentParameterDescriptor = (ParameterDescriptor)parameterDescriptorEntry.Value;
                differencesCallback.ClassifySettings(currentParameterDescriptor, noDifferences);
            }
        }

        #region Private methods

        private void SelectSettingsGroups()
        {
            foreach (GroupDescriptor groupDescriptor in GroupDescriptors.Values)
            {
                foreach (ParameterName parameterName in groupDescriptor.ParameterNames)
                {
                    List<string> settingGroups;
                    if (!settingsGroups.TryGetValue(parameterName.EscapedName, out settingGroups))
                    {
                        settingsGroups[parameterName.EscapedName] = new List<string>();
                    }
                    // The group's ToString text is the stored group name, so the name shown
                    // depends on that override.
                    settingsGroups[parameterName.EscapedName].Add(groupDescriptor.ToString());
                }
            }
        }

        /// <summary>
        /// Nested loop over all descriptors: for n parameters this is up to n squared comparisons.
        /// Only the first non-derived match is kept, because of the break.
        /// </summary>
        private void SelectBaseParameters()
        {
            foreach (ParameterDescriptor parameterDescriptor in ParameterDescriptors.Values)
            {
                if (parameterDescriptor.IsDerived)
                {
                    foreach (ParameterDescriptor baseParameterDescriptor in ParameterDescriptors.Values)
                    {
                        if (!baseParameterDescriptor.IsDerived)
                        {
                            // A derived parameter with no expression, or an expression with no
                            // parameter name, gets no base and maps to itself in
                            // GetBaseParameterDescriptor.
                            if (parameterDescriptor.ExpressionDescriptor != null && parameterDescriptor.ExpressionDescriptor.ParameterName != null &&
                                parameterDescriptor.ExpressionDescriptor.ParameterName.EscapedName == baseParameterDescriptor.Name.EscapedName)
                            {
                                baseParameter[parameterDescriptor] = baseParameterDescriptor;
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Classification of the type of a parameter.
        private void SelectParameterTypes()
        {
            foreach (ParameterDescriptor parameterDescriptor in ParameterDescriptors.Values)
            {
                // ignore parameters which are not settings, or are not configuration corrections like volume, position, acceleration ...
                if ((parameterDescriptor != null && !parameterDescriptor.IsSetting) || (
                    (parameterDescriptor as StructureFieldParameterDescriptor) != null && !(parameterDescriptor as StructureFieldParameterDescriptor).IsSetting))
                {
                    parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.Other;
                    continue;
                }
                // base parameter of a calculated parameter
                if (HasCalculatedParameter(parameterDescriptor))
                {
                    parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.BaseNumeric;
                    continue;
                }
                if (parameterDescriptor.IsDerived)
                {
                    // ignore IsBitField
                    if (!(parameterDescriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor))
                    {
                        // calculated parameter
                        if (parameterDescriptor.IsDerived)
                        {
                            parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.CalculatedNumeric;
                            continue;
                        }
                    }
                    continue;
                }
                if (parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor)
                {
                    parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.Enumeration;
                    continue;
                }
                if (parameterDescriptor.DataTypeDescriptor is BitFieldsDescriptor)
                {
                    parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.BitField;
                    continue;
                }
                if (parameterDescriptor.DataTypeDescriptor is StringDescriptor)
                {
                    parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.String;
                    continue;
                }
                // must have a minimum or maximum
                if (parameterDescriptor.Minimum != null || parameterDescriptor.Maximum != null)
                {
                    parameterDescriptorType[parameterDescriptor] = ParameterDescriptorType.NotCalculatedNumeric;
                    continue;
                }
            }
        }


        #endregion
    }
}
