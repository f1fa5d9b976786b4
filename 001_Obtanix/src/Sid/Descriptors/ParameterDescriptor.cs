/*
 * Holds everything known about one device parameter: its name, how it is reached (communication
 * properties, an address or both), access, data type, security levels, initial value, range limits
 * and an optional expression that computes it. The public constructors chain down to a private
 * base constructor, then validate the range limits against the data type and fill any missing
 * limit with the type's default. ValidateDependencies takes a dictionary of the other descriptors
 * keyed by ParameterName, checks the references made by limits and expressions, and then rewrites
 * constant limits through the expression. Serialization writes every field except IsHidden's
 * sources, and the deserializing constructor also accepts streams that use other key layouts, with
 * an OnDeserialized callback finishing the initial value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
	/// <summary>
	/// Describes one device parameter as read from the SID file. Equality compares every field, and
	/// the hash code comes from the name.
	/// </summary>
	[Serializable]
	public class ParameterDescriptor : IParameterDescriptor, ISerializable
	{
		#region Private Fields

		private readonly ParameterName _name;
		private readonly CommunicationProperties _communicationProperties;
		private AccessType _access;
		private IDataTypeDescriptor _dataTypeDescriptor;
		private int _readSecurityLevel;
		private int _writeSecurityLevel;
		private TextValue _initialValue;
		private RangeLimitDescriptor _minimum;
		private RangeLimitDescriptor _maximum;
		private string _units;
		private string _description;
		private uint _nonVolatileGroupId;
		/// <summary>
		/// May be null, but only when _communicationProperties is set, as the base constructor
		/// requires at least one of the two.
		/// </summary>
		private readonly uint? _address;
		/// <summary>
		/// Once set, a non-array data type is replaced by a single-precision float, both at
		/// construction and after deserialization.
		/// </summary>
		private ExpressionDescriptor _expressionDescriptor;
		/// <summary>
		/// Holds an initial value that was stored as a plain string, until
		/// InitializeLegacyInitialValue can parse it with the data type; null otherwise.
		/// </summary>
		private string _deserializedInitialValue;

		#endregion Private Fields

		#region Constructors

		#region Private Base Constructor (Used Only By Public Constructors)

		/// <summary>
		/// Sets only identity, reach, access, type and visibility; limits, initial value and
		/// security levels are left to the public constructors. Throws when communicationProperties
		/// and address are both null, so every instance has at least one way to reach the device
		/// value.
		/// </summary>
		private ParameterDescriptor(
			string name,
			CommunicationProperties communicationProperties,
			uint? address,
			AccessType access,
			bool isHidden,
			IDataTypeDescriptor dataTypeDescriptor)
		{
			_name = new ParameterName(name);
			if (communicationProperties == null && !address.HasValue)
			{
				throw new ArgumentNullException(
					"Parmeter " + name + " error: The communicationProperties and the address for a parameter cannot both be null.");
			}
			_communicationProperties = communicationProperties;
			_address = address;
			_access = access;
			_dataTypeDescriptor = dataTypeDescriptor;
			IsHidden = isHidden;
		}

		#endregion Private Base Constructor (Used Only By Public Constructors)

		#region Public Constructors

		/// <summary>
		/// Requires a non-null dataTypeDescriptor, since both defaults are fetched from it even
		/// when limits are given. Runs after the base constructor, so _access is already set when
		/// GetRangeLimit asks IsReadOnly whether an unparsable limit should throw or be replaced.
		/// </summary>
		public ParameterDescriptor(
			string name,
			CommunicationProperties communicationProperties,
			uint? address,
			AccessType access,
			bool isHidden,
			IDataTypeDescriptor dataTypeDescriptor,
			RangeLimitDescriptor minimum,
			RangeLimitDescriptor maximum,
			TextValue initialValue)
			: this(name, communicationProperties, address, access, isHidden, dataTypeDescriptor)
		{
			_initialValue = initialValue;
			_minimum = GetRangeLimit(minimum, _dataTypeDescriptor.DefaultMinimumRangeLimit(), "minimum");
			_maximum = GetRangeLimit(maximum, _dataTypeDescriptor.DefaultMaximumRangeLimit(), "maximum");
		}

		/// <summary>
		/// The limits are checked against the declared data type before FixComputedParamDataType
		/// may swap it, so a computed parameter's limits are parsed in the declared type's format.
		/// </summary>
		public ParameterDescriptor(
			string name,
			CommunicationProperties communicationProperties,
			uint? address,
			AccessType access,
			bool isHidden,
			IDataTypeDescriptor dataTypeDescriptor,
			int readSecurityLevel,
			int writeSecurityLevel,
			TextValue initialValue,
			RangeLimitDescriptor minimum,
			RangeLimitDescriptor maximum,
			ExpressionDescriptor expression,
			string units,
			string description,
			uint nonVolatileGroupId)
			: this(name, communicationProperties, address, access, isHidden, dataTypeDescriptor, minimum, maximum, initialValue)
		{
			if (expression != null)
			{
				// An expression is accepted only for numeric types; a string or other non-numeric
				// type with an expression throws before any further field is set.
				if (!(_dataTypeDescriptor is INumericDescriptor))
				{
					throw new ArgumentException(
						"Cannot create a parameter descriptor with an expression that is not of a numeric data type");
				}
				_expressionDescriptor = expression;
				FixComputedParamDataType(); // We don't want our computed parameters to overflow
			}
			_readSecurityLevel = readSecurityLevel;
			_writeSecurityLevel = writeSecurityLevel;
			_units = units;
			_description = description;
			_nonVolatileGroupId = nonVolatileGroupId;
		}

		/// <summary>
		/// Passes a null expression, so the declared data type is always kept unchanged.
		/// </summary>
		public ParameterDescriptor(
			string name,
			CommunicationProperties communicationProperties,
			uint? address,
			AccessType access,
			bool isHidden,
			IDataTypeDescriptor dataTypeDescriptor,
			int readSecurityLevel,
			int writeSecurityLevel,
			TextValue initialValue,
			RangeLimitDescriptor minimum,
			RangeLimitDescriptor maximum,
			string units,
			string description,
			uint nonVolatileGroupId)
			: this(
				name,
				communicationProperties,
				address,
				access,
				isHidden,
				dataTypeDescriptor,
				readSecurityLevel,
				writeSecurityLevel,
				initialValue,
				minimum,
				maximum,
				null,
				units,
				description,
				nonVolatileGroupId)
		{
		}

		/// <summary>
		/// Fields are assigned directly, so the copy shares the same ParameterName,
		/// RangeLimitDescriptor and other objects rather than cloning them. IsHidden is not copied
		/// and stays false on the copy.
		/// </summary>
		public ParameterDescriptor(ParameterDescriptor other)
		{
			_name = other.Name;
			_communicationProperties = other.CommunicationProperties;
			_address = other.Address;
			_access = other._access;
			_dataTypeDescriptor = other._dataTypeDescriptor;
			_readSecurityLevel = other._readSecurityLevel;
			_writeSecurityLevel = other._writeSecurityLevel;
			_initialValue = other._initialValue;
			_minimum = other._minimum;
			_maximum = other._maximum;
			_units = other._units;
			_description = other._description;
			_nonVolatileGroupId = other._nonVolatileGroupId;

			// Note: Copy will not be both read-only and disabled
			_expressionDescriptor = other._expressionDescriptor;
		}

		#endregion Public Constructors

		/// <summary>
		/// Returns this when the parameter is already ReadWrite. Otherwise returns a copy made
		/// ReadWrite, with a null minimum or maximum filled from the data type's defaults; because
		/// it uses the copy constructor, the copy is never hidden.
		/// </summary>
		public ParameterDescriptor ToSettingDescriptor
		{
			get
			{
				if (IsSetting)
				{
					return this;
				}
				ParameterDescriptor settingDescriptor = new ParameterDescriptor(this);
				settingDescriptor.Access = AccessType.ReadWrite;
				if (settingDescriptor.Maximum == null)
					settingDescriptor.Maximum = settingDescriptor.DataTypeDescriptor.DefaultMaximumRangeLimit();
				if (settingDescriptor.Minimum == null)
					settingDescriptor.Minimum = settingDescriptor.DataTypeDescriptor.DefaultMinimumRangeLimit();
				return settingDescriptor;
			}
		}

		#region Serialization

		/// <summary>
		/// Accepts several stream layouts: communication properties may be stored directly or only
		/// as a "_handle" value, access may be an AccessType or a LegacyAccessType, and the initial
		/// value may be a TextValue or a string. Hidden state is merged from up to three sources.
		/// </summary>
		protected ParameterDescriptor(SerializationInfo info, StreamingContext context)
		{
			bool isReadOnlyDisabled = false;
			bool isUserVisible = true;
			bool isHidden = false;
			_name = (ParameterName)info.GetValue("_name", typeof(ParameterName));
			if (info.Exists("_communicationProperties"))
				_communicationProperties = (CommunicationProperties)info.GetValue("_communicationProperties", typeof(CommunicationProperties));
			else
			{
				// When "_communicationProperties" is absent, "_handle" must be present or GetValue
				// throws; a null handle leaves the communication properties null.
				uint? handle = (uint?)info.GetValue("_handle", typeof(uint?));
				if (handle.HasValue)
					_communicationProperties = new CommunicationProperties(handle, null, null);
			}
			_address = (uint?)info.GetValue("_address", typeof(uint?));
			// When "_access" does not read as the current AccessType it is read as
			// LegacyAccessType and mapped; the mapping can report a read-only-and-disabled value,
			// which later makes the parameter hidden.
			if (!info.TryGet("_access", ref _access))
			{
				LegacyAccessType legacyAccessType = (LegacyAccessType)info.GetValue("_access", typeof(LegacyAccessType));
				_access = AccessTypeFunctions.FixLegacyAccessType(legacyAccessType, out isReadOnlyDisabled);
			}
			_readSecurityLevel = info.GetInt32("_readSecurityLevel");
			_writeSecurityLevel = info.GetInt32("_writeSecurityLevel");
			_minimum = (RangeLimitDescriptor)info.GetValue("_minimum", typeof(RangeLimitDescriptor));
			_maximum = (RangeLimitDescriptor)info.GetValue("_maximum", typeof(RangeLimitDescriptor));
			// Streams without these entries keep the defaults set above: not hidden and user
			// visible.
			if (IsSerialized("IsHidden", info))
			{
				isHidden = info.GetBoolean("IsHidden");
			}

			if (IsSerialized("_userVisible", info))
			{
				isUserVisible = info.GetBoolean("_userVisible");
			}
			if (info.Exists("_expressionDescriptor"))
			{
				_expressionDescriptor = (ExpressionDescriptor)info.GetValue("_expressionDescriptor", typeof(ExpressionDescriptor));
			}
			_dataTypeDescriptor = (IDataTypeDescriptor)info.GetValue("_dataTypeDescriptor", typeof(IDataTypeDescriptor));
			// A string in place of a TextValue is kept aside, because the data type descriptor may
			// not be usable until the whole object graph is deserialized.
			if (info.CanGetValue("_initialValue", typeof(TextValue)))
			{
				_initialValue = (TextValue)info.GetValue("_initialValue", typeof(TextValue));
			}
			else
			{
				_deserializedInitialValue = info.GetString("_initialValue");
			}

			// Hidden if any source says so; for example _userVisible false with IsHidden false
			// still gives IsHidden true.
			IsHidden = !isUserVisible || isReadOnlyDisabled || isHidden;
			_units = info.GetString("_units");
			_description = info.GetString("_description");
			_nonVolatileGroupId = info.GetUInt32("_nonVolatileGroupId");
			// Run after the data type is read, so a stored computed non-array parameter always
			// ends up with the single float type.
			FixComputedParamDataType();
		}

		/// <summary>
		/// Writes only the current layout: "_communicationProperties" instead of "_handle",
		/// AccessType directly, one IsHidden flag and _initialValue as a TextValue, so a round trip
		/// takes the first branch of each check in the deserializing constructor.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_name", _name);
			info.AddValue("_communicationProperties", _communicationProperties);
			info.AddValue("_address", _address);
			info.AddValue("_access", _access);
			info.AddValue("IsHidden", IsHidden);
			info.AddValue("_dataTypeDescriptor", _dataTypeDescriptor);
			info.AddValue("_readSecurityLevel", _readSecurityLevel);
			info.AddValue("_writeSecurityLevel", _writeSecurityLevel);
			info.AddValue("_initialValue", _initialValue);
			info.AddValue("_minimum", _minimum);
			info.AddValue("_maximum", _maximum);
			info.AddValue("_units", _units);
			info.AddValue("_description", _description);
			info.AddValue("_nonVolatileGroupId", _nonVolatileGroupId);
			info.AddValue("_expressionDescriptor", _expressionDescriptor);
		}

		/// <summary>
		/// Runs once the whole graph is deserialized, so _dataTypeDescriptor can parse the stored
		/// string; a null, empty or whitespace-only string leaves _initialValue as it is.
		/// </summary>
		[OnDeserialized]
		public void InitializeLegacyInitialValue(StreamingContext context)
		{
			if (!string.IsNullOrWhiteSpace(_deserializedInitialValue))
			{
				_initialValue = _dataTypeDescriptor.CreateValue(_deserializedInitialValue);
			}
		}

		/// <summary>
		/// Scans every entry with a case-sensitive ordinal name match, returning on the first hit;
		/// cost grows with the number of stored entries.
		/// </summary>
		private static bool IsSerialized(string name, SerializationInfo info)
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
				if (enumerator.Current.Name.Equals(name))
					return true;
			return false;
		}



		#endregion Serialization

		#endregion Constructors

		#region Public Properties

		public ParameterName Name
		{
			get
			{
				return _name;
			}
		}

		public CommunicationProperties CommunicationProperties
		{
			get
			{
				return _communicationProperties;
			}
		}

		public AccessType Access
		{
			get
			{
				return _access;
			}
			set
			{
				_access = value;
			}
		}

		public IDataTypeDescriptor DataTypeDescriptor
		{
			get
			{
				return _dataTypeDescriptor;
			}
		}

		public int ReadSecurityLevel
		{
			get
			{
				return _readSecurityLevel;
			}
		}

		public int WriteSecurityLevel
		{
			get
			{
				return _writeSecurityLevel;
			}
		}

		public TextValue InitialValue
		{
			get
			{
				return _initialValue;
			}
			set
			{
				_initialValue = value;
			}
		}

		public RangeLimitDescriptor Maximum
		{
			get
			{
				return _maximum;
			}
			set
			{
				_maximum = value;
			}
		}

		public RangeLimitDescriptor Minimum
		{
			get
			{
				return _minimum;
			}
			set
			{
				_minimum = value;
			}
		}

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

		public string Description
		{
			get
			{
				return _description;
			}
		}

		public uint NonVolatileGroupId
		{
			get
			{
				return _nonVolatileGroupId;
			}
		}

		public uint? Address
		{
			get
			{
				return _address;
			}
		}

		public ExpressionDescriptor ExpressionDescriptor
		{
			get
			{
				return _expressionDescriptor;
			}
		}

		/// <summary>
		/// True for a value computed by expression from another named parameter, or for a bit field
		/// type; an expression without a ParameterName, as used for arrays in ValidateDependencies,
		/// does not count.
		/// </summary>
		public bool IsDerived
		{
			get
			{
				return (_expressionDescriptor != null && _expressionDescriptor.ParameterName != null)
					   || _dataTypeDescriptor is IBitFieldDataTypeDescriptor;
			}
		}

		public bool SupportsTextSearch
		{
			get
			{
				return _dataTypeDescriptor.SupportsTextSearch;
			}
		}
		#endregion Public Properties

		#region Public Methods

		public override string ToString()
		{
			return _name.DisplayName;
		}

		/// <summary>
		/// Each field is compared with the static object.Equals, so two null fields count as equal;
		/// IsHidden is not part of the comparison.
		/// </summary>
		public override bool Equals(object other)
		{
			ParameterDescriptor otherAsDescriptor = other as ParameterDescriptor;
			if (otherAsDescriptor == null)
			{
				return false;
			}
			return
				Equals(_name, otherAsDescriptor._name) &&
				Equals(_communicationProperties, otherAsDescriptor._communicationProperties) &&
				Equals(_access, otherAsDescriptor._access) &&
				Equals(_dataTypeDescriptor, otherAsDescriptor._dataTypeDescriptor) &&
				Equals(_readSecurityLevel, otherAsDescriptor._readSecurityLevel) &&
				Equals(_writeSecurityLevel, otherAsDescriptor._writeSecurityLevel) &&
				Equals(_initialValue, otherAsDescriptor._initialValue) &&
				Equals(_minimum, otherAsDescriptor._minimum) &&
				Equals(_maximum, otherAsDescriptor._maximum) &&
				Equals(_units, otherAsDescriptor._units) &&
				Equals(_description, otherAsDescriptor._description) &&
				Equals(_nonVolatileGroupId, otherAsDescriptor._nonVolatileGroupId) &&
				Equals(_address, otherAsDescriptor._address) &&
				Equals(_expressionDescriptor, otherAsDescriptor._expressionDescriptor);
		}

		/// <summary>
		/// Built from the name, which Equals compares first.
		/// </summary>
		public override int GetHashCode()
		{
			// Equal descriptors have equal names, so they always produce equal hash codes.
			return _name == null ? 0 : _name.GetHashCode();
		}

		public bool CanParse(TextValue inputValue)
		{
			return _dataTypeDescriptor.CanParse(inputValue);
		}

		public bool IsPartialInputValid(TextValue inputValue)
		{
			return _dataTypeDescriptor.IsPartialInputValid(inputValue);
		}

		public bool IsReadOnly
		{
			get
			{
				return _access == AccessType.ReadOnly;
			}
		}

		public bool IsHidden
		{
			get;
			private set;
		}

		/// <summary>
		/// Only a ReadWrite parameter that has an initial value qualifies.
		/// </summary>
		public bool AllowSettingsCreationFromDefaultValues
		{
			get
			{
				return (IsSetting && _initialValue != null);
			}
		}

		public bool IsSetting
		{
			get
			{
				return _access == AccessType.ReadWrite;
			}
		}

		/// <summary>
		/// Non-numeric types give an empty string; numeric types let the numeric descriptor format
		/// the minimum's constant value with the given format and provider.
		/// </summary>
		public string MinimumString(string numberFormat, IFormatProvider provider)
		{
			if (_dataTypeDescriptor is INumericDescriptor)
			{
				return ((INumericDescriptor)_dataTypeDescriptor).Format(_minimum.ConstantValue, numberFormat, provider);
			}
			return string.Empty;
		}

		/// <summary>
		/// Same rule as MinimumString, applied to the maximum.
		/// </summary>
		public string MaximumString(string numberFormat, IFormatProvider provider)
		{
			if (_dataTypeDescriptor is INumericDescriptor)
			{
				return ((INumericDescriptor)_dataTypeDescriptor).Format(_maximum.ConstantValue, numberFormat, provider);
			}
			return string.Empty;
		}
		#endregion Public Methods
		/// <summary>
		/// Collects every differing aspect and calls the callback once with all of them, or not at
		/// all when none differ. Name, units, description, initial value, address and hidden state
		/// are not compared. Range limits and expressions are skipped when either side is an
		/// enumerated integer, so two parameters differing only in write security and maximum give
		/// [Security, RangeLimit] unless one is enumerated, which gives [Security].
		/// </summary>
		public virtual void Compare(ParameterDescriptor otherDescriptor, ISidDifferencesCallback sidDifferencesCallback)
		{
			List<ParameterDifferenceType> differences = new List<ParameterDifferenceType>();

			if (!Equals(DataTypeDescriptor, otherDescriptor.DataTypeDescriptor))
			{
				differences.Add(ParameterDifferenceType.DataType);
			}

			if (Access != otherDescriptor.Access)
			{
				differences.Add(ParameterDifferenceType.AccessType);
			}

			if (ReadSecurityLevel != otherDescriptor.ReadSecurityLevel || WriteSecurityLevel != otherDescriptor.WriteSecurityLevel)
			{
				differences.Add(ParameterDifferenceType.Security);
			}

			if (!(DataTypeDescriptor is EnumeratedIntegerDescriptor) &&
				!(otherDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor))
			{
				if (!Equals(Minimum, otherDescriptor.Minimum) || !Equals(Maximum, otherDescriptor.Maximum))
				{
					differences.Add(ParameterDifferenceType.RangeLimit);
				}

				if (!Equals(ExpressionDescriptor, otherDescriptor.ExpressionDescriptor))
				{
					differences.Add(ParameterDifferenceType.Expression);
				}
			}

			if (differences.Count > 0)
			{
				sidDifferencesCallback.ParameterChanged(this, otherDescriptor, differences);
			}
		}

		/// <summary>
		/// Returns false, writing a trace line, when a limit names a parameter that is not a key in
		/// the dictionary, when the expression's base parameter is missing, or when a writeable
		/// computed parameter sits on a read-only base. On success it may replace constant limits,
		/// so it changes this descriptor and is not only a check.
		/// </summary>
		internal bool ValidateDependencies(IDictionary parameterDescriptors)
		{
			if (!((_minimum == null || _minimum.ValidateDependencies(parameterDescriptors))
				  && (_maximum == null || _maximum.ValidateDependencies(parameterDescriptors))))
			{
				Trace.WriteLine("Parameter " + Name.DisplayName + " has an invalid minimum or maximum dependency.");
				return false;
			}

			// Are we done validating if there is no expression
			if (ExpressionDescriptor == null)
			{
				return true;
			}

			// A missing key in a non-generic IDictionary indexer gives null, which the check below
			// turns into a failure.
			if (ExpressionDescriptor.ParameterName != null)
			{
				ParameterDescriptor baseDescriptor =
					(ParameterDescriptor)parameterDescriptors[ExpressionDescriptor.ParameterName];

				
				if (baseDescriptor == null)
				{
					Trace.WriteLine(
						Name.DisplayName + " references parameter " + ExpressionDescriptor.ParameterName.DisplayName + " that is not in the SID file.");
					return false;
				}

				// Read-only over read-only and writeable over writeable pass, as does read-only
				// over writeable; only writeable over read-only fails.
				if (baseDescriptor.IsReadOnly && !IsReadOnly)
				{
					Trace.WriteLine("Computed Parameter " + Name.DisplayName + " is writeable but the base parameter isn't.");
					return false;
				}

				DeriveRangeLimits(baseDescriptor);
			}
			else if (_dataTypeDescriptor is IArrayDescriptor)
			{
				// An array type with an expression but no base parameter has its limits reworked
				// against the array's device data type.
				DeriveArrayRangeLimits(((IArrayDescriptor)_dataTypeDescriptor).DeviceDataType);
			}

			return true;
		}

		/// <summary>
		/// Each constant limit is replaced by the base parameter's matching limit passed through
		/// the expression; a limit that names another parameter is left as is. Expects _minimum and
		/// _maximum to be non-null, as GetRangeLimit's defaults provide.
		/// </summary>
		private void DeriveRangeLimits(ParameterDescriptor baseDesc)
		{
			if (ExpressionDescriptor == null)
			{
				return;
			}

			if (_minimum.IsConstant)
			{
				_minimum = DerivedRangeLimit(baseDesc.Minimum.ConstantValue, _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue);
			}

			if (_maximum.IsConstant)
			{
				_maximum = DerivedRangeLimit(baseDesc.Maximum.ConstantValue, _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue);
			}
		}

		/// <summary>
		/// Evaluates the expression on the base limit and keeps the result only if it lies strictly
		/// inside this type's default range; a thrown exception or an out-of-range result falls
		/// back to the default limit. The result is always an inclusive constant. Example: a base
		/// maximum of 100 and an expression that doubles gives 200, well inside the single float
		/// range, so 200 is kept.
		/// </summary>
		private RangeLimitDescriptor DerivedRangeLimit(TextValue baseRangeLimit, TextValue defaultRangeLimit)
		{
			TextValue derivedRangeLimit = defaultRangeLimit;

			try
			{
				TextValue evaluation = ExpressionDescriptor.Evaluate(baseRangeLimit, String.Empty, CultureInfo.InvariantCulture);

				// We don't allow an expression to make something bigger than 32 or 64 bits.
				bool evaluationWithinDataTypeRange =
					evaluation.AsDouble() > _dataTypeDescriptor.DefaultMinimumRangeLimit().ConstantValue.AsDouble() &&
					evaluation.AsDouble() < _dataTypeDescriptor.DefaultMaximumRangeLimit().ConstantValue.AsDouble();

				if (evaluationWithinDataTypeRange)
				{
					derivedRangeLimit = evaluation;
				}
			}
			catch {}

			return new RangeLimitDescriptor(true, derivedRangeLimit);
		}

		/// <summary>
		/// For each constant limit, inverse-evaluates it to a raw device value and evaluates that
		/// raw value forward again, so the stored limit becomes the value the expression gives for
		/// a representable raw value. When the inverse throws ArgumentOutOfRangeException, the
		/// device type's own default limit is used as the raw value; other exceptions propagate to
		/// ValidateDependencies.
		/// </summary>
		private void DeriveArrayRangeLimits(IDataTypeDescriptor deviceDataType)
		{
			if (ExpressionDescriptor == null)
				return;

			if (_minimum != null && _minimum.IsConstant)
			{
				TextValue newRaw;
				try
				{
					newRaw = ExpressionDescriptor.InverseEvaluate(_minimum.ConstantValue,
						CultureInfo.InvariantCulture, deviceDataType);
				}
				catch (ArgumentOutOfRangeException)
				{
					// Just use the device type's minimum
					newRaw = deviceDataType.DefaultMinimumRangeLimit().ConstantValue;
				}

				_minimum = new RangeLimitDescriptor(true,
					ExpressionDescriptor.Evaluate(newRaw, null, CultureInfo.InvariantCulture));
			}

			if (_maximum != null && _maximum.IsConstant)
			{
				TextValue newRaw;
				try
				{
					newRaw = ExpressionDescriptor.InverseEvaluate(_maximum.ConstantValue,
						CultureInfo.InvariantCulture, deviceDataType);
				}
				catch (ArgumentOutOfRangeException)
				{
					// Just use the device type's maximum
					newRaw = deviceDataType.DefaultMaximumRangeLimit().ConstantValue;
				}
				_maximum = new RangeLimitDescriptor(true,
					ExpressionDescriptor.Evaluate(newRaw, null, CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// A null limit gives the default. A constant limit the data type cannot parse throws for
		/// writeable parameters but is replaced by the default for read-only ones. A limit that
		/// names a parameter is returned unchecked, as are parsable constants.
		/// </summary>
		private RangeLimitDescriptor GetRangeLimit(RangeLimitDescriptor limit, RangeLimitDescriptor defaultLimit, string limitName)
		{
			// don't complain if the range limit is not specified.
			if (limit == null)
			{
				return defaultLimit;
			}
			if (limit.IsConstant && !_dataTypeDescriptor.CanParse(limit.ConstantValue))
			{
				if (!IsReadOnly)
				{
					// range limits on writeable parameters must be valid so throw an exception if that's not the case
					throw new ArgumentException(
						string.Format("The {0} range limit is invalid", limitName));
				}

				// for readonly parameters, ignore the range limit (vsgu#609)
				return defaultLimit;
			}
			return limit;
		}

		// We don't want computed parameters that use tiny ints to overflow - they never will.
		// Non-array computed parameters are held as single-precision floats.
		private void FixComputedParamDataType()
		{
			// Array types keep their declared type; every other computed parameter's declared type
			// is discarded.
			if ((_expressionDescriptor != null) && (!(_dataTypeDescriptor is IArrayDescriptor)))
			{
				_dataTypeDescriptor = new FloatDescriptor(FloatDescriptor.PrecisionEnum.Single);
			}
		}
	}
}
