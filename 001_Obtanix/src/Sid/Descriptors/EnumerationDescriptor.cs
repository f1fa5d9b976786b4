using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// These are text values which correspond to integer values.  For example, you could have a data type
    /// with the following valid enumerated values:	OFF (0), PRESTARTED (1), RUNNING (2), FALSE (0), TRUE (1).
    /// <para />
    /// <para>Normally, EnumerationDescriptors are created through the Create methods in the Data Type Manager.</para>
    /// </summary>
    [Serializable]
    public class EnumerationDescriptor
        : ISerializable
    {
        #region Construction

        /// <summary>
        /// Parses an Enumeration element from the SID file.  If valid, adds it to 
        /// the _enumerationDescriptors dictionary.
        /// </summary>
        /// <param name="enumerationNode">The sid file's enumeration node.</param>
        /// <param name="enumerationDescriptors">the keys are enumeration names, the values are EnumerationDescriptor objects.</param>
        /// <param name="namePrefix">string has to go in front of name when we add this thing.</param>
        static public void Parse(XmlNode enumerationNode, Hashtable enumerationDescriptors, string namePrefix)
        {
            try
            {
                EnumerationDescriptor descriptor = new EnumerationDescriptor(enumerationNode, namePrefix);
                enumerationDescriptors.Add(descriptor.Name.EscapedName, descriptor);
            }
            catch(FormatException e)
            {
                Trace.WriteLine("Invalid EnumerationDescriptor: " + e.Message);
            }
        }

        /// <summary>
        /// This constructor is used by ServLink to create an object which
        /// can read and write data to the module.
        /// </summary>
        public EnumerationDescriptor(XmlNode enumerationNode, string namePrefix)
        {
            // Analog is only applied after all attributes are read, because it is ignored when
            // Else is present.
            bool enumIsAnalog = false;

            // look for else = text and name attribute for the enumeration
            foreach (XmlNode attributeNode in enumerationNode.Attributes)
            {
                if (attributeNode.Name.Equals("Name"))
                {
                    // Unlike constant names, this name is neither XML-decoded nor dot-escaped.
                    _name = new ParameterName(namePrefix + attributeNode.Value);
                }
                else if (attributeNode.Name.Equals("Else"))
                {
                    _elseText = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Analog"))
                {
                    // XmlConvert accepts only "true", "false", "1" or "0"; any other text throws
                    // FormatException, which Parse swallows.
                    enumIsAnalog = XmlConvert.ToBoolean(attributeNode.Value);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected attribute ({0}) in Enumeration ({1}) in SID file.",
                            attributeNode.Name,
                            _name),
                        "SID Parser");
                }
            }

            // Validate enumeration node attributes.
            if (_name == null)
            {
                // _name is always null here, so the message shows an empty name.
                Trace.WriteLine(string.Format("Missing Name attribute in Enumeration definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException("Missing attribute(s) in Enumeration definition in SID file.");
            }

            // looks for element name and value attribute for each element.
            var enumElementHash = new Dictionary<string, EnumerationElement>();
            foreach (XmlNode childNode in enumerationNode.ChildNodes)
            {
                if (childNode.Name.Equals("Element"))
                {
                    EnumerationElement enumElement = ParseElement(childNode);
                    // Names must be unique, but values need not be. For example, FALSE(0) and
                    // OFF(0) may both exist, and lookups by number return the first match.
                    if (enumElementHash.ContainsKey(enumElement.Name))
                    {
                        throw new FormatException("Duplicate names in Enumeration definition");
                    }
                    enumElementHash.Add(enumElement.Name, enumElement);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unsupported element ({0}) found in Enumeration ({1}) in SID file.",
                            childNode.Name,
                            _name),
                        "SID Parser");
                }
            }//end of foreach child element handler
            // Dictionary.Values order is not guaranteed to follow insertion order, yet
            // _elements[0] is treated as the default value.
            _elements = enumElementHash.Values.ToArray();

            // Set CLI-mvvm-window enumertion type.
            if (_elseText == null && enumIsAnalog)
            {
                // The analog flag is honoured only when there is no Else text; with Else present,
                // values are always shown by name.
                IsAnalog = true;
            }
        } //end of ParseEnumerationDescriptor

        
        /// <summary>
        /// Available only within couplings with CodeModelExplorer.
        /// </summary>
        public EnumerationDescriptor(string name, IEnumerable<EnumerationElement> elements)
            : this (name, elements, null)
        {
        }

        /// <summary>
        /// Available only within couplings with CodeModelExplorer.
        /// </summary>
        public EnumerationDescriptor(string name, IEnumerable<EnumerationElement> elements, string elseText)
        {
            // A null or empty name maps to the shared null name rather than a new ParameterName.
            _name = string.IsNullOrEmpty(name) ? ParameterName.NullParameterName : new ParameterName(name);
            _elements = elements.ToArray();
            _elseText = elseText;
        }

        /// <summary>
        /// Available only within couplings with CodeModelExplorer.
        /// </summary>
        public EnumerationDescriptor(string name, IDictionary elements)
            : this(name, ToEnumerable(elements), null)
        {
        }
        
        /// <summary>
        /// Available only within couplings with CodeModelExplorer.
        /// </summary>
        public EnumerationDescriptor(string name, IDictionary elements, string elseText)
            : this(name, elements)
        {
            // This is set after chaining to the two-argument overload, which passes a null Else
            // text.
            _elseText = elseText;
        }

        private static IEnumerable<EnumerationElement> ToEnumerable(IDictionary dict)
        {
            var list = new List<EnumerationElement>();
            foreach (DictionaryEntry entry in dict)
            {
                // Every key must be a string and every value a boxed int, or the casts throw
                // InvalidCastException.
                list.Add(new EnumerationElement((string)entry.Key, (int)entry.Value));
            }
            return list;
        }

        #endregion

        #region Serialization
        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected EnumerationDescriptor(SerializationInfo info,
                                        StreamingContext context)
        {
            _name = (ParameterName)info.GetValue("_name", typeof(ParameterName));
            // Else text and Translations are optional, so older streams without these fields still
            // load.
            if (info.Exists("_elseText"))
            {
                _elseText = info.GetString("_elseText");
            }

            if (info.Exists("Translations"))
            {
                Translations = info.GetValue("Translations", typeof(object));
            }

            // Newer binary data.
            Object objects = info.GetValue("_elements", typeof(object));
            // Three stored shapes of _elements are accepted: an array, an ArrayList, or a
            // ListDictionary of name to int. Anything else fails loudly.
            if (objects is EnumerationElement[])
            {
                _elements = (EnumerationElement[])objects;
            }
                // Old CAB compatibility.
            else if (objects is ArrayList)
            {
                _elements = (EnumerationElement[])((ArrayList)objects).ToArray(typeof(EnumerationElement));
            }
                // Old-old CAB compatibility.
            else if (objects is ListDictionary)
            {
                _elements = ToEnumerable((ListDictionary)objects).ToArray();
            }
            else
            {
                throw new InvalidCastException("unexpected serialized type for " + GetType().FullName + "._elements");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_name", _name);
            info.AddValue("_elements", _elements);
            info.AddValue("_elseText", _elseText);
            // _elseText is written even when null; reading back uses GetString, which returns null
            // for it.
            info.AddValue("Translations", Translations);
        }
        #endregion

        #region Static

        /// <summary>Does not represent a part of a real SID file.  Use instances of this object to make code
        /// more readable when the member doesn't care what type it has.</summary>
        public static EnumerationDescriptor NullEnumerationDescriptor
        {
            get
            {
                // Lazy creation without locking, so two threads may each build one. The instances
                // are equal by value.
                if (_nullEnumerationDescriptor == null)
                {
                    _nullEnumerationDescriptor = new EnumerationDescriptor("", new EnumerationElement[] {});
                }

                return _nullEnumerationDescriptor;
            }
        }

        #endregion

        #region Object

        #endregion // object

        #region Public properties

        /// <summary>
        /// The path, containing arbitrary separators (semicolon or dot are supported.)
        /// </summary>
        public ParameterName Name
        {
            get { return _name; }
        }

        /// <summary>
        /// the first is considered default. this property is used for array 
        /// indices also.
        /// </summary>
        public EnumerationElement DefaultInitialValue
        {
            get
            {
                // With no elements there is no default value.
                if (_elements.Length == 0)
                {
                    return null;
                }
                return _elements[0];
            }
        }

        /// <summary>The smallest value of the enumeration.</summary>
        public string MinimumValue
        {
            get
            {
                // With no elements this returns int.MaxValue as text; MaximumValue likewise
                // returns int.MinValue.
                int min = int.MaxValue;
                foreach (EnumerationElement element in _elements)
                {
                    min = Math.Min(element.Value, min);
                }
                return min.ToString();
            }
        }

        /// <summary>The largest value of the enumeration.</summary>
        public string MaximumValue
        {
            get
            {
                int max = int.MinValue;
                foreach (EnumerationElement element in _elements)
                {
                    max = Math.Max(element.Value, max);
                }
                return max.ToString();
            }
        }

        /// <summary>
        /// Needed for CLI-mvvm-window enumertions.  Not useful for C++ GUI.
        /// </summary>
        public bool IsAnalog
        {
            get;
            set;
        }

        /// <summary>
        /// Given an integer, return the matching enumeration element.  Include the name and value.
        /// </summary>
        public EnumerationElement GetEnumElement(int value)
        {
            foreach (EnumerationElement element in _elements)
            {
                if (element.Value == value)
                {
                    return element;
                }
            }

            // An unknown number never throws here. It gets the Else text as its name, or the
            // number itself, for example 7 becomes "7".
            return new EnumerationElement((_elseText != null ? _elseText : value.ToString()), value);
        }

        #endregion

        #region VBTrReplaceMe


        #region PUBLIC


        #region Overloaded Public Operators


        public override bool Equals(object obj)
        {
            EnumerationDescriptor otherDescriptor = obj as EnumerationDescriptor;
            // This is a positional comparison: the same elements in a different order make the
            // descriptors unequal.
            if (otherDescriptor == null
                || !_name.Equals(otherDescriptor._name)
                || _elements.Length != otherDescriptor._elements.Length
                || _elseText != otherDescriptor._elseText)
            {
                return false;
            }

            for (int elementIndex = 0; elementIndex < _elements.Length; ++elementIndex)
            {
                // object might have been serialized with an older, slightly incompatible library
                if (!otherDescriptor._elements[elementIndex].Equals(_elements[elementIndex]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Built from what Equals compares, so equal descriptors hash alike.
            return _name.GetHashCode() ^ _elements.Length ^ (_elseText == null ? 0 : _elseText.GetHashCode());
        }

        #endregion // overloaded operators

        #region Public Properties

        /// <summary>
        /// This is the collection of the enumerations's members.
        /// </summary>
        public EnumerationElement[] Elements
        {
            get { return _elements; }
        }

        /// <summary>
        /// If the enumeration does not match any of the elements, use this.
        /// </summary>
        public string ElseText
        {
            get { return _elseText; }
        }

        #endregion // public properties

        #region Public Methods

        /// <summary>
        /// Returns the string enumeration name that corresponds to the integer.
        /// </summary>
        /// <param name="integerValue">Integer value to be converted to a name.</param>
        /// <returns>The string enum name that corresponds to the integer value.</returns>
        public string GetName(int integerValue, IFormatProvider provider)
        {
            return GetEnumElement(integerValue).Name;
        }
        public string GetName(TextValue nameOrInteger)
        {
            return GetEnumElement(nameOrInteger).Name;
        }
        public int GetValue(TextValue textValue)
        {
            return GetEnumElement(textValue).Value;
        }

        /// <summary>
        /// returns true if the given enumeration element is defined within this enum (it must be equal to one of the elements)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsDefined(EnumerationElement element)
        {
            // This uses element value equality, so both name and value must match.
            return _elements.Contains(element);
        }

        /// <summary>
        /// returs true if the given text is equal to any of the names in this enumeration
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool IsDefined(TextValue text)
        {
            if ( text == null )
            {
                return false;
            }

            foreach( EnumerationElement element in _elements )
            {
                // This is an exact, case-sensitive name match; numbers are never accepted here.
                if ( element.Name == text.ToString() )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the two strings representing an enumeration.
        /// Returns
        /// </summary>
        /// <param name="Name1">One of the names in the enumeration</param>
        /// <param name="Name2">One of the names in the enumeration</param>
        /// <returns>Returns -1 if Name1 comes before Name2, 0 if name1 and name2 are the same, and 1 if name1 comes after name2.</returns>
        public int Compare(TextValue name1, TextValue name2)
        {
            // Both sides are widened to long before comparing. Either side throws
            // ArgumentException if it is neither a name nor an Int32.
            long val1 = (GetValue(name1));
            long val2 = (GetValue(name2));
            return val1.CompareTo(val2);
        }

        /// <summary>
        /// A hack to provide cachabel translations of the enumeration names.
        /// </summary>
        public object Translations
        {
            get;
            set;
        }

        #endregion // public methods

        #endregion // public

        #endregion // vbtrreplaceme

        #region PRIVATE

        #region Private Methods

        /// <summary>
        /// Parses a single Element element from the SID file.  If valid, adds the
        /// enumeration to the enumerationElement array.
        /// </summary>
        /// <param name="elementNode">The sid file's enumeration element node.</param>
        /// <returns>Returns a SingleEnumerationDescriptor with the node's information.</returns>
        private EnumerationElement ParseElement(XmlNode elementNode)
        {
            string name = null;
            int value = 0;
            bool valueSet = false;
            //Parse Element attributes
            foreach (XmlNode attributeNode in elementNode.Attributes)
            {
                //Set name
                if (attributeNode.Name.Equals("Name"))
                {
                    name = attributeNode.Value;
                }
                else if (attributeNode.Name.Equals("Value"))
                {
                    // A value that does not fit Int32 or is not an integer throws here, before the
                    // missing-attribute check.
                    value = XmlConvert.ToInt32(attributeNode.Value);
                    valueSet = true;
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Unexpected Enumeration Element attribute ({0}) in Enumeration ({1}) in SID file.",
                            attributeNode, _name),
                        "SID Parser");
                }
            }//end of foreach attribute

            //validate resulting name and value
            if (name == null || !valueSet)
            {
                Trace.WriteLine(
                    string.Format(
                        "Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.",
                        _name),
                    "SID Parser");
                throw new FormatException(
                    string.Format(
                        "Missing attribute(s) in Enumeration Element definition in Enumeration ({0}) in SID file.",
                        _name));
            }

            return new EnumerationElement(name, value);
        }

        #endregion // private methods

        #region Non-Serialized Private Members And Properties

        private EnumerationElement GetEnumElement(TextValue text)
        {
            long parsedValue;
            // The number is parsed with the text's own culture. Leading and trailing whitespace
            // and a leading sign are allowed.
            bool isNumber = long.TryParse(text.ToString(), NumberStyles.Integer, text.CultureInfo, out parsedValue);

            foreach (EnumerationElement element in _elements)
            {
                // A name match and a numeric match are tried in the same pass, so if an element is
                // named "1" and another has value 1, whichever comes first wins.
                if (element.Name.Equals(text.ToString()) || (isNumber && element.Value == parsedValue))
                {
                    return element;
                }
            }

            // Unlisted numbers are accepted only within the Int32 range. For example, 3000000000
            // parses as a long but throws.
            if (isNumber && parsedValue <= int.MaxValue && parsedValue >= int.MinValue)
			{
				return new EnumerationElement(text.ToString(), (int)parsedValue);
			}
			// This ArgumentException is the signal that CanParse, Format and ConvertToPrimitive
			// rely on.
			throw new ArgumentException();
        }      

        #endregion // private (nonserialized)

        #region Private Data Members And Properties (Serialized)

        private readonly ParameterName _name;

        /// <summary> Text display for else </summary>
        private string _elseText = null; // There is no default elseText. If Else is not found, value should just be displayed.
        
        /// <summary>Which text labels corresponds to which binary representation.  The first is
        /// considered the default value.</summary>		
        private readonly EnumerationElement[] _elements;

        /// <summary>Contains one static instance of this object which can be used to
        /// make xxxDescriptor.xxxMember code more readable.</summary>
        private static EnumerationDescriptor _nullEnumerationDescriptor;

        #endregion // private (serialized)

        #region Overridable methods


        internal IConvertible ConvertToPrimitive(TextValue value)
        {
            try
            {
                // the value could either be an enum name or an integer
                EnumerationElement element = GetEnumElement(value);
                return new Descriptors.EnumerationConvertible(element.Value, element.Name);
            }
            catch (ArgumentException)
            {
                // The Else text itself is accepted as input and returned as a plain string, not as
                // an EnumerationConvertible.
                if (value.ToString().Equals(_elseText))
                {
                    return _elseText;
                }

                // Any other text is handed to AsLong, so its failure behaviour decides the outcome
                // here.
                return new EnumerationConvertible(value.AsLong(), value.ToString());
            }
        }

        #endregion // overridable methods

		#endregion // PRIVATE

        #region Nested Type: EnumerationElement

        /// <summary>A single {name, value} pair</summary>
        [Serializable]
        public class EnumerationElement
        {
            private readonly int _value;
            private readonly string _name;

            /// <summary>Construct a new EnumerationElement.  It will be valid with neither an enumeration 
            /// nor an index set.</summary>
            public EnumerationElement(string name, int value)
            {
                // A null name is rejected so that Equals and GetHashCode can use _name without
                // null checks.
                if(name == null)
                {
                    throw new ArgumentNullException();
                }
                _value = value;
                _name = name;
            }
            
            /// <summary>The integer equivalent for this name.</summary>
            public int Value
            {
                get { 
                    return _value;
                }
            }

            /// <summary>The text equivalent for this number.</summary>
            public string Name
            {
                get{ 
                    return _name;
                }
            }

            /// <summary>Simply returns the Name, but useful for data-binding.</summary>
            public override string ToString()
            {
                return Name;
            }

            /// <summary>Tell the equivilancy of the two objects.</summary>
            public override bool Equals(object obj)
            {
                EnumerationElement ey = obj as EnumerationElement;
                return ey != null
                    && this._value == ey._value
                    && this._name.Equals(ey._name);
            }

            /// <summary>Not carefully tested.</summary>
            public override int GetHashCode()
            {
                // Concatenation can collide; for example ("a1",2) and ("a",12) both hash "a12".
                // This is acceptable because Equals still tells them apart.
                return (_name + _value).GetHashCode();
            }
        }
        #endregion // nested

    }//end of class EnumerationDescriptor
}//end of namespace Obtanix.Sid.Descriptors
