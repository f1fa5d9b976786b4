/*
 * Describes a device function with a name, one invoke parameter with its invoke value, further
 * parameters, error messages keyed by integer code, and an optional confirmation message. It is
 * built either from a Function element in a SID file or from ready-made parts. The static Parse
 * builds one from XML and adds it to a shared table keyed by name, dropping any definition that
 * raises FormatException. Data item children are handed to DataItemParser with temporary
 * hashtables, whose ParameterDescriptor values are then moved into this descriptor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class FunctionDescriptor : IFunctionDescriptor, IParameterDescriptor
    {
        public static int ReadyValue;

        private ParameterName _name;
        private ParameterDescriptor _invokeParameterDescriptor;
        private uint _invokeValue;
        private string _confirmationMessage;

        /// <summary>
        /// Both collections start empty. The second constructor replaces them with any non-null
        /// collections it is given.
        /// </summary>
        private ICollection<ParameterDescriptor> _parameterDescriptors = new List<ParameterDescriptor>();
        private Dictionary<int, string> _errorMessages = new Dictionary<int, string>();
        
        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            // Parse Function node
            try
            {
                FunctionDescriptor function = new FunctionDescriptor(schemaVersion, functionNode);
                // Hashtable.Add throws ArgumentException for a name already in the table, and that
                // exception is not caught here, unlike FormatException.
                functionDescriptors.Add(function.Name, function);
            }
            catch (FormatException e)
            {
                Trace.WriteLine("FormatException in FunctionDescriptor: " + e.Message);
            }
        }

        public FunctionDescriptor(string schemaVersion, XmlNode functionNode)
        {
            Hashtable invokeDataItems = new Hashtable();
            Hashtable parameters = new Hashtable();

            // Parse attributes
            foreach (XmlNode attribute in functionNode.Attributes)
            {
                if (attribute.Name.Equals("Name"))
                {
                    _name = new ParameterName(attribute.Value);
                }
                else if (attribute.Name.Equals("InvokeValue"))
                {
                    // Non-numeric text makes XmlConvert throw FormatException, which Parse
                    // catches, so the whole function is dropped.
                    _invokeValue = XmlConvert.ToUInt32(attribute.Value);
                }
                else if (attribute.Name.Equals("ConfirmationMessage"))
                {
                    _confirmationMessage = attribute.Value;
                }
                else
                {
                    // _name is still null here if the Name attribute comes later in attribute
                    // order.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                }
            }

            // Parse internal nodes
            foreach (XmlNode functionChild in functionNode.ChildNodes)
            {
                if (functionChild.Name.Equals("InvokeDataItem"))
                {
                    // The table passed here is read back below, and its values are cast to
                    // ParameterDescriptor.
                    new DataItemParser(schemaVersion, functionChild, null, invokeDataItems, null).ParseDataItem();
                }
                else if (functionChild.Name.Equals("ParameterDataItem"))
                {
                    new DataItemParser(schemaVersion, functionChild, null, parameters, null).ParseDataItem();
                }
                else if (functionChild.Name.Equals("ErrorMessage"))
                {
                    ParseErrorMessage(functionChild);
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in Function ({1}) in SID file.", functionChild.Name, _name), "SID Parser");
                }
            }

            // Make sure that at least the function name, invoke value and invoke parameter were found
            if (_name == null || invokeDataItems.Count < 1 || _invokeValue == 0)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name), "SID Parser");
                throw new FormatException(string.Format("Missing attribute(s) in Function definition for {0} in SID file.", _name));
            }

            // There should only be one InvokeDataItem
            IEnumerator enumerator = invokeDataItems.Values.GetEnumerator();
            // Count was checked to be at least 1, so MoveNext succeeds. Hashtable order is
            // unspecified, so with several InvokeDataItem entries the one taken need not be the
            // first in the file.
            enumerator.MoveNext();           
            _invokeParameterDescriptor = (ParameterDescriptor)enumerator.Current;

            // Convert parameter descriptors in parameters hashtable to a list
            foreach (ParameterDescriptor parameterDescriptor in parameters.Values)
            {
                // Parameter order follows hashtable enumeration, not the order in the document.
                _parameterDescriptors.Add(parameterDescriptor);
            }
        }

        public FunctionDescriptor(string name,
            ParameterDescriptor invokeParameterDescriptor, uint invokeValue,
            ICollection<ParameterDescriptor> parameterDescriptors,
            Dictionary<int, string> errorMessages,
            string confirmationMessage)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
            _invokeValue = invokeValue;
            _confirmationMessage = confirmationMessage;

            if (parameterDescriptors != null)
            {
                // The collections are stored by reference, so later changes to the caller's
                // collections show through here.
                _parameterDescriptors = parameterDescriptors;
            }
            if (errorMessages != null)
            {
                _errorMessages = errorMessages;
            }
        }

        public ParameterName Name => _name;
        public ParameterDescriptor InvokeParameterDescriptor => _invokeParameterDescriptor;
        public uint InvokeValue => _invokeValue;
        public ICollection<ParameterDescriptor> ParameterDescriptors => _parameterDescriptors;
        public Dictionary<int, string> ErrorMessages => _errorMessages;
        /// <summary>
        /// True when the confirmation message holds any non-whitespace text.
        /// </summary>
        public bool RequiresConformation => !string.IsNullOrWhiteSpace(_confirmationMessage);
        public string ConfirmationMessage => _confirmationMessage;

        public bool SupportsTextSearch => false;

        /// <summary>
        /// Returns true if the invoke parameter or any of the function parameters is hidden.  FunctionDescriptor
        /// can't have a Hidden tag so we just check that all of the children are not hidden.
        /// </summary> 
        public bool IsHidden {
            get {
                if (_invokeParameterDescriptor.IsHidden)
                    return true;

                // Returns as soon as the first hidden parameter is found.
                foreach (var parameter in _parameterDescriptors) {
                    if (parameter.IsHidden)
                        return true;
                }

                return false;
            }
        }

        private void ParseErrorMessage(XmlNode errorMessageNode)
        {
            int errorMessageValue = 0;
            string errorMessageString = null;

            foreach (XmlNode attribute in errorMessageNode.Attributes)
            {
                if (attribute.Name.Equals("Value"))
                {
                    // Non-numeric text throws FormatException, which Parse catches, so the whole
                    // function is dropped.
                    errorMessageValue = XmlConvert.ToInt32(attribute.Value);
                }
                else if (attribute.Name.Equals("Message"))
                {
                    errorMessageString = attribute.Value;
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Function ({1}) in SID file.", attribute.Name, _name), "SID Parser");
                }
            }

            // A missing message or a zero code skips the entry with a trace, so code 0 can never
            // be stored.
            if (errorMessageString == null || errorMessageValue == 0)
            {
                Trace.WriteLine(string.Format("Invalid error message in Function ({0}) in SID file.", _name), "SID Parser");
            }
            else
            {
                // Dictionary.Add throws ArgumentException for a repeated code. Parse does not
                // catch that exception because it is not a FormatException.
                _errorMessages.Add(errorMessageValue, errorMessageString);
            }
        }
    }
}
