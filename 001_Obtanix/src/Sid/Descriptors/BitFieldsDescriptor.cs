/*
 * An integer data type made of named bit fields, one `BitFieldDescriptor` per child element, kept
 * in document order. `Parse` reads the type's size and signedness and then builds every field. The
 * type's signedness is passed down to each field, where boolean fields use it. `GetValue` packs
 * the separate field values back into one integer. `CreateParameterDescriptors` expands one
 * parameter into a parameter per field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitFieldsDescriptor : IntegerDescriptor
    {
        private List<BitFieldDescriptor> _bitFieldDescriptors;

        public static BitFieldsDescriptor Parse(XmlNode dataTypeNode, IDictionary enumerationDescriptors)
        {
            int size = 0;
            // Only boolean fields use this value. Integer and enumerated fields have their own
            // IsSigned.
            bool isSigned = true; // Default
            foreach (XmlNode currentNode in dataTypeNode.Attributes)
            {
                if (currentNode.Name.Equals("Size"))
                {
                    size = XmlConvert.ToInt32(currentNode.Value);
                }
                else if (currentNode.Name.Equals("IsSigned"))
                {
                    isSigned = Boolean.Parse(currentNode.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in BitField definition.", "SID Parser");
                }
            }
            // A missing Size leaves 0 and is refused, as is a negative one.
            if (size <= 0)
            {
                throw new System.Xml.XmlException("Unsupported BitField size");
            }
            return new BitFieldsDescriptor(size, isSigned, dataTypeNode.ChildNodes, enumerationDescriptors);
        }

        BitFieldsDescriptor(int size, bool isSigned, XmlNodeList fieldNodes, IDictionary enumerationDescriptors) : base(size, isSigned)
        {
            _bitFieldDescriptors = new List<BitFieldDescriptor>();
            foreach (XmlNode currentNode in fieldNodes)
            {
                // Comments and text among the fields have no attributes and define no field.
                if (currentNode.NodeType != XmlNodeType.Element) continue;
                _bitFieldDescriptors.Add(new BitFieldDescriptor(currentNode, enumerationDescriptors, isSigned));
            }
        }

        protected BitFieldsDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _bitFieldDescriptors = (List<BitFieldDescriptor>)info.GetValue("_bitFieldDescriptors", typeof(List<BitFieldDescriptor>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitFieldDescriptors", _bitFieldDescriptors);
        }

        public int FieldsCount
        {
            get { return _bitFieldDescriptors.Count; }
        }

        public BitFieldDescriptor[] GetFields()
        {
            // A new array is returned each time, but the `BitFieldDescriptor` objects in it are
            // the same ones.
            return _bitFieldDescriptors.ToArray();
        }

        /// <summary>
        /// Field values are read from consecutive indexes starting at `valueIndex`, one per field
        /// in order. Each value is merged into an accumulator that starts at "0". For example, a
        /// 2-bit field at position 0 holding 1 and a 3-bit field at position 2 holding 5 give 1 |
        /// (5 &lt;&lt; 2) = 21. If fields overlap, the later field's bits win.
        /// </summary>
        public TextValue GetValue(TextValue value, int valueIndex)
        {
            TextValue temp = new TextValue("0");
            for (int fieldIndex = 0; fieldIndex < _bitFieldDescriptors.Count; ++fieldIndex)
            {
                temp = _bitFieldDescriptors[fieldIndex].DataTypeDescriptor.InsertFieldValue(value[valueIndex + fieldIndex], temp);
            }
            return temp;
        }

        public void CreateParameterDescriptors(string namePrefix, AccessType access, bool isHidden, TextValue baseInitialValue, int readSecurityLevel, int writeSecurityLevel, uint nonVolatileGroupNumber, List<ParameterDescriptor> parameterDescriptors)
        {
            foreach (BitFieldDescriptor currentBit in _bitFieldDescriptors)
            {
                // One parameter is appended per field, in declaration order, onto the caller's
                // list.
                parameterDescriptors.Add(currentBit.CreateParameterDescriptor(namePrefix, access, isHidden, baseInitialValue, readSecurityLevel, writeSecurityLevel, nonVolatileGroupNumber));
            }
        }
    }
}
