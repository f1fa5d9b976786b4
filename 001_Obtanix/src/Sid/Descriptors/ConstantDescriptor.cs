using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// Holds the description for a Constant.  Constants are declared in the 
	/// SID file as follows:
	///   <Constant Name="child1 array zero" ServlinkAddress="[1]">
	///      <Type>
	///			<Array>
	///				<Integer Size="32" Signed="1" />
	///				<BasicRangeLimits>
	///					<Maximum>3</Maximum>
	///				</BasicRangeLimits>
	///			</Array>
	///		 </Type>
	///		 <Value>
	///			<Array>
	///				<Integer>0</Integer>
	///              <Integer>0</Integer>
	///              <Integer>0</Integer>
	///              <Integer>0</Integer>
	///			</Array>
	///		 </Value>
	///	</Constant>
	/// 
	/// Values are stored as strings so that the .sid file serializer can write them back to
	/// disk unchanged.
	/// </summary>
	public class ConstantDescriptor
	{

		#region Construction

		/// <summary>
		/// Parses a Constant element from the SID file.  If valid, adds it to 
		/// the _constantDescriptors dictionary.
		/// </summary>
		/// <param name="schemaVersion">value of the SSA 'SchemaRevision' attribute for the SID</param>
		/// <param name="constantNode">Contains the XML from the SID file defining the Constant.</param>
		/// <param name="constantDescriptors">the keys are 'Names' (ParameterName class and base classes), the values are ConstantDescriptor.</param>
		/// <param name="namePrefix">string has to go in front of name when we add this thing.</param>
		static public void Parse(string schemaVersion, XmlNode constantNode, IDictionary constantDescriptors, string namePrefix)
		{
			// Only FormatException is swallowed here; the XmlException thrown for a missing name,
			// value or data type escapes to the caller, as does the ArgumentException from a
			// duplicate key.
			try
			{
				ConstantDescriptor descriptor = new ConstantDescriptor(schemaVersion, constantNode, namePrefix);
				// The key is the prefixed ParameterName, so two constants whose prefixed names are
				// equal make Add throw ArgumentException.
				constantDescriptors.Add(descriptor.Name, descriptor);
			}
			catch(FormatException e)
			{
				const string msg = "FormatException in ConstantDescriptor: ";
				Trace.WriteLine(msg + e.Message);
			}
		}
		
		/// <summary>
		/// Parses the Constant attributes and sub-elements from the SID file.
		/// </summary>
		/// <param name="schemaVersion">value of the SSA 'SchemaRevision' attribute for the SID</param>
		/// <param name="constantNode">Contains the XML from the SID file defining the Constant.</param>
		/// <param name="namePrefix">names which will be given to sub-parts are concatenated with this prefix</param>
		public ConstantDescriptor(string schemaVersion, XmlNode constantNode, string namePrefix)
		{
			try
			{
				// Order matters: ParseSubElements uses _name in its trace messages, so the
				// attributes must be parsed first.
				ParseAttributes(constantNode, namePrefix);
				ParseSubElements(constantNode);
				// The data type is parsed last, from the first child node, so a bad type is only
				// reported once the name and value are known.
				ParseDataType(schemaVersion, constantNode);
			}
			catch(Exception e)
			{
                Trace.WriteLine(string.Format("Error in Constant element ({0}): {1}", _name == null ? string.Empty : _name.DisplayName, e.Message), "SID Parser");
				// "throw e" resets the stack trace to this line; the message is traced first so
				// that the constant's name is not lost.
				throw e;
			}
		}

		#endregion // end of Construction

		#region Members
		
		/// <summary>
		/// Parses Constant element attributes.
		/// </summary>
		/// <param name="constantNode">Contains the XML data from the SID file.</param>
		/// <param name="namePrefix">Added to the name.</param>
		private void ParseAttributes(XmlNode constantNode, string namePrefix)
		{
			// Parse all attributes within the Constant element.
			foreach(XmlNode attributeNode in constantNode.Attributes)
			{
				if(attributeNode.Name.Equals("Name"))
				{
					// The attribute holds an XML-encoded name, which is decoded back to its plain
					// text before use.
					string name = XmlConvert.DecodeName(attributeNode.Value);
					// Each dot is doubled, so "a.b" becomes "a..b", before the prefix is added;
					// the prefix itself is not escaped this way.
					name = name.Replace(".", "..");
					_name = new ParameterName(namePrefix + name);
				}
			    else
			    {
			        // Unknown attributes are only traced and never rejected. _name may still be
			        // null here if Name comes later in the attribute list.
			        Trace.WriteLine(
			            string.Format(
			                "Unexpected attribute ({0}) in Constant {1} in SID file.",
			                attributeNode.Name,
			                _name == null ? string.Empty : _name.DisplayName),
			            "SID Parser");
			    }
			}// end of foreach attribute.

			//Check required attributes
			if(_name == null)
			{
				// Name is the only required attribute.
				throw new XmlException("Missing required attribute(s)");
			}
		}

		/// <summary>
		/// Parse Constant element sub-elements.
		/// </summary>
		/// <param name="constantNode">Contains the constant element XML data.</param>
		private void ParseSubElements(XmlNode constantNode)
		{
			//Check each subelement - first child is Data Type, handled in a differenet function
			for(int index=1; index < constantNode.ChildNodes.Count; index++)
			{
				// The loop starts at index 1 because child 0 is taken as the data type. The
				// element order therefore matters, and comments or whitespace nodes count as
				// children.
				if(constantNode.ChildNodes[index].Name.Equals("Value"))
				{
					//If there are more than one child with the same name,
					//only the last one is stored.
					_value = constantNode.ChildNodes[index].InnerText;
				}
				else if(constantNode.ChildNodes[index].Name.Equals("Units"))
				{
					_units = constantNode.ChildNodes[index].InnerText;
				}
				else if(constantNode.ChildNodes[index].Name.Equals("Description"))
				{
					_description = constantNode.ChildNodes[index].InnerText;
				}
				else
				{
				    // _name is never null here, because ParseAttributes throws first when it is
				    // missing.
				    Trace.WriteLine(
				        string.Format(
				            "Unsupported Element ({0}) found in Constant ({1}) in SID file.",
				            constantNode.ChildNodes[index].Name,
				            _name.DisplayName),
				        "SID Parser");
				}
			}//end of foreach sub-element

			//Check required elements
			if (string.IsNullOrEmpty(_value))
			{
				// An empty Value element counts as missing, not as an empty string constant.
				throw new XmlException("Missing required value for Constant");
			}
		}
		
		/// <summary>
		/// Calls on the DataTypeParser to parse the data type from the SID file.
		/// </summary>
		private void ParseDataType(string schemaVersion, XmlNode constantNode)
		{
			// The second argument is null, so the parser gets no extra context beyond the schema
			// version.
			DataTypeParser dataTypeParser = new DataTypeParser(schemaVersion, null);
			// FirstChild must be the Type element; no name check is made here.
			_dataTypeDescriptor = dataTypeParser.ParseDataType(constantNode.FirstChild);

			if(_dataTypeDescriptor == null)
			{
				throw new XmlException("Unsupported Data Type");
			}
		}
		#endregion // end of Members

		#region Properties

		/// <summary>
		/// The name of the Constant.
		/// </summary>
		public ParameterName Name
		{
			get { return _name;}
		}

		/// <summary>
		/// This DataTypeDescription defines the type used by this Constant.
		/// </summary>
		public IDataTypeDescriptor DataTypeDescriptor
		{
			get	{return _dataTypeDescriptor;}
		}
		
		/// <summary>
		/// The TextValue containing the value of the Constant.
		/// </summary>
		public string Value
		{
			get { return _value; }
		}

		/// <summary>
		/// EU Units for the Value.
		/// </summary>
		public string Units
		{
			get
			{
				return _units;
			}
			set
			{
				_units = value;
			}
		}

        /// <summary>
        /// Description of the Value, displayed to user via mouse-over tool tip.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }
		#endregion // end of properties

		#region Private Data Members

		//Member name of Constant element.
		ParameterName _name;
		
		//Member description of Constant data type.
		IDataTypeDescriptor _dataTypeDescriptor;
				
		//Member of Constant Value sub-element.
		String _value;

		//Member of Constant Units element.
		string _units;

        //Constants Description element.
        private string _description;

		#endregion // end of members
	}//end of class ConstantDescriptor
}//enf of namespace Obtanix.Sid.Descriptors
