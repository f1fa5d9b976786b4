/*
 * Turns one data item XML element into a ParameterDescriptor and adds it to dictionaries the
 * caller owns. ParseDataItem runs three steps in a fixed order. It reads the attributes first,
 * then the data type from the first child element, then the other child elements, which need that
 * data type to convert initial values and range limits. It then adjusts the result for bit fields,
 * strings without write capacity and enumerations before building the descriptor. Any exception in
 * these steps is traced with the item name, and the item is left out instead of being thrown to
 * the caller.
 */
namespace Obtanix.Sid
{
    using System;
    using System.Xml;
    using System.Collections;
    using Obtanix.Sid.Descriptors;
	using System.Diagnostics;

    internal class DataItemParser
	{
		private readonly XmlNode _dataItemNode;

		private string _name;
		private CommunicationProperties _communicationProperties;
		/// <summary>
		/// Read-only is the default when there is no Access attribute. A string type without write
		/// capacity forces it back to read-only later.
		/// </summary>
		private AccessType _access = AccessType.ReadOnly;
		/// <summary>
		/// Stays null unless an Address attribute is present.
		/// </summary>
		private uint? _address = null;
		private TextValue _initialValue;
		private RangeLimitDescriptor _minimum;
		private RangeLimitDescriptor _maximum;
		private string _units;
		private int _readSecurityLevel;
		private int _writeSecurityLevel;
		private string _description;
		private uint _nonVolatileGroupNumber;

		private IDataTypeDescriptor _dataTypeDescriptor;
		/// <summary>
		/// These dictionaries belong to the caller and are keyed by full name. Results are added
		/// with IDictionary.Add, so a name that is already present makes Add throw, and the item is
		/// traced as failed.
		/// </summary>
		private readonly IDictionary _arrayDescriptors;
		private readonly IDictionary _parameterDescriptors;
		private readonly IDictionary _enumerationDescriptors;
		private readonly string _namePrefix;
		private ExpressionDescriptor _expressionDescriptor;
        private string _schemaVersion;
		private bool _isHidden;
        /// <summary>
        /// Filled by BitFieldsDescriptor.CreateParameterDescriptors. Its entries are added to the
        /// parameter dictionary after the item itself.
        /// </summary>
        private System.Collections.Generic.List<ParameterDescriptor> _bitFieldParameterDescriptors = new System.Collections.Generic.List<ParameterDescriptor>();


		/// <summary>
		/// With an empty prefix, names are stored as read from the file, after their dots are
		/// doubled.
		/// </summary>
		public DataItemParser(string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors, IDictionary enumerationDescriptors)
            : this(schemaVersion, dataItemNode, arrayDescriptors, parameterDescriptors, enumerationDescriptors, string.Empty)
		{
		}

		public DataItemParser(string schemaVersion, XmlNode dataItemNode, IDictionary arrayDescriptors, IDictionary parameterDescriptors, IDictionary enumerationDescriptors, string namePrefix)
		{
            this._schemaVersion = schemaVersion;
			this._dataItemNode = dataItemNode;
			this._arrayDescriptors = arrayDescriptors;
			this._parameterDescriptors = parameterDescriptors;
			this._enumerationDescriptors = enumerationDescriptors;
			this._namePrefix = namePrefix;
		}


        /// <summary>
        /// Everything runs in one try block. If a step fails after the item was added, for example
        /// a duplicate bit-field name, the descriptors added before it stay in the dictionaries.
        /// </summary>
        public void ParseDataItem()
		{
            try
            {
                this.ParseAttributes();
                this.ParseDataType();
                this.ParseSubElements();

                // Bit-field parameters are named from the prefix plus the item name. They receive
                // the access and initial value as they stand here, before the string and
                // enumeration adjustments below.
                BitFieldsDescriptor descriptor = this._dataTypeDescriptor as BitFieldsDescriptor;
                if (descriptor != null)
                {
                    descriptor.CreateParameterDescriptors(this._namePrefix + this._name, this._access, this._isHidden, this._initialValue, this._readSecurityLevel, this._writeSecurityLevel, this._nonVolatileGroupNumber, this._bitFieldParameterDescriptors);
                }

                StringDescriptor descriptor2 = this._dataTypeDescriptor as StringDescriptor;
                if ((descriptor2 != null) && !descriptor2.HasWriteCapacity)
                {
                    this._access = AccessType.ReadOnly;
                }

                EnumeratedIntegerDescriptor descriptor3 = this._dataTypeDescriptor as EnumeratedIntegerDescriptor;
                if (descriptor3 != null)
                {
                    // ParseSubElements resets both limits to null, so only limits missing from the
                    // file are replaced by the type's defaults.
                    if (this._minimum == null)
                    {
                        this._minimum = this._dataTypeDescriptor.DefaultMinimumRangeLimit();
                    }
                    if (this._maximum == null)
                    {
                        this._maximum = this._dataTypeDescriptor.DefaultMaximumRangeLimit();
                    }
                    if (this._initialValue != null)
                    {
                        // The parsed initial value is replaced by the enumeration's name for it,
                        // so it is stored as text.
                        this._initialValue = new TextValue(descriptor3.Enumeration.GetName(this._initialValue));
                    }
                }

                ParameterDescriptor descriptor4 = new ParameterDescriptor(
                    this._namePrefix + this._name,
                    this._communicationProperties,
                    this._address,
                    this._access,
                    this._isHidden,
                    this._dataTypeDescriptor,
                    this._readSecurityLevel,
                    this._writeSecurityLevel,
                    this._initialValue,
                    this._minimum,
                    this._maximum,
                    this._expressionDescriptor,
                    this._units,
                    this._description,
                    this._nonVolatileGroupNumber);

                // Array-typed items go to the array dictionary. All other items, and every bit
                // field below, go to the parameter dictionary.
                if (this._dataTypeDescriptor is IArrayDescriptor)
                {
                    this._arrayDescriptors.Add(descriptor4.Name, descriptor4);
                }
                else
                {
                    this._parameterDescriptors.Add(descriptor4.Name, descriptor4);
                }
                
                foreach (ParameterDescriptor descriptor5 in this._bitFieldParameterDescriptors)
                {
                    this._parameterDescriptors.Add(descriptor5.Name, descriptor5);
                }
            }
            catch (Exception e)
            {
                // If the failure came before the Name attribute was read, _name is null and the
                // message shows empty parentheses.
                Trace.WriteLine(string.Format("Error in Data Item element ({0}): {1}", this._name, e.Message), "SID Parser");
            }
		}

		/// <summary>
		/// Attributes are read in document order. If Access comes before Name, its context label
		/// shows an empty item name. Unknown attributes are only traced.
		/// </summary>
		private void ParseAttributes()
		{
			bool userInvisible = false;
			bool userVisible = true;
			bool hidden = false;

			foreach (XmlNode node in this._dataItemNode.Attributes)
			{
				if (node.Name.Equals("Name"))
				{
					this._name = XmlConvert.DecodeName(node.Value);
					// Each dot is doubled, e.g. "Pump.Speed" becomes "Pump..Speed".
					this._name = this._name.Replace(".", "..");
				}
				else if (node.Name.Equals("Handle"))
				{
					// Builds communication properties from the handle alone. A
					// CommunicationProperties child element, read later in ParseSubElements,
					// replaces them.
					this._communicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(node.Value), null, null);
				}
				else if (node.Name.Equals("Access"))
				{
					this._access = AccessTypeFunctions.Parse(node, string.Format("Data Item ({0})", this._name), out userInvisible);
				}
                else if (node.Name.Equals("UserVisible"))
                {
                    userVisible = XmlConvert.ToBoolean(node.Value);
                }
				else if (node.Name.Equals("Hidden"))
				{
					hidden = XmlConvert.ToBoolean(node.Value);
				}
				else if (node.Name.Equals("Address"))
				{
					this._address = XmlConvert.ToUInt32(node.Value);
				}
				else
				{
                    Trace.WriteLine($"Unexpected attribute ({node.Name}) in Data Item ({this._name}) in SID file.", "SID Parser");
				}

			}
			// The item is hidden if any one source says so: Access marks it user-invisible,
			// UserVisible is false, or Hidden is true.
			this._isHidden = userInvisible || !userVisible || hidden;

			if (this._name == null)
			{
				// Name is the only attribute checked as required. The check runs after the loop,
				// so unknown attributes have already been traced.
				throw new XmlException("Missing required attribute(s)");
			}	
		}
		private void ParseDataType()
		{
            // A BitVector first child is parsed as bit fields here, not by DataTypeParser's own
            // BitVector case. No Expression is read for it.
            if (this._dataItemNode.FirstChild.Name.Equals("BitVector"))
            {
                this._dataTypeDescriptor = BitFieldsDescriptor.Parse(this._dataItemNode.FirstChild, this._enumerationDescriptors);
            }
            else
            {
                ParseExpressionDescriptor();
                this._dataTypeDescriptor = new DataTypeParser(this._schemaVersion, this._enumerationDescriptors).ParseDataType(this._dataItemNode.FirstChild, this._expressionDescriptor);
            }

			// DataTypeParser returns null for an unknown element name and for a missing
			// enumeration. Both cases end as this exception.
			if (this._dataTypeDescriptor == null)
			{
				throw new XmlException("Unsupported Data Type");
			}
		}

		private void ParseExpressionDescriptor()
		{
			// The loop starts at 1 because child 0 is the data type. If several Expression
			// elements exist, the last one is kept.
			for (int i = 1; i < this._dataItemNode.ChildNodes.Count; i++)
			{
				if (this._dataItemNode.ChildNodes[i].Name.Equals("Expression"))
				{
					this._expressionDescriptor = new ExpressionDescriptor(this._dataItemNode.ChildNodes[i]);
				}
			}
		}

		private void ParseSubElements()
		{
			this._minimum = null;
			this._maximum = null;

			SecurityParser securityParser = new SecurityParser(string.Format("Data Item ({0})", this._name));

			// Child 0, the data type, is already parsed. Expression elements were read in
			// ParseDataType and are skipped here.
			int index = 1;
			while (index < this._dataItemNode.ChildNodes.Count)
			{
				XmlNode node = this._dataItemNode.ChildNodes[index];
				if (node.Name.Equals("Expression"))
				{
				}
				else if (node.Name.Equals("InitialValue"))
				{
					try
					{
						// Only an ArgumentException is caught. It is traced and leaves the initial
						// value null, while any other exception fails the whole item.
						this._initialValue = this._dataTypeDescriptor.CreateValue(node.InnerText);
					}
					catch(ArgumentException)
					{
                        Trace.WriteLine(string.Format("Invalid initial value in Data Item element ({0})", this._name), "SID Parser");
					}
				}
				else if (node.Name.Equals("CommunicationProperties"))
				{
					this._communicationProperties = CommunicationProperties.Parse(node);
				}
				else if (node.Name.Equals("Minimum"))
				{
					this._minimum = RangeLimitDescriptor.Parse(node, this._name, this._dataTypeDescriptor);
				}
				else if (node.Name.Equals("Maximum"))
				{
					this._maximum = RangeLimitDescriptor.Parse(node, this._name, this._dataTypeDescriptor);
				}
				else if (node.Name.Equals("Units"))
				{
					this._units = node.InnerText;
				}
				else if (node.Name.Equals("Security"))
				{
					securityParser.Parse(node);
				}
                else if (node.Name.Equals("Description"))
                {
                    this._description = node.InnerText;
                }
                else if (node.Name.Equals("NonVolatileGroupId"))
                {
                    this._nonVolatileGroupNumber = XmlConvert.ToUInt32(node.InnerText);
                }
				else
				{
                    Trace.WriteLine($"Unsupported Element ({node.Name}) found in Data Item ({this._name}) in SID file.", "SID Parser");
				}
				index++;
			}

			// Either the Handle attribute or a CommunicationProperties element must have supplied
			// them.
			if (this._communicationProperties == null)
			{
				throw new XmlException("Missing required communication properties");
			}

			// The levels are read after every Security element has been passed to the parser. With
			// no Security element, they are whatever the parser starts with.
			this._readSecurityLevel = securityParser.ReadLevel;
			this._writeSecurityLevel = securityParser.WriteLevel;
		}
    }
}
