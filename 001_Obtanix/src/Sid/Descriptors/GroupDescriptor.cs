/*
 * Builds a named group of parameter names, either from a SID XML element's Name and Type
 * attributes and Parameter children or directly from supplied values. Parse wraps the XML
 * constructor and registers the result in a caller's dictionary under its name. The constructor
 * checks for a name before reading any children, so a nameless group never collects parameters.
 * IncludesParameter and ParameterNames then answer membership questions against the collected
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Group Descriptor
    /// </summary>
    [Serializable]
    public class GroupDescriptor
    {
        private string _name;
        private GroupType _type;
        private List<ParameterName> _paramNames = new List<ParameterName>();

        public enum GroupType
        {
            Settings
        }


        /// <summary>
        /// Only FormatException is traced and rethrown here. A duplicate name makes
        /// groupDescriptors.Add fail, which the IDictionary contract defines as ArgumentException,
        /// and that exception passes through untraced.
        /// </summary>
        public static void Parse(XmlNode groupNode, IDictionary groupDescriptors)
        {
            try
            {
                GroupDescriptor group = new GroupDescriptor(groupNode);
                // The key is the name at this moment; setting Name later does not re-key the
                // dictionary entry.
                groupDescriptors.Add(group.Name, group);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in FunctionDescriptor: " + e.Message);
                throw (e);
            }
        }


        public GroupDescriptor(XmlNode groupNode)
        {
            // Attributes are read in document order, so if Type comes before Name, the trace
            // messages show a blank group name.
            foreach (XmlNode node in groupNode.Attributes)
            {
                if (node.Name.Equals("Name"))
                {
                    _name = node.Value;
                }
                else if (node.Name.Equals("Type"))
                {
                    // An unrecognised value is only traced. _type keeps its default, which is
                    // Settings because that is the enum's sole member, so such a group still
                    // reports Settings.
                    if (node.Value.Equals("Settings"))
                    {
                        _type = GroupType.Settings;
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("Unexpected attribute value ({0}) in Group ({1}) in SID file.", node.Value, _name), "SID Parser");
                    }
                }
                else
                {
                    Trace.WriteLine(String.Format("Unexpected attribute ({0}) in Group ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }
            if (_name == null)
            {
                Trace.WriteLine("Missing name attribute in Group definition in SID file.", "SID Parser");
                throw new FormatException("Missing name attribute in Group definition in SID file.");
            }

            // Every child other than Parameter, including comment or text nodes, is traced and
            // ignored. Repeated Parameter children each add an entry, duplicates included.
            foreach (XmlNode node in groupNode.ChildNodes)
            {
                if (node.Name.Equals("Parameter"))
                {
                    ParseParameter(node);
                }
                else
                {
                    Trace.WriteLine(String.Format("Unsupported element ({0}) found in Group Definition ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }
        }

        public GroupDescriptor(string name, GroupType type, List<ParameterName> paramNames)
        {
            _name = name;
            // The list is kept by reference, so the caller's later changes to it show through
            // ParameterNames and IncludesParameter.
            _paramNames = paramNames;
            _type = type;
        }

        [Description("A user will select this name from a list for group operations")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        [Description("The service tool will use this type to determine what operations are possible on this group.")]
        public GroupType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        [Browsable(false)]
        public List<ParameterName> ParameterNames
        {
            get
            {
                // Returns the live list, not a copy, so additions made through it change what
                // IncludesParameter reports.
                return _paramNames;
            }
        }

        public bool IncludesParameter(ParameterName paramName)
        {
            // Matching relies on ParameterName's equality through List.Contains.
            return _paramNames.Contains(paramName);
        }

        public override string ToString()
        {
            return _name;
        }

        public override int GetHashCode()
        {
            // Equals is not overridden, so the inherited identity hash keeps the two consistent.
            return base.GetHashCode();
        }

        private void ParseParameter(XmlNode parameterNode)
        {
            string parameterName = parameterNode.InnerText;
            if (parameterName == null)
            {
                Trace.WriteLine(String.Format("Missing parameter name in Parameter definition in Group ({0}) in SID file.", _name), "SID Parser");
                return;
            }

            _paramNames.Add(new ParameterName(parameterName));
        }
    }
}
