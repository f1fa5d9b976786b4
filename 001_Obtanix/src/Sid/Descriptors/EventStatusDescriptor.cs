/*
 * Builds a descriptor for one EventStatus entry of a SID file, either from its XML node or from
 * serialized data. The descriptor holds attribute columns, events with per-event constant values,
 * commands, communication handles and read/write security levels. Parse constructs the descriptor
 * through ParseAttributes, then ParseSubElements (which calls the element-specific parsers), then
 * InsertPredefinedAttributes. InsertPredefinedAttributes adds the ID and Event columns and checks
 * that every event supplies one constant per constant attribute. The deserializing constructors
 * accept several older key layouts. FinishDeserializing then re-inserts legacy event names and
 * predefined columns. Constant values are found by a constant attribute's position among the
 * constant attributes, used as an index into the event's Constants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors{

	[Serializable]
	public sealed class EventStatusDescriptor : ISerializable, IParameterDescriptor{
		/// <summary>
		/// One column of the event table. A constant attribute takes its value per event from
		/// EventDescriptor constants, while a variable attribute does not.
		/// </summary>
		[Serializable]
		public class AttributeDescriptor : ISerializable, IEventAttributeDescriptor{
			private string   _name;
			private IDataTypeDescriptor   _dataTypeDescriptor;
			private string   _description;
			private bool     _isConstant;

			public AttributeDescriptor()
			{
			}

			public string Name{
				get { return _name; }
				set { _name = value; }
			}

			public string Description{
				get { return _description; }
				set { _description = value; }
			}

			public IDataTypeDescriptor DataTypeDescriptor{
				get { return _dataTypeDescriptor; }
				set { _dataTypeDescriptor = value; }
			}

			public bool IsConstant{
				get { return _isConstant; }
				set { _isConstant = value; }
			}

			#region *** Intentionally private interfaces ***
			/// <summary>
			/// Older data may store Name as a ParameterName rather than a string. When the string
			/// read throws InvalidCastException, the ParameterName's EscapedName is used instead.
			/// _isConstant is optional and stays false when absent.
			/// </summary>
			protected AttributeDescriptor(SerializationInfo info, StreamingContext context){
				try{
					// ReSharper disable once PossibleNullReferenceException
					_name = (string)info.GetValue("Name", typeof(string));
				}
				catch(InvalidCastException){
					var parameterName = (ParameterName)info.GetValue("Name", typeof(ParameterName));
					_name = parameterName.EscapedName;
				}
			    if(info.Exists("_isConstant"))
			    {
			        _isConstant = info.GetBoolean("_isConstant");    
			    }
			    
				// ReSharper disable once PossibleNullReferenceException
				_dataTypeDescriptor = (IDataTypeDescriptor)info.GetValue("DataTypeDescriptor", typeof(object));
				// ReSharper disable once PossibleNullReferenceException
				_description = info.GetString("Description");
			}

			/// <summary>
			/// Writes the newest key layout, so the ParameterName fallback and the _isConstant
			/// existence check in the constructor only matter for older data.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context){
				info.AddValue("Name", _name);
				info.AddValue("DataTypeDescriptor", _dataTypeDescriptor);
				info.AddValue("Description", _description);
			    info.AddValue("_isConstant", _isConstant);
			}

			/// <summary>
			/// All four fields must match, while GetHashCode uses only the name, which keeps equal
			/// objects on equal hashes.
			/// </summary>
			public override bool Equals(object obj){
				var value = obj as AttributeDescriptor;
				if(value == null)
					return false;
				return (string.Equals(_name, value._name) &&
						_dataTypeDescriptor.Equals(value._dataTypeDescriptor) &&
						string.Equals(_description, value._description) && _isConstant == value._isConstant);
			}

			public override int GetHashCode(){
				return _name == null ? 0 : _name.GetHashCode();
			}
			#endregion
		}

		#region Command Descriptor
		/// <summary>
		/// A named command with an invoke value and a SelectorType that decides how Execute applies
		/// it to events.
		/// </summary>
		[Serializable]
		public class CommandDescriptor{
			/// <summary>
			/// Legacy marks commands rebuilt from old handle-only data. Execute sends it once with
			/// selector 0 instead of once per event.
			/// </summary>
			[SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
			public enum SelectorType{
				[Obsolete("Please use AlwaysUse or NeverUse instead")] Legacy = 0,
				AlwaysUse,
				NeverUse
			}

			/// <summary>
			/// Invoke value given to every command that is built from handles rather than from a
			/// Command element.
			/// </summary>
			internal const byte LegacyInvokeValue     = 1; // a.k.a ResetInvokeValue
			// ReSharper disable once InconsistentNaming
			internal const int LegacyCommandAllSelector = 0; // a.k.a LegacyResetAllSelector
			// ReSharper disable once InconsistentNaming
			// ReSharper disable NotAccessedField.Local
			private readonly byte         _invokeValue;
			private readonly string       _name;
			/// <summary>
			/// Stays AlwaysUse unless a constructor sets another value, so an XML Command without a
			/// Selector attribute is applied per event.
			/// </summary>
			private readonly SelectorType _selectorType = SelectorType.AlwaysUse;
			private readonly bool         _isLegacy; // For compatibility with deployed projects until it is decided to drop support.
			// ReSharper restore NotAccessedField.Local

			public CommandDescriptor(byte invokeValue, string name, SelectorType selectorType){
				_invokeValue = invokeValue;
				_name        = name;
				_selectorType = selectorType;
			}		

			public CommandDescriptor(byte invokeValue, string name, SelectorType selectorType, bool isLegacy) : this(invokeValue, name, selectorType){
                _isLegacy = isLegacy;
			}		

			/// <summary>
			/// Reads Name, InvokeValue and Selector. Any other attribute throws FormatException,
			/// which makes the whole EventStatus fail to parse.
			/// </summary>
			public CommandDescriptor(XmlNode commandElement){
				foreach (XmlNode attribute in commandElement.Attributes){
					if (attribute.Name.Equals("Name")){
						_name = attribute.Value;
					}else if (attribute.Name.Equals("InvokeValue")){
						_invokeValue = XmlConvert.ToByte(attribute.Value);
					}else if (attribute.Name.Equals("Selector")){
						// "NotUsed" gives NeverUse; any other Selector value gives AlwaysUse, one
						// command per event, as when the attribute is absent.
						_selectorType = attribute.Value.Equals("NotUsed") ? SelectorType.NeverUse : SelectorType.AlwaysUse;
					}else{
						// ReSharper disable once NotResolvedInText
						throw new FormatException(string.Format("Unexpected attribute ({0})", attribute.Name));
					}
				}
				// A missing InvokeValue leaves the field at 0, so 0 counts as missing. Valid
				// values are 1 to 127, so InvokeValue="200" passes ToByte but is rejected here.
				if (string.IsNullOrWhiteSpace(_name) || _invokeValue == 0){
					throw new FormatException("Missing attribute in Command");
				}
				if (_invokeValue > 127){
					throw new FormatException("Invoke value is too large");
				}
			}					

			public string Name{
				get { return _name; }
			}

			/// <summary>
			/// Built fresh on each read from the decimal text of the byte, so 5 gives "5".
			/// </summary>
			public TextValue InvokeValue{
				// ReSharper disable once MemberCanBePrivate.Global
				get { return new TextValue(_invokeValue.ToString()); }
			}
            
            /// <summary>
            /// Legacy commands report a BooleanDescriptor and all others an IntegerDescriptor. A
            /// new descriptor is created on every access.
            /// </summary>
            public IDataTypeDescriptor DataTypeDescriptor{
				get{
#pragma warning disable 618
					return _isLegacy ? (IDataTypeDescriptor)new BooleanDescriptor(8) : new IntegerDescriptor(8, false);
#pragma warning restore 618
				}
			}
            
            /// <summary>
            /// True for both Legacy and NeverUse, the two types that do not run once per event.
            /// </summary>
            public bool IsCommandAll{
				get{ return _selectorType != SelectorType.AlwaysUse; }				
			}

			/// <summary>
			/// Legacy makes one command call with selector 0. NeverUse makes one beginCommand call
			/// and ignores eventIds. AlwaysUse calls command once per id in array order, so ids
			/// [3,7] give command(this,3) then command(this,7), and an empty array gives no call.
			/// </summary>
			public void Execute(Action<CommandDescriptor, int> command, Action<CommandDescriptor> beginCommand, int[] eventIds){
				if (_selectorType == SelectorType.Legacy){
					// ReSharper disable once UseIndexedProperty
#pragma warning disable 618
					command(this, LegacyCommandAllSelector);
#pragma warning restore 618
				}else if (_selectorType == SelectorType.NeverUse){
					beginCommand(this);
				}else{
					foreach (var id in eventIds){
						command(this, id);
					}
				}
			}
            
            /// <summary>
            /// _isLegacy is not compared, so a legacy and a non-legacy command with the same name,
            /// value and selector are equal.
            /// </summary>
            public override bool Equals(object obj){
				var value = obj as CommandDescriptor;
				if (value == null) return false;
				return (string.Equals(_name, value._name) && _invokeValue == value._invokeValue &&
						_selectorType == value._selectorType);
			}

			/// <summary>
			/// The name hash XORed with the invoke value, both of which Equals compares.
			/// </summary>
			public override int GetHashCode(){
				return (_name == null ? 0 : _name.GetHashCode()) ^ _invokeValue;
			}
		}
		#endregion

		#region Event Descriptor
		/// <summary>
		/// One event row: its numeric identifier, its constant values in constant-attribute order,
		/// and an optional description.
		/// </summary>
		[Serializable]
		public class EventDescriptor : ISerializable{
			private int    _identifier;
			private readonly string   _description;
			/// <summary>
			/// Not serialized, so it is re-read from the "Name" key of old data only.
			/// FinishDeserializing uses it to restore the leading constant.
			/// </summary>
			[NonSerialized]
			internal string LegacyName;
			private readonly List<string> _constants = new List<string>();

			// ReSharper disable once UnusedMember.Local
			// ReSharper disable once NotAccessedField.Local
			internal EventDescriptor(int identifier, string[] constants, string description){
				_identifier  = identifier;
				_description = description;
				_constants.AddRange(constants);
			}		

			/// <summary>
			/// Identifier is required and Name is optional; any other attribute throws
			/// FormatException.
			/// </summary>
			public EventDescriptor(XmlNode eventElement){
				XmlNode eventIdentifierNode = null;
				string nameValue = null;
				foreach (XmlNode attribute in eventElement.Attributes){
					if (attribute.Name.Equals("Identifier")){
						eventIdentifierNode = attribute;
					}else if (attribute.Name.Equals("Name")){
						nameValue = attribute.Value;
					}else{
						// ReSharper disable once NotResolvedInText
						throw new FormatException(string.Format("Unexpected attribute ({0})", attribute.Name));
					}
				}
				if (eventIdentifierNode == null){
					throw new FormatException("missing event identifier");
				}
				// Parsed after the attribute loop, so attribute order does not matter. A
				// non-numeric value throws from XmlConvert.
				_identifier = XmlConvert.ToInt32(eventIdentifierNode.Value);

				foreach (XmlNode subelement in eventElement.ChildNodes){
					if (subelement.Name.Equals("Constants")){
						// Splits on single spaces, so "High Low" gives two constants and a double
						// space adds an empty one. A value containing spaces must use a Constant
						// element.
						_constants.AddRange(subelement.InnerText.Split(' '));
					}else if (subelement.Name.Equals("Constant")){
						_constants.Add(subelement.InnerText);
					}else if (subelement.Name.Equals("Description")){
						_description = subelement.InnerText;
					}else{
						// ReSharper disable once NotResolvedInText
						throw new FormatException(string.Format("Unsupported Element ({0}) in Event ({1})", subelement.Name, _identifier));
					}
				}
				// The Name attribute becomes the first constant, which InsertPredefinedAttributes
				// matches with the inserted Event column.
				LegacyName = nameValue;
				InsertLegacyNameConstant();
			}

            #region serialization related
			/// <summary>
			/// Each field is found by scanning all entries, so both the field-style and
			/// property-style key names from different layouts are accepted.
			/// </summary>
			protected EventDescriptor(SerializationInfo info, StreamingContext context){
				_identifier  = DeserializedIdentifier(info);
				_constants   = DeserializedConstants(info);
				_description = DeserializedDescription(info);
				LegacyName   = DeserializedLegacyEventName(info);
			}

			/// <summary>
			/// Accepts "_identifier" or "Identifier". Without either, the event cannot be restored
			/// and SerializationException is thrown.
			/// </summary>
			private static int DeserializedIdentifier(SerializationInfo info)
			{
				var enumerator = info.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var entry = enumerator.Current;
					if (entry.Name.Equals("_identifier") || entry.Name.Equals("Identifier"))
						return (int) entry.Value;
				}
				throw new SerializationException("missing event identifier");
			}

			private static List<string> DeserializedConstants(SerializationInfo info)
			{
				var enumerator = info.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var entry = enumerator.Current;
					if (entry.Name.Equals("_constants") || entry.Name.Equals("Constants"))
						return new List<string>((string[]) entry.Value);
				}
				throw new SerializationException("missing event constants");
			}

			private static string DeserializedDescription(SerializationInfo info)
			{
				var enumerator = info.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var entry = enumerator.Current;
					if (entry.Name.Equals("_description") || entry.Name.Equals("Description"))
						return (string) entry.Value;
				}
				// Older data may lack a description, so it falls back to empty instead of failing.
				return string.Empty;
			}

			/// <summary>
			/// Reads the "Name" key that only older data carries, accepting either a string or a
			/// ParameterName.
			/// </summary>
			[Obsolete("only for backward compatibility ... if expression is always false, please remove the if block"), SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId="entry.Name+4")]
			// ReSharper disable UseStringEmptyWhenCheckingForEmptyString
			// ReSharper disable StringLiteralTypo
			private static string DeserializedLegacyEventName(SerializationInfo info)
			{
				var enumerator = info.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var entry = enumerator.Current;
					if (entry.Name.Equals("Name"))
					{
						// A stored null becomes empty text, so InsertLegacyNameConstant still
						// places a leading constant.
						if (entry.Value==null) return string.Empty;
						if (entry.Value is ParameterName) 
							return ((ParameterName) entry.Value).EscapedName;
						return (string) entry.Value;
					}
				}
				// Null means no legacy name, and InsertLegacyNameConstant then leaves the
				// constants unchanged.
				return null;
			}
			// ReSharper restore StringLiteralTypo
			// ReSharper restore UseStringEmptyWhenCheckingForEmptyString

			public void FinishDeserializing(StreamingContext context){
				// Restores the legacy name constant that the deserializing constructor does not
				// insert.
				InsertLegacyNameConstant();
			}

			/// <summary>
			/// Name is not written, but a legacy name already inserted into the constants travels
			/// inside _constants.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext context){
				info.AddValue("_identifier",  _identifier);
				info.AddValue("_constants",   _constants.ToArray());
				info.AddValue("Description", _description);
		    }
            #endregion
			public int Identifier{
				get { return _identifier; }
			}

			/// <summary>
			/// Returns a new array on each call, so callers cannot change the stored list.
			/// </summary>
			public string[] Constants{
				get { return _constants.ToArray(); }
			}

			public string Description{
				get { return _description; }
			}

			/// <summary>
			/// Constants are compared element by element in order, through the shared ArrayEquals.
			/// </summary>
			public override bool Equals(object obj){
				var value = obj as EventDescriptor;
				if (value == null)
					return false;
				return (Identifier == value.Identifier &&
						string.Equals(Description, value.Description) &&
						ArrayEquals(Constants, value.Constants));
			}

			/// <summary>
			/// Uses only the identifier, which Equals also compares.
			/// </summary>
			public override int GetHashCode(){
				return Identifier;
			}

			/// <summary>
			/// Puts the legacy name at index 0 unless it is already there, so a repeated call does
			/// not add it twice.
			/// </summary>
			private void InsertLegacyNameConstant(){
				if (LegacyName == null)
					return;
				if (_constants.Count == 0 || !_constants[0].Equals(LegacyName)){
					_constants.Insert(0, LegacyName);
				}
			}
		}
		#endregion


        #region constants
		/// <summary>
		/// Default names for the per-event and all-events commands built from handles when no
		/// CommandName or CommandAllName is given.
		/// </summary>
		private const string LegacyCommandName = "Reset";
		private const string LegacyCommandAllName = "Reset All";		
		#endregion
	    #region member variables

	    private ParameterName               _name;
		private CommunicationProperties _communicationProperties;
		private CommunicationProperties _stateCommunicationProperties;
		private CommunicationProperties _commandCommunicationProperties;
		private CommunicationProperties _selectorCommunicationProperties;
		private int                     _readSecurityLevel;
		private int                     _writeSecurityLevel;
		private string                  _description;
		private AttributeDescriptor[]   _attributes;
		private EventDescriptor[]       _eventDescriptors;
		private CommandDescriptor[]     _commands;
		private string                  _schemaVersion;

		/// <summary>
		/// Kept as fields because ParseAttributes reads them and ParseSubElements later uses them
		/// to name the commands it builds.
		/// </summary>
		private XmlNode _commandNameAttribute;
		private XmlNode _commandAllNameAttribute;
	    #endregion
	    /// <summary>
	    /// Same as the overload below with an empty name prefix.
	    /// </summary>
	    public static void Parse(string schemaVersion, XmlNode eventStatusNode, IDictionary eventStatusDescriptors, Hashtable enumerationDescriptors){
	        Parse(schemaVersion, eventStatusNode, eventStatusDescriptors, enumerationDescriptors, string.Empty);
        }

        /// <summary>
        /// A FormatException from any parsing step is swallowed, so a malformed EventStatus is left
        /// out of the dictionary. Any other exception, including one from Add, propagates.
        /// </summary>
        public static void Parse(string schemaVersion, XmlNode eventStatusNode, IDictionary eventStatusDescriptors, Hashtable enumerationDescriptors, string namePrefix)
        {
            try { 
                var descriptor = new EventStatusDescriptor(schemaVersion, eventStatusNode, enumerationDescriptors, namePrefix);
                eventStatusDescriptors.Add(descriptor.Name, descriptor);
            }catch (FormatException){}
        }

        /// <summary>
        /// Sets only the attributes. Events, commands and handles stay null and no predefined
        /// columns are added.
        /// </summary>
        public EventStatusDescriptor(List<AttributeDescriptor> attributeDescriptorList){
			_attributes = attributeDescriptorList.ToArray();
		}

		/// <summary>
		/// Order matters: ParseSubElements can override handles set from the XML attributes, and
		/// InsertPredefinedAttributes needs the parsed attributes and events. The constructor
		/// traces a parse error before rethrowing it.
		/// </summary>
		public EventStatusDescriptor(string schemaVersion, XmlNode eventStatusNode, Hashtable enumerationDescriptors, string namePrefix){
			System.Diagnostics.Debug.Assert(eventStatusNode.LocalName.Equals("EventStatus"));
			_schemaVersion = schemaVersion;
            try{
				ParseAttributes(eventStatusNode, namePrefix);
				ParseSubElements(eventStatusNode, enumerationDescriptors);
				InsertPredefinedAttributes();
			}catch (FormatException e){
				Trace(e.Message);
				throw;
			}
		}

		#region Intentionally private interfaces
		/// <summary>
		/// Restores one of several stored layouts. The nested ifs below tell them apart by which
		/// keys exist, and the older layouts keep only raw handles.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId="info.GetUInt32(\"_resetSelectorHandle\")")]
		private EventStatusDescriptor(SerializationInfo info, StreamingContext context){
			_name                             = (ParameterName)info.GetValue("_name", typeof(ParameterName));
			// Newer data stores CommunicationProperties objects; older data stores only the
			// numeric handles, which are wrapped here.
			if (info.Exists("_communicationProperties")){
				_communicationProperties             = (CommunicationProperties)info.GetValue("_communicationProperties", typeof(CommunicationProperties));
				_stateCommunicationProperties        = (CommunicationProperties)info.GetValue("_stateCommunicationProperties", typeof(CommunicationProperties));
			}
			else{
				_communicationProperties             = new CommunicationProperties(info.GetUInt32("_handle"), null, null);
				_stateCommunicationProperties        = new CommunicationProperties(info.GetUInt32("_stateHandle"), null, null);
			}
			_readSecurityLevel                = info.GetInt32("_readSecurityLevel");
			_writeSecurityLevel               = info.GetInt32("_writeSecurityLevel");
			_description                      = info.GetString("_description");
            // No _attributes key marks the oldest layout, whose command and selector handles use
            // the "_reset" key names.
            if (info.Exists("_attributes")){
				if (info.Exists("_commandCommunicationProperties")){
					_attributes                       = (AttributeDescriptor[])info.GetValue("_attributes", typeof(AttributeDescriptor[]));
					_commandCommunicationProperties   = (CommunicationProperties)info.GetValue("_commandCommunicationProperties", typeof(CommunicationProperties));
					_selectorCommunicationProperties  = (CommunicationProperties)info.GetValue("_selectorCommunicationProperties", typeof(CommunicationProperties));
				}else{
					_attributes                       = (AttributeDescriptor[])info.GetValue("_attributes", typeof(AttributeDescriptor[]));
					_commandCommunicationProperties   = new CommunicationProperties(info.GetUInt32("_commandHandle"), null, null);
					_selectorCommunicationProperties  = new CommunicationProperties(info.GetUInt32("_selectorHandle"), null, null);
				}
			}else{
				_commandCommunicationProperties   = new CommunicationProperties(info.GetUInt32("_resetCommandHandle"), null, null);
				_selectorCommunicationProperties  = new CommunicationProperties(info.GetUInt32("_resetSelectorHandle"), null, null);
			}
            // Without stored commands, they are rebuilt from the handles the same way
            // ParseSubElements builds them, using stored names when present.
            if (info.Exists("_commands")){
				_commands = (CommandDescriptor[])info.GetValue("_commands", typeof(CommandDescriptor[]));
			}else if (_commandCommunicationProperties!=null){ // If this were null it would have been deserialized as null
				var commands = new List<CommandDescriptor>();
                if (_selectorCommunicationProperties!=null){
					commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue, info.Exists("_commandName")?info.GetString("_commandName"):LegacyCommandName, CommandDescriptor.SelectorType.AlwaysUse, true));
				}
				commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue, info.Exists("_commandAllName")?info.GetString("_commandAllName"):LegacyCommandAllName, CommandDescriptor.SelectorType.Legacy, true));					
				_commands = commands.ToArray();
			}
			// The events array is read last. Legacy names and predefined columns are restored
			// later in FinishDeserializing.
			_eventDescriptors = (EventDescriptor[])info.GetValue("_eventDescriptors", typeof(EventDescriptor[]));
		}

		/// <summary>
		/// Events first, so their legacy name constants are in place before
		/// InsertPredefinedAttributes counts constants against the attributes.
		/// </summary>
		public void FinishDeserializing(StreamingContext context){
			foreach (var e in _eventDescriptors){
				e.FinishDeserializing(context);
			}
			InsertPredefinedAttributes();
		}

		/// <summary>
		/// Always writes the newest layout, including the already built commands and the attribute
		/// list with its predefined columns.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context){
			info.AddValue("_name", _name);
            info.AddValue("_communicationProperties", _communicationProperties);
			info.AddValue("_stateCommunicationProperties", _stateCommunicationProperties);
			info.AddValue("_commandCommunicationProperties", _commandCommunicationProperties);
			info.AddValue("_selectorCommunicationProperties", _selectorCommunicationProperties);
			info.AddValue("_readSecurityLevel", _readSecurityLevel);
			info.AddValue("_writeSecurityLevel", _writeSecurityLevel);
			info.AddValue("_description", _description);
			info.AddValue("_attributes", _attributes);
			info.AddValue("_eventDescriptors", _eventDescriptors);
			info.AddValue("_commands", _commands);
		}
		#endregion
	    #region Public Properties
		public ParameterName Name{
			get { return _name; }
			set { _name = value; }
		}                        

		/// <summary>
		/// Fixed values for this descriptor kind, regardless of the parsed data.
		/// </summary>
		public bool SupportsTextSearch { get { return false; } }

		public CommunicationProperties CommunicationProperties{
			get { return _communicationProperties; }
            set { _communicationProperties = value; }
		}

		public CommunicationProperties StateCommunicationProperties{
			get { return _stateCommunicationProperties; }
		}

		public CommunicationProperties CommandCommunicationProperties{
		    get { return _commandCommunicationProperties; }
			
		}

		public CommunicationProperties SelectorCommunicationProperties{
			get{ return _selectorCommunicationProperties; }
		}

		/// <summary>
		/// A selector handle is what lets commands target single events.
		/// </summary>
		public bool IsSelectionSupported{
		    get { return _selectorCommunicationProperties != null; }
		}

		public int ReadSecurityLevel{
			get { return _readSecurityLevel; }
		}

		public int WriteSecurityLevel{
			get { return _writeSecurityLevel; }
		}

		public string Description{
			get {
			    return _description;
			}
		}

		public bool IsHidden{
			get { return false; }
		}

		public AttributeDescriptor[] Attributes{
			get { return _attributes; }
		}

		public EventDescriptor[] Events{
			get { return _eventDescriptors; }
		}
        
        public CommandDescriptor[] Commands{
			get { return _commands; }
		}
        #endregion

		/// <summary>
		/// ArrayEquals also requires the same array type, and null arrays are equal only to null.
		/// </summary>
		public override bool Equals(object obj){
			if ( obj == this ) return true;
		    var value = obj as EventStatusDescriptor;
			if (value == null)
				return false;
			return (object.Equals(_name, value._name) && 
					object.Equals(_communicationProperties, value._communicationProperties) &&
					object.Equals(_stateCommunicationProperties, value._stateCommunicationProperties) &&
					object.Equals(_commandCommunicationProperties, value._commandCommunicationProperties) && 
					object.Equals(_selectorCommunicationProperties, value._selectorCommunicationProperties) &&
					(_readSecurityLevel == value._readSecurityLevel) && 
					(_writeSecurityLevel == value._writeSecurityLevel) &&
					string.Equals(_description, value._description) &&
					ArrayEquals(_commands, value._commands) &&
					ArrayEquals(_attributes, value._attributes) &&
					ArrayEquals(_eventDescriptors, value._eventDescriptors));
		}

		/// <summary>
		/// Uses only the name, so it throws if the name is null. Equals compares the name too, so
		/// equal descriptors share a hash.
		/// </summary>
		public override int GetHashCode(){
			return _name.GetHashCode();
		}

		/// <summary>
		/// Finds the attribute's position among constant attributes only. With attributes ID
		/// (variable), Event (constant), Severity (constant), Severity gives index 1 and the
		/// event's Constants[1]. It returns null when the attribute is variable or unknown.
		/// </summary>
		public TextValue ConstantAttributeValue(int eventIdentifier, IEventAttributeDescriptor attribute){
			var index = 0;
            foreach (var att in _attributes){
				if (!att.IsConstant) continue;
				if (att.Name.Equals(attribute.Name)){
					return GetConstantValue(eventIdentifier, index);
				}
				// Only constant attributes advance the index, matching how events list one
				// constant per constant attribute.
				index++;
            }
			return null;
		}

        #region private methods
        /// <summary>
        /// Returns null when no event has the identifier. After parsing, the index is within range
        /// because every event's constant count was validated.
        /// </summary>
        private TextValue GetConstantValue(int eventIdentifier, int index){
			foreach (var e in _eventDescriptors){
				if (e.Identifier.Equals(eventIdentifier)){
					return new TextValue(e.Constants[index]);
				}
			}
			return null;
		}

        /// <summary>
        /// The mirror of ConstantAttributeValue: the position among variable attributes only, or
        /// -1. An inserted ID column is at position 0.
        /// </summary>
        public int IndexOfVariableAttribute(IEventAttributeDescriptor attribute){
			var index = 0;
			foreach (var att in _attributes){
				if( att.IsConstant ) continue;
			    if (att.Name.Equals(attribute.Name)){
			        return index;
			    }
			    index++;
			}
			return -1;
		}        

		private int GetConstantAttributeCount(){
			var count = 0;
			foreach (var att in _attributes){
				if(att.IsConstant) count++;
            }
			return count;
		}
		
		/// <summary>
		/// Reads the EventStatus XML attributes. Unknown attributes are traced, not rejected, and
		/// only Name is required.
		/// </summary>
		private void ParseAttributes(XmlNode eventStatusNode, string namePrefix){
			XmlNode nameAttribute = null;
			XmlNode communicationPropertiesAttribute = null;
			XmlNode stateCommunicationPropertiesAttribute = null;
			XmlNode commandCommunicationPropertiesAttribute = null;
			XmlNode selectionCommunicationPropertiesAttribute = null;
			foreach (XmlNode attribute in eventStatusNode.Attributes ){
				if (attribute.Name.Equals("Name")){
					nameAttribute = attribute;
				}else if (attribute.Name.Equals("Handle")){
					communicationPropertiesAttribute = attribute;
				}else if (attribute.Name.Equals("StateHandle")){
					stateCommunicationPropertiesAttribute = attribute;
				}else if (attribute.Name.Equals("ResetCommandHandle") || attribute.Name.Equals("CommandHandle")){
					commandCommunicationPropertiesAttribute = attribute;
				}else if (attribute.Name.Equals("ResetSelectorHandle") || attribute.Name.Equals("SelectorHandle")){
					selectionCommunicationPropertiesAttribute = attribute;
				}else if (attribute.Name.Equals("CommandName")){
					_commandNameAttribute = attribute;
                }else if (attribute.Name.Equals("CommandAllName")){
					_commandAllNameAttribute = attribute;
				}else{
					Trace(string.Format("Unexpected attribute ({0})", attribute.Name));
				}
			}
			if (nameAttribute == null){
				throw new FormatException("Missing attributes");
			}
			var name = nameAttribute.Value;
			// Each dot is doubled before the prefix is added, so with an empty prefix "Alarm.Main"
			// becomes "Alarm..Main".
			name = name.Replace(".", "..");
			_name = new ParameterName(namePrefix + name);
			// When Handle is present, StateHandle and a command handle are read with it and are
			// expected alongside it. The selector handle stays optional.
			if (communicationPropertiesAttribute != null){
				_communicationProperties             = new CommunicationProperties(XmlConvert.ToUInt32(communicationPropertiesAttribute.Value), null, null);
				_stateCommunicationProperties        = new CommunicationProperties(XmlConvert.ToUInt32(stateCommunicationPropertiesAttribute.Value), null, null);
				_commandCommunicationProperties      = new CommunicationProperties(XmlConvert.ToUInt32(commandCommunicationPropertiesAttribute.Value), null, null);
				if (selectionCommunicationPropertiesAttribute != null){
					_selectorCommunicationProperties = new CommunicationProperties(XmlConvert.ToUInt32(selectionCommunicationPropertiesAttribute.Value), null, null);
				}				
			}
		}
		
		/// <summary>
		/// Collects attributes in document order, which becomes the column order, and events in
		/// document order. Child elements override handles set earlier from attributes.
		/// </summary>
		private void ParseSubElements(XmlNode eventStatusNode, Hashtable enumerationDescriptors){
			var eventsList = new List<EventDescriptor>();
			var attributesList = new List<AttributeDescriptor>();
			foreach (XmlNode childNode in eventStatusNode.ChildNodes){
				if (childNode.Name.Equals("Attribute")){
					ParseAttributeElement(childNode, attributesList, enumerationDescriptors);
				}else if (childNode.Name.Equals("Event")){
					eventsList.Add(new EventDescriptor(childNode));
				}else if (childNode.Name.Equals("Security")){
					ParseSecurityElement(childNode);
				}else if (childNode.Name.Equals("Description")){
                    _description = childNode.InnerText;
				}else if (childNode.Name.Equals("CommunicationProperties")){
					_communicationProperties = Obtanix.Sid.Descriptors.CommunicationProperties.Parse(childNode);
				}else if (childNode.Name.Equals("StateCommunicationProperties")){
					_stateCommunicationProperties = Obtanix.Sid.Descriptors.CommunicationProperties.Parse(childNode);
				}else if (childNode.Name.Equals("CommandCommunicationProperties")){
					_commandCommunicationProperties = Obtanix.Sid.Descriptors.CommunicationProperties.Parse(childNode);
				}else if (childNode.Name.Equals("SelectorCommunicationProperties")){
					_selectorCommunicationProperties = Obtanix.Sid.Descriptors.CommunicationProperties.Parse(childNode);
				}else if (childNode.Name.Equals("Commands")){
					ParseCommandsElement(childNode);
				}else{
					Trace(string.Format("Unsupported Element ({0})", childNode.Name));
				}
			}
			// At least one event and one attribute are required. The first event is later used to
			// decide whether the Event column is needed.
			if (eventsList.Count < 1 || attributesList.Count < 1){
				throw new FormatException("Missing Event/Attribute elements");
			}
			if (_communicationProperties == null){
				throw new FormatException("Missing CommunicationProperties element");
			}
			if (_stateCommunicationProperties == null){
				throw new FormatException("Missing StateCommunicationProperties elements");
			}
			// Commands are built from the handles only when no Commands element set _commands.
			// With a selector handle there is a per-event "Reset" command plus a "Reset All";
			// without one, only "Reset All". Attribute elements count wherever they stand among
			// the Event elements.
			_attributes = attributesList.ToArray();
			_eventDescriptors = eventsList.ToArray();
			if (_commandCommunicationProperties!=null && _commands==null){			
				var commands = new List<CommandDescriptor>();
                if (_selectorCommunicationProperties!=null){
					commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue, _commandNameAttribute==null?LegacyCommandName:_commandNameAttribute.Value, CommandDescriptor.SelectorType.AlwaysUse, true));
				}
				commands.Add(new CommandDescriptor(CommandDescriptor.LegacyInvokeValue, _commandAllNameAttribute==null?LegacyCommandAllName:_commandAllNameAttribute.Value, CommandDescriptor.SelectorType.Legacy, true));					
				_commands = commands.ToArray();
			}
		}

		/// <summary>
		/// An explicit Commands block. Its commands replace the handle-built ones because
		/// ParseSubElements builds commands only when _commands is still null.
		/// </summary>
		private void ParseCommandsElement(XmlNode commandsNode){
			var commands = new List<CommandDescriptor>();
			foreach (XmlNode childNode in commandsNode.ChildNodes){
				if (childNode.Name.Equals("CommunicationProperties")){
					_commandCommunicationProperties = Obtanix.Sid.Descriptors.CommunicationProperties.Parse(childNode);
				}else if (childNode.Name.Equals("SelectorCommunicationProperties")){
					_selectorCommunicationProperties = Obtanix.Sid.Descriptors.CommunicationProperties.Parse(childNode);
				}else if (childNode.Name.Equals("Command")){
					commands.Add(new CommandDescriptor(childNode));
				}else if (childNode.Name.Equals("Error")){
				}else{	
					Trace(string.Format("Unsupported Element ({0})", childNode.Name));
				}
			}
			// The check reads the field, so a command handle from the XML attributes or from an
			// earlier sibling element also satisfies it.
			if (_commandCommunicationProperties == null){
				throw new FormatException("Missing Commands CommunicationProperties element");
			}
			if (commands.Count == 0){
				throw new FormatException("Missing Command element");
			}
			_commands = commands.ToArray();
		}

		/// <summary>
		/// The first child node must be the data type. The remaining children may give a
		/// description and anything else is only traced.
		/// </summary>
		private void ParseAttributeElement(XmlNode attributeElement, IList attributes, Hashtable enumerationDescriptors){
			XmlNode nameAttribute = null;
			XmlNode isConstantAttribute = null;
			foreach (XmlNode attribute in attributeElement.Attributes ){
				if (attribute.Name.Equals("Name")){
					nameAttribute = attribute;
				}else if (attribute.Name.Equals("IsConst")){
					isConstantAttribute = attribute;
				}else{
					Trace(string.Format("Unexpected attribute ({0}) in Attribute", attribute.Name));
				}
			}
			if (nameAttribute == null || isConstantAttribute == null){
				throw new FormatException("Missing attributes in Attribute");
			}
			var descriptor = new AttributeDescriptor();
			descriptor.Name = nameAttribute.Value;
			// With no child at all there is no data type, which is a format error rather than a
			// default.
			if (attributeElement.ChildNodes.Count < 1){
				throw new FormatException(string.Format("Missing data type element in Attribute ({0})", descriptor.Name));
			}
			descriptor.DataTypeDescriptor = new DataTypeParser(_schemaVersion, enumerationDescriptors).ParseDataType(attributeElement.FirstChild);
			if (descriptor.DataTypeDescriptor == null){
				throw new FormatException(string.Format("Invalid data type ({0}) in Attribute ({1})", attributeElement.FirstChild.Name, descriptor.Name));
			}
			// The data type node is skipped by reference, so the loop handles only the later
			// children.
			foreach (XmlNode childNode in attributeElement.ChildNodes){
				if (childNode == attributeElement.FirstChild){
					continue;
				}
			    if (childNode.Name.Equals("Description")){
			        descriptor.Description = childNode.InnerText;
			    }else{
					Trace(string.Format("Unsupported Element ({0}) in Attribute ({1})", childNode.Name, descriptor.Name));
				}
            }
            // Lower-cased first so that "True" or "FALSE" are accepted as XML booleans.
            descriptor.IsConstant = XmlConvert.ToBoolean(isConstantAttribute.Value.ToLower());
			attributes.Add(descriptor);
		}

		/// <summary>
		/// Missing Level means 0, and missing Operation is traced as unsupported.
		/// </summary>
		private void ParseSecurityElement(XmlNode securityNode){
			string operation = string.Empty;
			int level = 0;
			foreach (XmlNode attribute in securityNode.Attributes){
				if (attribute.Name.Equals("Operation")){
					operation = attribute.Value;
				}else if (attribute.Name.Equals("Level")){
					level = XmlConvert.ToInt32(attribute.Value);
				}else{
					Trace(string.Format("Unexpected security attribute ({0})", attribute.Name));
				}
            }
			// Write level is kept at least equal to read level in either order: Write 2 then Read
			// 5 gives read 5 and write 5, and Read 5 then Write 2 also gives write 5.
			if (operation.Equals("Read")){
			    _readSecurityLevel = level; 
				_writeSecurityLevel = Math.Max(_readSecurityLevel, _writeSecurityLevel);
			}else if(operation.Equals("Write")){
					_writeSecurityLevel = Math.Max(_readSecurityLevel, level);
			}else{
				Trace(string.Format("Unsupported Security Operation ({0})", operation));
			}
		}

		/// <summary>
		/// Writes under the "SID Parser" category with the current name. Before the name is parsed,
		/// it shows as empty.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private void Trace(string message){
			System.Diagnostics.Trace.WriteLine(string.Format("{0} in EventStatus ({1}) in SID file.", message, _name), "SID Parser");
		}
                
        /// <summary>
        /// True for the same reference, including both null. Otherwise the lists need the same
        /// runtime type and count and equal elements at each position.
        /// </summary>
        private static bool ArrayEquals(IList a1, IList a2){
			if ( a1 == a2 ) return true;
			if (a1==null || a2==null || a1.GetType()!=a2.GetType() || a1.Count!=a2.Count)
				return false;
			for (var i = 0; i<a1.Count; i++){
				if (!object.Equals(a1[i], a2[i])) return false;
			}
			return true;
		}
		
		/// <summary>
		/// Uses the first event as a sample. One constant more than the constant attributes means a
		/// legacy name was inserted, which requires an Event column. Every event is then checked.
		/// </summary>
		private void InsertPredefinedAttributes(){
			var attributes = new List<AttributeDescriptor>(_attributes);
			InsertIdColumn(attributes);
			// GetConstantAttributeCount reads the field, not the local list, which does not change
			// the result because ID is variable.
			if (GetConstantAttributeCount() < _eventDescriptors[0].Constants.Length ){
				System.Diagnostics.Debug.Assert(GetConstantAttributeCount() == _eventDescriptors[0].Constants.Length-1);
				InsertEventColumn(attributes);
			}
			_attributes = attributes.ToArray();
			ValidateConstantAttributes();
		}

		/// <summary>
		/// Adds a variable ID column at position 0 only when no attribute is already named ID, so
		/// re-running after deserialization adds nothing.
		/// </summary>
		private void InsertIdColumn(List<AttributeDescriptor> attributes) {
			var id = attributes.Find(attribute => attribute.Name.Equals("ID"));
            if (id == null){
				var idAttribute = new AttributeDescriptor();
				idAttribute.Name = "ID";
                idAttribute.IsConstant = false;
				idAttribute.DataTypeDescriptor = new IntegerDescriptor(16, true);
                attributes.Insert(0, idAttribute);
			}
		}

		/// <summary>
		/// At index 1, after a variable attribute such as ID, Event becomes the first constant
		/// attribute, matching the legacy name at Constants[0].
		/// </summary>
		private void InsertEventColumn(List<AttributeDescriptor> attributes) {
			var eventAttribute = attributes.Find(attribute => attribute.Name.Equals("Event"));
            if (eventAttribute==null){
				var constantAttribute = new AttributeDescriptor();
				constantAttribute.Name = "Event";
                constantAttribute.IsConstant = true;
				constantAttribute.DataTypeDescriptor = new StringDescriptor(System.Text.Encoding.Unicode, int.MaxValue);
				attributes.Insert(1, constantAttribute);
			}
		}

		/// <summary>
		/// Each event must have exactly one constant per constant attribute, or GetConstantValue
		/// could index past the end. The first mismatch is traced and thrown.
		/// </summary>
		private void ValidateConstantAttributes(){
			var constantAttributeCount = GetConstantAttributeCount();            
			foreach (var descriptor in _eventDescriptors){
				if (descriptor.Constants.Length != constantAttributeCount){
					var message = string.Format("Incorrect Constants count in Event ({0})", descriptor.Identifier);
					Trace(message);
					throw new FormatException(message);
				}
			}
		}

		#endregion
	}
}
