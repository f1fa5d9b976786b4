/*
 * Represents a hierarchical parameter name stored as one escaped string in which a single period
 * separates levels and a double period stands for a literal period inside a level. Static helpers
 * escape, join and split such strings, AddSubordinate appends one escaped level, and AsArray,
 * DisplayName and LastSubName decode the stored string on every call. Equality, hashing and
 * ordering all use the escaped string, so two names match only when their escaped forms match
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
	[Serializable]
	[TypeConverter(typeof(ParameterNameConverter))]
	public class ParameterName : ISerializable, IComparable
	{
		#region Constructors

		public const string PropertyDescription =
			"The name of the parameter associated with this component. " +
			"The name is hiearchical and the parts of the name are separated with a period ('.').  " +
			"Periods within a name are represented with two periods ('..'). " +
			"Parameter names are defined by the device application.";

		private const string Delimiter = ".";
		private const char DelimiterChar = '.';
		private const string EscapeSequence = "..";


		public ParameterName()
		{

		}

		public ParameterName(string escapedName)
		{
			if (escapedName != null)
			{
				_delimitedName = escapedName;
			}
		}

		public ParameterName(ParameterName other)
		{
			_delimitedName = other._delimitedName;
		}

		public virtual ParameterName Clone()
		{
			return new ParameterName(this);
		}

		public ParameterName(ParameterName prefix, string suffix)
			: this(prefix)
		{
			AddSubordinate(suffix);
		}

		/// <summary>
		/// Starts empty, and the string constructor leaves it empty when given null.
		/// </summary>
		private string _delimitedName = string.Empty;

		/// <summary>
		/// For example "a.b" becomes "a..b".
		/// </summary>
		public static string EscapeName(string name)
		{
			return name.Replace(Delimiter, EscapeSequence);
		}

		/// <summary>
		/// Does not escape, so both inputs must already be escaped.
		/// </summary>
		public static string ConcatinateWithDelimiter(string name1, string name2)
		{
			return name1 + Delimiter + name2;
		}

		/// <summary>
		/// Escapes every part and needs at least one element; {"x", "a.b"} gives "x.a..b".
		/// </summary>
		public static string ConcatinateWithDelimiter(string[] names)
		{
			string s = EscapeName(names[0]);
			for (int i = 1; i < names.Length; i++)
			{
				s = s + Delimiter + EscapeName(names[i]);
			}
			return s;
		}

		/// <summary>
		/// Reads left to right, so a double period is taken as an escape before any split. "x.a..b"
		/// gives {"x", "a.b"}, and "a...b" gives {"a.", "b"}; a leading period gives an empty first
		/// part.
		/// </summary>
		public static string[] UnconcatinateWithDelimiter(string escapedName)
		{
			List<string> nameParts = new List<string>();
			string s = string.Empty;
			int i = 0;
			while (i < escapedName.Length)
			{
				if (escapedName[i] == DelimiterChar)
				{
					// A single delimiter at the end ends the last part, as any other does.
					if (i < escapedName.Length - 1 && escapedName[i + 1] == DelimiterChar)
					{
						i++;
						s += escapedName[i];
					}
					else
					{
						nameParts.Add(s);
						s = string.Empty;
					}
				}
				else
				{
					s += escapedName[i];
				}
				i++;
			}
			// Only a non-empty final part is added, so an empty name gives an empty array and
			// LastSubName needs a non-empty name.
			if (s.Length > 0)
			{
				nameParts.Add(s);
			}
			return nameParts.ToArray();
		}

		#region Serialization

		public ParameterName(SerializationInfo info, StreamingContext context)
		{
			_delimitedName = info.GetString("_delimitedName");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_delimitedName", _delimitedName);
		}

		#endregion Serialization

		#endregion Constructors

		#region Public Properties

		public virtual string EscapedName
		{
			get
			{
				return _delimitedName;
			}
		}

		#endregion Public Properties
		#region Public Properties

		[Browsable(false)]
		public string[] AsArray
		{
			get
			{
				return UnconcatinateWithDelimiter(EscapedName);
			}
		}

		[Browsable(false)]
		public string DisplayName
		{
			get
			{
				// Turns each double period back into one but keeps separators, so "x.a..b"
				// displays as "x.a.b" and level boundaries are no longer visible.
				return EscapedName.Replace(EscapeSequence, Delimiter);
			}
		}

		[Browsable(false)]
		public string LastSubName
		{
			get
			{
				string[] nameAsArray = AsArray;
				return nameAsArray[nameAsArray.Length - 1];
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// A null or empty suffix is ignored, and the first level added to an empty name gets no
		/// leading separator; "x" plus "a.b" gives "x.a..b".
		/// </summary>
		public void AddSubordinate(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			string escapedSuffix = name.Replace(Delimiter, EscapeSequence);
			if (string.IsNullOrEmpty(_delimitedName))
			{
				_delimitedName = escapedSuffix;
			}
			else
			{
				_delimitedName = _delimitedName + Delimiter + escapedSuffix;
			}
		}

		public override bool Equals(object other)
		{
			ParameterName otherAsName = other as ParameterName;

			if (otherAsName == null)
			{
				return false;
			}
			// Uses ordinal, case-sensitive comparison of the escaped strings.
			return EscapedName.Equals(otherAsName.EscapedName);
		}

		public override int GetHashCode()
		{
			return EscapedName.GetHashCode();
		}

		public override string ToString()
		{
			return DisplayName;
		}

		#endregion Public Methods
		/// <summary>
		/// One shared instance holding the empty name.
		/// </summary>
		public static ParameterName NullParameterName = new ParameterName();

		#region IComparable Members

		/// <summary>
		/// Orders by the escaped strings using the current culture's string comparison.
		/// </summary>
		public int CompareTo(object other)
		{
			ParameterName otherAsName = other as ParameterName;

			if (otherAsName == null)
			{
				return -1;  // for the sake of the sort, this name is less than null
			}
			return EscapedName.CompareTo(otherAsName.EscapedName);
		}

		#endregion
	}
}
