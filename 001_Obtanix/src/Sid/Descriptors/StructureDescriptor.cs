/*
 * Describes a composite data type whose value is a list of elements, one per field, each handled
 * by that field's own data type descriptor. Parse builds it from a Structure element: it parses
 * each Field's data type with a DataTypeParser, then the field's Minimum and Maximum limits. It
 * then registers the structure in the shared dictionary where StructureParameterDescriptor looks
 * structures up. Validation, byte count, writing and reading all walk the field list by index, so
 * the list order is the stream order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A data type made of named fields in a fixed order, defined by a Structure element:
    /// <code>&lt;Structure Name="Point"&gt;&lt;Field Name="X"&gt;&lt;Integer Size="16"/&gt;&lt;Minimum&gt;0&lt;/Minimum&gt;&lt;/Field&gt;...&lt;/Structure&gt;</code>
    /// A value holds one element per field, in field order; an array of structures holds the
    /// fields of each element in turn.
    /// </summary>
    [Serializable]
    public class StructureDescriptor : IDataTypeDescriptor
    {
        /// <summary>
        /// One field: its data type, its limits, and whether it may be set (Access="ReadWrite",
        /// the default).
        /// </summary>
        [Serializable]
        public class Field
        {
            public string Name { get; set; }
            public IDataTypeDescriptor DataTypeDescriptor { get; set; }
            public RangeLimitDescriptor Minimum { get; set; }
            public RangeLimitDescriptor Maximum { get; set; }
            public bool IsSetting { get; set; }

            /// <summary>
            /// Compares every property with the static Equals, so a null descriptor or limit counts
            /// as equal only to null.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as Field;
                return other != null && Name == other.Name && IsSetting == other.IsSetting &&
                       Equals(DataTypeDescriptor, other.DataTypeDescriptor) &&
                       Equals(Minimum, other.Minimum) && Equals(Maximum, other.Maximum);
            }

            /// <summary>
            /// Only the name feeds the hash. Equal fields have equal names, so this stays
            /// consistent with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return Name.GetHashCode();
            }
        }

        private readonly string _name;
        private readonly List<Field> _fields = new List<Field>();

        private StructureDescriptor(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Parses a Structure element and adds it to structureDescriptors under its prefixed name.
        /// </summary>
        public static StructureDescriptor Parse(XmlNode structureNode, string schemaVersion, Dictionary<string, StructureDescriptor> structureDescriptors, IDictionary enumerationDescriptors, string namePrefix)
        {
            XmlNode nameNode = structureNode.Attributes["Name"];
            if (nameNode == null)
            {
                throw new XmlException("Missing name attribute in Structure definition.");
            }
            // The prefix is prepended and each dot in the declared name is doubled, so a declared
            // name "A.B" is registered as the prefix followed by "A..B".
            var structure = new StructureDescriptor(namePrefix + XmlConvert.DecodeName(nameNode.Value).Replace(".", ".."));
            var dataTypeParser = new DataTypeParser(schemaVersion, enumerationDescriptors);

            foreach (XmlNode fieldNode in structureNode.ChildNodes)
            {
                // Child elements other than Field are traced and skipped rather than rejected.
                if (!fieldNode.Name.Equals("Field"))
                {
                    Trace.WriteLine(string.Format("Unsupported element ({0}) found in Structure ({1}) in SID file.", fieldNode.Name, structure._name), "SID Parser");
                    continue;
                }
                // A field is a setting unless an Access attribute says otherwise. The hidden flag
                // that the access parser reports is discarded here.
                var field = new Field { IsSetting = true };
                foreach (XmlNode attribute in fieldNode.Attributes)
                {
                    if (attribute.Name.Equals("Name"))
                    {
                        field.Name = XmlConvert.DecodeName(attribute.Value);
                    }
                    else if (attribute.Name.Equals("Access"))
                    {
                        bool accessHidden;
                        // Any access type other than ReadWrite, including ReadOnly, makes the
                        // field not a setting.
                        field.IsSetting = AccessTypeFunctions.Parse(attribute, "Structure (" + structure._name + ")", out accessHidden) == AccessType.ReadWrite;
                    }
                }
                // The data type must be the Field's first child node. A Field with no children, or
                // without a Name attribute, fails the check below and throws XmlException.
                field.DataTypeDescriptor = fieldNode.FirstChild == null ? null : dataTypeParser.ParseDataType(fieldNode.FirstChild);
                if (field.Name == null || field.DataTypeDescriptor == null)
                {
                    throw new XmlException(string.Format("Invalid Field in Structure ({0}) in SID file.", structure._name));
                }
                // Limits are parsed only after the data type, because RangeLimitDescriptor.Parse
                // takes the field's descriptor. The data type node is passed over because it is
                // neither Minimum nor Maximum, and a repeated Minimum or Maximum keeps the last
                // one.
                foreach (XmlNode limitNode in fieldNode.ChildNodes)
                {
                    if (limitNode.Name.Equals("Minimum"))
                    {
                        field.Minimum = RangeLimitDescriptor.Parse(limitNode, field.Name, field.DataTypeDescriptor);
                    }
                    else if (limitNode.Name.Equals("Maximum"))
                    {
                        field.Maximum = RangeLimitDescriptor.Parse(limitNode, field.Name, field.DataTypeDescriptor);
                    }
                }
                structure._fields.Add(field);
            }

            // Registration comes after every field has parsed, so a structure that throws is never
            // added. Dictionary.Add throws ArgumentException if the same prefixed name is already
            // registered.
            structureDescriptors.Add(structure._name, structure);
            return structure;
        }

        /// <summary>
        /// The fields in their order.
        /// </summary>
        public List<Field> Fields
        {
            get { return _fields; }
        }

        public int ByteCount
        {
            // Sum of the field sizes: fields of 2 and 4 bytes give 6.
            get { return _fields.Sum(structureField => structureField.DataTypeDescriptor.ByteCount); }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return null;
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }

        /// <summary>
        /// True for one element per field, each of which its field's type can parse.
        /// </summary>
        public bool CanParse(TextValue inputValue)
        {
            // The count must match exactly, so for a two-field structure a value of one or three
            // elements fails before any field is checked.
            if (inputValue.ElementCount != _fields.Count)
            {
                return false;
            }
            for (int i = 0; i < _fields.Count; i++)
            {
                if (!_fields[i].DataTypeDescriptor.CanParse(inputValue[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the element count is checked, not the contents, so any value with no more elements
        /// than there are fields passes.
        /// </summary>
        public bool IsPartialInputValid(TextValue inputValue)
        {
            return inputValue.ElementCount <= _fields.Count;
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return false;
        }

        /// <summary>
        /// Writes one structure: an element a field, with the type of that field, in field order.
        /// </summary>
        public void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // No validation happens here. The value must hold at least one element per field, and
            // elements past the last field are not written.
            for (int i = 0; i < _fields.Count; i++)
            {
                _fields[i].DataTypeDescriptor.WriteValueToStream(value[i], dataStream);
            }
        }

        public TextValue ReadValueFromStream(DataStream dataStream)
        {
            // ToArray runs the reads at once and in field order, so each field takes its bytes
            // from the stream before the next field reads.
            return new TextValue(_fields.Select(field => field.DataTypeDescriptor.ReadValueFromStream(dataStream)).ToArray());
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            throw new NotImplementedException("Can't compare Structure values");
        }

        public TextValue CreateValue(string value)
        {
            // Throws ArgumentException unless the split value passes CanParse, so a value made
            // here has one valid element per field.
            var createdValue = TextValue.FromSpaceDelimited(value);
            if (!CanParse(createdValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return createdValue;
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public override string ToString()
        {
            return _name;
        }

        public override bool Equals(object obj)
        {
            var other = obj as StructureDescriptor;
            // SequenceEqual applies Field.Equals element by element, so the same fields in a
            // different order make two structures unequal.
            return other != null && _name == other._name && _fields.SequenceEqual(other._fields);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.GetHashCode();
        }
    }
}
