using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// One field of a structure item, as a parameter of its own. It shares the item's
    /// communication properties and access, and is a setting only when the item is one and the
    /// field may be set.
    /// </summary>
    [Serializable]
    public class StructureFieldParameterDescriptor : ParameterDescriptor
    {
        private readonly bool _fieldIsSetting;

        public StructureFieldParameterDescriptor(string name, CommunicationProperties communicationProperties, AccessType access, bool isHidden, StructureDescriptor.Field field, TextValue initialValue)
            : base(name, communicationProperties, null, access, isHidden, field.DataTypeDescriptor, field.Minimum, field.Maximum, initialValue)
        {
            _fieldIsSetting = field.IsSetting;
        }

        public new bool IsSetting
        {
            get { return base.IsSetting && _fieldIsSetting; }
        }
    }
}
