/*
 * Builds the conversion check for one target parameter by looking up its descriptor type in a
 * table of actions that the constructor fills. Create stores the descriptor and its settings
 * groups in fields, then runs the action for the type. Each action builds a check from those
 * fields and leaves it in the difference field, which Create returns. The fields are shared by all
 * calls, so each Create overwrites the previous parameter's state.
 */
namespace Obtanix.SidAnalyzer
{
    using System;
    using System.Collections.Generic;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.SidParameterMapper;

    /// <summary>
    /// Factory producing parameter differences.
    /// </summary>
    public class ParameterCheckFactory
    {
        private SidDocumentwSettingsGroup targetSidDoc;
        private string specification;
        private ParameterDescriptor parameterDescriptor;
        private ParameterDescriptorType parameterDescriptorType;
        /// <summary>
        /// One action for each handled descriptor type: CalculatedNumeric, NotCalculatedNumeric,
        /// Enumeration, BitField and String.
        /// </summary>
        private Dictionary<ParameterDescriptorType, Action> parameterDescriptorTypeActions;
        private List<string> settingsGroupsOfParameter;
        private ISidDifference difference;

        public ParameterCheckFactory(SidDocumentwSettingsGroup _targetSidDoc)
        {
            targetSidDoc = _targetSidDoc;
            // Every check gets the target document's specification as its other specification.
            specification = targetSidDoc.Specification;
            parameterDescriptorTypeActions = new Dictionary<ParameterDescriptorType, Action>();
            InitializeTypeActions();
        }

        private void InitializeTypeActions()
        {
            parameterDescriptorTypeActions[ParameterDescriptorType.CalculatedNumeric]
                = new Action(
                () =>
                {
                    difference = CreateCalculatedParameterCheck();
                });
            parameterDescriptorTypeActions[ParameterDescriptorType.NotCalculatedNumeric]
                = new Action(
                () =>
                {
                    difference = new NotCalculatedParameterCheck(specification, parameterDescriptor, settingsGroupsOfParameter);
                });
            parameterDescriptorTypeActions[ParameterDescriptorType.Enumeration]
                = new Action(
                () =>
                {
                    difference = new EnumeratedParameterCheck(specification, parameterDescriptor, settingsGroupsOfParameter);
                });
            parameterDescriptorTypeActions[ParameterDescriptorType.BitField]
                = new Action(
                () =>
                {
                    difference = new BitFieldParameterCheck(specification, parameterDescriptor, settingsGroupsOfParameter);
                });
            parameterDescriptorTypeActions[ParameterDescriptorType.String]
                = new Action(
                () =>
                {
                    difference = new StringParameterCheck(specification, parameterDescriptor, settingsGroupsOfParameter);
                });
        }

        /// <summary>
        /// A calculated parameter gets a NotCalculatedParameterCheck for its base parameter, built
        /// with the base parameter's own settings groups. That check is wrapped together with the
        /// calculated descriptor and its settings groups.
        /// </summary>
        private ISidDifference CreateCalculatedParameterCheck()
        {
            var baseParameterDescriptor = targetSidDoc.GetBaseParameterDescriptor(parameterDescriptor);
            var baseSettingsGroupsDescriptors = targetSidDoc.GetParameterSettingsGroups(baseParameterDescriptor);
            var notCalcParamCheck = new NotCalculatedParameterCheck(specification, baseParameterDescriptor, baseSettingsGroupsDescriptors);
            return new CalculatedParameterCheck(specification, parameterDescriptor, notCalcParamCheck, settingsGroupsOfParameter);
        }

        public ISidDifference Create(ParameterDescriptor _parameterDescriptor)
        {
            parameterDescriptor = _parameterDescriptor;
            // These fields must be set before the action runs, because the action reads them
            // instead of taking arguments.
            settingsGroupsOfParameter = targetSidDoc.GetParameterSettingsGroups(parameterDescriptor);
            parameterDescriptorType = targetSidDoc.GetParameterDescriptorType(parameterDescriptor);
            // A type with no action makes the dictionary indexer throw KeyNotFoundException.
            parameterDescriptorTypeActions[parameterDescriptorType]();
            return difference;
        }
    }
}
