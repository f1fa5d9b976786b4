/*
 * Builds the parameter entries for a structure-typed device item from a StructureItem element. It
 * makes one descriptor for the whole item, typed as the structure or as an array of it, and one
 * StructureFieldParameterDescriptor for each field of each element. The item descriptor goes into
 * structureParameterDescriptors and the field descriptors into parameterDescriptors, all sharing
 * the item's handle, access and hidden flag. An optional initial value is split into elements and
 * checked against the structure before any entry is added, and each field entry receives its own
 * part of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device item whose type is a structure, or an array of Size structures, defined by a
    /// StructureItem element:
    /// <code>&lt;StructureItem Name="Origin" Structure="Point" Handle="40" Access="ReadWrite" Size="2"&gt;&lt;InitialValue&gt;1 2.5 3 4.5&lt;/InitialValue&gt;&lt;/StructureItem&gt;</code>
    /// Each field also becomes a StructureFieldParameterDescriptor in the parameter table, named
    /// "Item.Field" ("Item.Index.Field" for an array).
    /// </summary>
    [Serializable]
    public class StructureParameterDescriptor : ParameterDescriptor
    {
        private StructureParameterDescriptor(string name, CommunicationProperties communicationProperties, AccessType access, bool isHidden, IDataTypeDescriptor dataTypeDescriptor, TextValue initialValue)
            : base(name, communicationProperties, null, access, isHidden, dataTypeDescriptor, null, null, initialValue)
        {
        }

        /// <summary>
        /// Parses a StructureItem element. The structure it names must be defined before it, under
        /// the same namespace prefix or at the top level.
        /// </summary>
        public static StructureParameterDescriptor Parse(XmlNode structureItemNode, Dictionary<ParameterName, StructureParameterDescriptor> structureParameterDescriptors, Dictionary<string, StructureDescriptor> structureDescriptors, IDictionary parameterDescriptors, string namePrefix)
        {
            string name = null;
            string structureName = null;
            CommunicationProperties communicationProperties = null;
            // An item without an Access attribute is read-only. A field's own Access can narrow
            // this, since a field descriptor is a setting only when both allow it, but it cannot
            // widen it.
            AccessType access = AccessType.ReadOnly;
            bool isHidden = false;
            // 0 means a single structure; a positive Size makes the item an array of that many
            // structures.
            int size = 0;
            string initialValueText = null;

            foreach (XmlNode attribute in structureItemNode.Attributes)
            {
                switch (attribute.Name)
                {
                    case "Name":
                        name = namePrefix + XmlConvert.DecodeName(attribute.Value).Replace(".", "..");
                        break;
                    case "Structure":
                        structureName = attribute.Value;
                        break;
                    case "Handle":
                        // Only the handle is set; the two other communication properties stay
                        // null.
                        communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(attribute.Value), null, null);
                        break;
                    case "Access":
                        access = AccessTypeFunctions.Parse(attribute, string.Format("Structure Item ({0})", name), out isHidden);
                        break;
                    case "Size":
                        size = XmlConvert.ToInt32(attribute.Value);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Structure Item ({1}) in SID file.", attribute.Name, name), "SID Parser");
                        break;
                }
            }
            foreach (XmlNode childNode in structureItemNode.ChildNodes)
            {
                if (childNode.Name.Equals("InitialValue"))
                {
                    initialValueText = childNode.InnerText;
                }
            }

            StructureDescriptor structure;
            // The name and handle are required. The structure is looked up first under the item's
            // prefix and then at the top level. The fallback uses an empty string because a
            // missing Structure attribute would otherwise pass a null key, which
            // Dictionary.TryGetValue rejects with an exception.
            if (name == null || communicationProperties == null ||
                !(structureDescriptors.TryGetValue(namePrefix + structureName, out structure) || structureDescriptors.TryGetValue(structureName ?? string.Empty, out structure)))
            {
                throw new XmlException(string.Format("Invalid Structure Item ({0}) in SID file.", name));
            }

            ArrayDescriptor array = size > 0 ? new ArrayDescriptor(structure, size) : null;
            TextValue[] elementValues = null;
            TextValue initialValue = null;
            if (initialValueText != null)
            {
                initialValue = TextValue.FromSpaceDelimited(initialValueText);
                elementValues = array != null ? array.ExtractValues(initialValue) : new[] { initialValue };
                // The element count must be Math.Max(size, 1): one for a plain item and Size for
                // an array. Size="2" therefore needs exactly two element values, each of which the
                // structure can parse.
                if (elementValues.Length != Math.Max(size, 1) || !Array.TrueForAll(elementValues, structure.CanParse))
                {
                    throw new XmlException(string.Format("Invalid initial value in Structure Item ({0}) in SID file.", name));
                }
            }

            // The cast gives both operands of ?? a common type, so the array descriptor is used
            // when there is one and the structure otherwise.
            var descriptor = new StructureParameterDescriptor(name, communicationProperties, access, isHidden,
                (IDataTypeDescriptor)array ?? structure, initialValue);
            structureParameterDescriptors.Add(descriptor.Name, descriptor);

            // A plain item runs this loop once under its own name, and an array runs it Size
            // times. With Size="2", a field X of item Origin becomes "Origin.0.X" and
            // "Origin.1.X".
            for (int index = 0; index < Math.Max(size, 1); index++)
            {
                string elementName = array != null ? name + "." + index : name;
                for (int fieldIndex = 0; fieldIndex < structure.Fields.Count; fieldIndex++)
                {
                    StructureDescriptor.Field field = structure.Fields[fieldIndex];
                    // Each field descriptor receives the same CommunicationProperties object as
                    // the item. Its initial value is that field's element within the current
                    // structure element, or null when the item has no InitialValue.
                    var fieldDescriptor = new StructureFieldParameterDescriptor(elementName + "." + ParameterName.EscapeName(field.Name),
                        communicationProperties, access, isHidden, field, elementValues == null ? null : elementValues[index][fieldIndex]);
                    parameterDescriptors.Add(fieldDescriptor.Name, fieldDescriptor);
                }
            }
            return descriptor;
        }
    }
}
