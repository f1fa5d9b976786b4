/*
 * Maps a data type XML element to an IDataTypeDescriptor by its element name, reading each type's
 * attributes with defaults. Enumerated types are resolved against the enumeration dictionary given
 * to the constructor. Array element types are parsed by a new parser with the same schema version
 * and enumerations. Unknown attributes and child elements are traced and skipped, while an unknown
 * type name or a missing enumeration gives null. Any exception raised while parsing is rethrown as
 * an XmlException that keeps only the original message.
 */
namespace Obtanix.Sid
{
	using System.Collections;
	using System.Xml;
    using System;
	using Obtanix.Sid.Descriptors;
	using System.Diagnostics;

    public class DataTypeParser
	{
		private readonly IDictionary _enumerationDescriptors;
        private string _schemaVersion;

		public DataTypeParser(string schemaVersion, IDictionary enumerationDescriptors)
		{
			this._enumerationDescriptors = enumerationDescriptors;
            this._schemaVersion = schemaVersion;
		}

		/// <summary>
		/// Parses with no expression. ParseArray uses this for element types.
		/// </summary>
		public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode)
		{
			return ParseDataType(dataTypeNode, null);
		}

		public IDataTypeDescriptor ParseDataType(XmlNode dataTypeNode, ExpressionDescriptor expression)
		{
            try
            {
                // Integer and EnumeratedInteger share one parser. The result is enumerated only if
                // an Enumeration attribute is present, whichever of the two names the element
                // uses.
                switch (dataTypeNode.Name)
                {
                    case "Integer":
                    case "EnumeratedInteger":
                        return this.ParseInteger(dataTypeNode);
                    case "Boolean":
                        return this.ParseBoolean(dataTypeNode);
                    case "Float":
                        return this.ParseFloat(dataTypeNode);
                    case "FixedReal":
                        return this.ParseFixedReal(dataTypeNode);
                    case "BitVector":
                        return this.ParseBitVector(dataTypeNode);
                    case "Array":
                        return this.ParseArray(dataTypeNode, expression);
                    case "BitFields":
                        return BitFieldsDescriptor.Parse(dataTypeNode, this._enumerationDescriptors);
                    case "String":
                        return new StringDescriptor(dataTypeNode);
                    case "WGTime":
                        return new WgTimeDescriptor(dataTypeNode);
                    case "Timer":
                        return new TimerDescriptor(dataTypeNode);
                    case "MultiParamArray":
                        return this.ParseMultiParamArray(dataTypeNode, expression);
                }
                // An unknown name gives null, not an exception.
                return null;
            }
            catch (Exception e)
            {
                // Only the message is kept; the original exception type and stack trace are lost.
                throw new XmlException(e.Message);
            }
		}


		private IDataTypeDescriptor ParseInteger(XmlNode dataTypeNode)
		{
			// These defaults apply when an attribute is absent: size 0, signed, and maximum
			// percentage change 10.
			int size = 0;
			bool isSigned = true;
			string enumeration = string.Empty;
			bool enumerationElementFound = false;
            uint maxPctChange = 10;

			foreach (XmlNode node in dataTypeNode.Attributes)
			{
				if (node.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(node.Value);
				}
				else if (node.Name.Equals("IsSigned"))
				{
					// bool.Parse accepts only "true" or "false" in any letter case, so a value
					// such as "1" throws here and is rethrown as an XmlException.
					isSigned = bool.Parse(node.Value);
				}
				else if (node.Name.Equals("Enumeration"))
				{
					enumeration = node.Value;
					enumerationElementFound = true;
				}
                else if (node.Name.Equals("MaximumPercentageChange"))
                {
                    maxPctChange = XmlConvert.ToUInt32(node.Value);
                }
        		else
				{
					Trace.WriteLine("Unexpected attribute in Integer definition.", "SID Parser");
				}
			}

            if (enumerationElementFound)
            {
                if (this._enumerationDescriptors.Contains(enumeration))
                {
                    // The maximum percentage change is not passed to enumerated integers.
                    return new EnumeratedIntegerDescriptor(size, (EnumerationDescriptor)this._enumerationDescriptors[enumeration], isSigned);
                }
                else
                {
                    // A named enumeration that is not in the dictionary is traced and gives null.
                    Trace.WriteLine(string.Format("Cannot find Enumeration ({0}) in SID file.", enumeration), "SID Parser");
                    return null;
                }
            }
            else
            {
                return new IntegerDescriptor(size, isSigned, maxPctChange);
            }
		}

		private IDataTypeDescriptor ParseFloat(XmlNode dataTypeNode)
		{
			FloatDescriptor.PrecisionEnum precision = FloatDescriptor.PrecisionEnum.Single;
            uint maxPctChange = 10;

			foreach (XmlNode node in dataTypeNode.Attributes)
			{
				if (node.Name.Equals("Precision"))
				{
					// Precision becomes Double only when the value reads "double" in any letter
					// case. Any other value keeps Single without a warning.
					if (node.Value.ToLower().Equals("double"))
					{
						precision = FloatDescriptor.PrecisionEnum.Double;
					}
				}
				else if (node.Name.Equals("MaximumPercentageChange"))
				{
					maxPctChange = XmlConvert.ToUInt32(node.Value);
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in Float definition.", "SID Parser");
				}
			}
			
			return new FloatDescriptor(precision, maxPctChange);
		}

		private IDataTypeDescriptor ParseFixedReal(XmlNode dataTypeNode)
		{
			// Whole and fraction default to 0 and the maximum percentage change to 10 when absent.
			int whole = 0;
			int fraction = 0;
            uint maxPctChange = 10;

			foreach (XmlNode node in dataTypeNode.Attributes)
			{
				if (node.Name.Equals("Whole"))
				{
					whole = XmlConvert.ToInt32(node.Value);
				}
				else if (node.Name.Equals("Fraction"))
				{
					fraction = XmlConvert.ToInt32(node.Value);
				}
                else if (node.Name.Equals("MaximumPercentageChange"))
                {
                    maxPctChange = XmlConvert.ToUInt32(node.Value);
                }
				else
				{
					Trace.WriteLine("Unexpected attribute in Fixed Real definition.", "SID Parser");
				}
			}
			
			return new FixedRealDescriptor(whole, fraction, maxPctChange);
		}

		private IDataTypeDescriptor ParseBoolean(XmlNode dataTypeNode)
		{
			int size = 0;
			string enumeration = string.Empty;
			bool enumerationElementFound = false;

			foreach (XmlNode node in dataTypeNode.Attributes)
			{
				if (node.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(node.Value);
				}
				else if (node.Name.Equals("Enumeration"))
				{
					enumeration = node.Value;
					enumerationElementFound = true;
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in Boolean definition.", "SID Parser");
				}
			}

			// A Boolean with an Enumeration becomes an enumerated integer. Size 8 uses the
			// constructor that takes only the enumeration. Any other size, including the default
			// 0, passes the size and unsigned.
			if (enumerationElementFound)
			{
				if (this._enumerationDescriptors.Contains(enumeration))
				{
					if (size == 8)
					{
						return new EnumeratedIntegerDescriptor((EnumerationDescriptor)this._enumerationDescriptors[enumeration]);
					}
					else
					{
						return new EnumeratedIntegerDescriptor(size, (EnumerationDescriptor)this._enumerationDescriptors[enumeration], false);
					}
				}
				else
				{
					Trace.WriteLine(string.Format("Cannot find Enumeration ({0}) in SID file.", enumeration), "SID Parser");
					return null;
				}
			}
			else
			{
				return new BooleanDescriptor(size);
			}
		}

		private IDataTypeDescriptor ParseBitVector(XmlNode dataTypeNode)
		{
			int size = 0;

			foreach (XmlNode node in dataTypeNode.Attributes)
			{
				if (node.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(node.Value);
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in Bit Vector definition.", "SID Parser");
				}
			}

			// Bits are placed by Position, not by document order. For example, Size 4 with bits at
			// 0 and 2 leaves entries 1 and 3 null. A position outside 0 to Size-1 throws, and
			// ParseDataType rethrows it as an XmlException.
			ParameterName[] names = new ParameterName[size];

			foreach (XmlNode node in dataTypeNode.ChildNodes)
			{
				// Comments and text among the bits have no attributes and define no bit.
				if (node.NodeType != XmlNodeType.Element) continue;
				ParameterName name = null;
				int position = -1;

				foreach (XmlNode attributeNode in node.Attributes)
				{
					if (attributeNode.Name.Equals("Name"))
					{
						name = new ParameterName(attributeNode.Value.Replace(".", ".."));
					}
					else if (attributeNode.Name.Equals("Position"))
					{
						position = XmlConvert.ToInt32(attributeNode.Value);
					}
					else
					{
						Trace.WriteLine("Unexpected attribute in Bit Vector Bits definition.", "SID Parser");
					}
				}

				// A bit without a Name or a Position is traced and skipped, and the rest of the
				// vector still parses.
				if (name == null || position == -1)
				{
					Trace.WriteLine(string.Format("Missing attribute(s) in Bit Vector Bit definition for {0} in SID file.", name), "SID Parser");

				}
				else
				{
					names[position] = name;
				}
			}
			
			return new BitVectorDescriptor(size, false, names);
		}

		private IDataTypeDescriptor ParseArray(XmlNode dataTypeNode, ExpressionDescriptor expressionDescriptor)
		{
			int size = 0;

			foreach (XmlNode node in dataTypeNode.Attributes)
			{
				if (node.Name.Equals("Size"))
				{
					size = XmlConvert.ToInt32(node.Value);
				}
				else
				{
					Trace.WriteLine("Unexpected attribute in Array definition.", "SID Parser");
				}
			}

            // The element type comes from the first child and is parsed without the array's
            // expression, which goes to the ArrayDescriptor instead. A null element type is passed
            // on unchanged.
            IDataTypeDescriptor elementDataTypeDescriptor = new DataTypeParser(this._schemaVersion, this._enumerationDescriptors).ParseDataType(dataTypeNode.FirstChild);
			
			return new ArrayDescriptor(elementDataTypeDescriptor, size, expressionDescriptor);
		}

		private IDataTypeDescriptor ParseMultiParamArray(XmlNode dataTypeNode, ExpressionDescriptor expression)
		{
            ArrayList elements = new ArrayList();

			for (int i = 0; i < dataTypeNode.ChildNodes.Count; i++)
			{
				if (dataTypeNode.ChildNodes[i].Name.Equals("MultiParamArrayElement"))
				{
					// Each element parse appends to the shared list, so the descriptors keep
					// document order.
					MultiParamArrayElementDescriptor.Parse(_schemaVersion, dataTypeNode.ChildNodes[i], elements);
				}
				else
				{
					// Any other child, comments included, only produces this trace.
					Trace.WriteLine("Unexpected child node in MultiParamArray definition.", "SID Parser");
				}
			}
			
			return new MultiParameterArrayDescriptor(elements, expression);
		}
    }
}
