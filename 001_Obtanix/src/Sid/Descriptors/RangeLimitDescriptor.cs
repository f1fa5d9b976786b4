/*
 * Describes one end of a parameter's allowed range, either as a constant value or as a reference
 * to another parameter by name, together with whether the bound itself is allowed. Parse builds
 * constant limits from a SID XML node and rejects parameter references; references can come only
 * from the constructors or deserialization. IsConstant depends solely on whether a parameter name
 * is set, and ValidateDependencies checks that such a name is a key in the descriptor dictionary.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
	[Serializable]
	[TypeConverter(typeof(RangeLimitDescriptorConverter))]
	public class RangeLimitDescriptor : ISerializable
	{
		#region Private Fields

		private bool _inclusive;
		private TextValue _value;
		private ParameterName _parameterName;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// A node with no attributes is read as its inner text. Otherwise the node needs children,
		/// only the Inclusive attribute is used (others are traced), and the first child's name
		/// decides: Constant gives a constant limit, ParameterValue throws
		/// InvalidOperationException, anything else throws XmlException. Inclusive defaults to
		/// true.
		/// </summary>
		public static RangeLimitDescriptor Parse(XmlNode rangeLimitNode, string dataItemName, IDataTypeDescriptor dataTypeDescriptor)
		{
			bool inclusive = true;
			if (rangeLimitNode.Attributes.Count < 1)
			{
				return new RangeLimitDescriptor(
						inclusive,
						dataTypeDescriptor.CreateValue(rangeLimitNode.InnerText));
			}
			if (!rangeLimitNode.HasChildNodes)
			{
				throw new XmlException(
					string.Format(
						"Invalid Range Limit Node in Data Item ({0}) in SID file.",
					dataItemName));
			}

			foreach (XmlNode attNode in rangeLimitNode.Attributes)
			{
				if (attNode.Name.Equals("Inclusive"))
				{
					inclusive = XmlConvert.ToBoolean(attNode.Value);
				}
				else
				{
					Trace.WriteLine(
						string.Format(
							"Unexpected range attribute ({0}) in Data Item ({1}) in SID file.",
							attNode, dataItemName),
						"SID Parser");
				}
			}

			if (rangeLimitNode.ChildNodes[0].Name.Equals("Constant"))
			{
				return new RangeLimitDescriptor(
					inclusive,
					dataTypeDescriptor.CreateValue(rangeLimitNode.ChildNodes[0].InnerText));
			}
			else if (rangeLimitNode.ChildNodes[0].Name.Equals("ParameterValue"))
			{
				throw new InvalidOperationException("Parameter based range limits are not supported");
			}
			else
			{
				throw new XmlException(
					string.Format(
					"Unexpected range type node ({0}) in Data Item ({1}) in SID file.",
					rangeLimitNode.ChildNodes[0],
					dataItemName));
			}
		}

		/// <summary>
		/// The value must not be null; the parameter name stays null, so IsConstant is true.
		/// </summary>
		public RangeLimitDescriptor(bool inclusive, TextValue value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			_inclusive = inclusive;
			_value = value;
		}

		/// <summary>
		/// A null name, or one whose escaped form is empty, is rejected; _value stays null, so
		/// ConstantValue is null for these limits.
		/// </summary>
		public RangeLimitDescriptor(bool inclusive, ParameterName parameterName)
		{
			if (parameterName == null || string.IsNullOrEmpty(parameterName.EscapedName))
			{
				throw new ArgumentNullException("parameterName");
			}

			_inclusive = inclusive;
			_parameterName = parameterName;
		}

		/// <summary>
		/// No checks: either argument may be null, and IsConstant still depends only on
		/// parameterName.
		/// </summary>
		public RangeLimitDescriptor(bool inclusive, TextValue value, ParameterName parameterName)
		{
			_value = value;
			_inclusive = inclusive;
			_parameterName = parameterName;
		}

		#region Serialization

		protected RangeLimitDescriptor(SerializationInfo info, StreamingContext context)
		{
			_parameterName = (ParameterName)info.GetValue("_parameterName", typeof(ParameterName));
			// When "_value" does not read as a TextValue it is read as a string and wrapped, so
			// _value is never left as a raw string.
			if (info.CanGetValue("_value", typeof(TextValue)))
			{
				_value = (TextValue)info.GetValue("_value", typeof(TextValue));
			}
			else
			{
				_value = new TextValue(info.GetString("_value"));
			}
			_inclusive = info.GetBoolean("_inclusive");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_parameterName", _parameterName);
			info.AddValue("_value", _value);
			info.AddValue("_inclusive", _inclusive);
		}

		#endregion Serialization

		#endregion Constructors

		#region Public Properties

		public TextValue ConstantValue
		{
			get
			{
				return _value;
			}
		}

		[Browsable(false)]
		public ParameterName ParameterName
		{
			get
			{
				return _parameterName;
			}
		}

		public bool Inclusive
		{
			get
			{
				return _inclusive;
			}
		}

		[Browsable(false)]
		public bool IsConstant
		{
			get
			{
				return _parameterName == null;
			}
		}
		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Null fields on both sides compare equal via the static object.Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			RangeLimitDescriptor rangeLimitDescriptor = obj as RangeLimitDescriptor;
			if (rangeLimitDescriptor == null)
			{
				return false;
			}
			return
				_inclusive == rangeLimitDescriptor._inclusive
				&& Equals(_value, rangeLimitDescriptor._value)
				&& Equals(_parameterName, rangeLimitDescriptor._parameterName);
		}

		/// <summary>
		/// Built from what Equals compares.
		/// </summary>
		public override int GetHashCode()
		{
			return _inclusive.GetHashCode() ^ (_value == null ? 0 : _value.GetHashCode()) ^ (_parameterName == null ? 0 : _parameterName.GetHashCode());
		}

		#endregion Public Methods
		/// <summary>
		/// Constant limits always pass; otherwise the named parameter must be a key of the
		/// dictionary, matched through ParameterName equality on the escaped string.
		/// </summary>
		internal bool ValidateDependencies(IDictionary parameterDescriptors)
		{
			if (IsConstant)
			{
				return true;
			}
			else
			{
				return parameterDescriptors.Contains(_parameterName);
			}
		}
	}
}
