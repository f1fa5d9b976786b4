/*
 * Describes a function defined by a LegacyFunction1 SID element: one data item used to invoke it,
 * one used to read its result, and any number of extra parameter data items. The XML constructor
 * sends each child to DataItemParser, which fills one of three tables. Only after all children are
 * read does it require a name plus at least one invoke item and one result item. Parse registers
 * the descriptor in a table keyed by name, dropping it with a trace if that check fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid;

namespace Obtanix.Sid.Descriptors
{
	[Serializable]
	public class LegacyFunction1Descriptor : IFunctionDescriptor, IParameterDescriptor
	{
		/// <summary>
		/// These codes are public, static and writable, so they are shared by every instance;
		/// InvokeReadyValue and InProgressValue are both 0.
		/// </summary>
		public static string	InvokeValue	= "1";
		public static uint		InvokeReadyValue	= 0;
		public static uint		InProgressValue		= 0;
		public static uint		ReadyValue	= 1;
		public static uint		ErrorValue	= 2;

		private ParameterName				_name;
		private ParameterDescriptor			_invokeParameterDescriptor;
		private ParameterDescriptor			_resultParameterDescriptor;
		private IDictionary		_parameterDescriptors;

		/// <summary>
		/// A FormatException is traced and swallowed, leaving functionDescriptors unchanged. A
		/// duplicate name makes Hashtable.Add throw ArgumentException, which is not caught.
		/// </summary>
		public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
		{
			try
			{
				LegacyFunction1Descriptor function = new LegacyFunction1Descriptor(schemaVersion, functionNode);
				functionDescriptors.Add(function.Name, function);
			}
			catch (FormatException e)
			{
				Trace.WriteLine("FormatException in LegacyFunction1Descriptor: " + e.Message);
			}
		}

		public LegacyFunction1Descriptor(string schemaVersion, XmlNode functionNode)
		{
			Hashtable invokeDataItemDescriptors = new Hashtable();
			Hashtable resultDataItemDescriptors = new Hashtable();

			_parameterDescriptors = new Hashtable();

			// _name is still null while any attributes before Name are traced, so those messages
			// show it blank.
			foreach (XmlNode node in functionNode.Attributes)
			{
				if (node.Name.Equals("Name"))
				{
					_name = new ParameterName(node.Value);
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected attribute ({0}) in LegacyFunction1 ({1}) in SID file.", node.Name, _name), "SID Parser");
				}
			}

			foreach (XmlNode node in functionNode.ChildNodes)
			{
				if (node.Name.Equals ("InvokeDataItem"))
				{
					new DataItemParser(schemaVersion, node, null, invokeDataItemDescriptors, null).ParseDataItem();
				}
				else if (node.Name.Equals ("ResultDataItem"))
				{
							new DataItemParser(schemaVersion, node, null, resultDataItemDescriptors, null).ParseDataItem();
				}
				else if (node.Name.Equals ("ParameterDataItem"))
				{
					new DataItemParser(schemaVersion, node, null, _parameterDescriptors, null).ParseDataItem ();
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected child node ({0}) in LegacyFunction1 ({1}) in SID file.", node.Name, _name), "SID Parser");
				}
			}

			if (_name == null || invokeDataItemDescriptors.Count < 1 || resultDataItemDescriptors.Count < 1)
			{
				Trace.WriteLine(String.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name), "SID Parser");
				throw new FormatException(String.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name));
			}

			// When several invoke or result items were parsed, the one taken is whichever the
			// Hashtable enumerates first, which need not be the first in the file.
			IEnumerator iterator = invokeDataItemDescriptors.Values.GetEnumerator();
			iterator.MoveNext();
			_invokeParameterDescriptor = (ParameterDescriptor)iterator.Current;

			iterator = resultDataItemDescriptors.Values.GetEnumerator();
			iterator.MoveNext();
			_resultParameterDescriptor = (ParameterDescriptor)iterator.Current;

		}

		public LegacyFunction1Descriptor(
			string name,
			ParameterDescriptor invokeParameterDescriptor,
			ParameterDescriptor resultParameterDescriptor,
			IDictionary	parameterDescriptors)
		{
			_name = new ParameterName(name);
			_invokeParameterDescriptor = invokeParameterDescriptor;
			_resultParameterDescriptor = resultParameterDescriptor;
			// The table is stored by reference, not copied.
			_parameterDescriptors = parameterDescriptors;
		}

		public ParameterName Name { get { return _name; } }

		public bool SupportsTextSearch { get { return false; } }

		/// <summary>
		/// Hidden state comes from the invoke item alone.
		/// </summary>
		public bool IsHidden { get { return _invokeParameterDescriptor.IsHidden; } }
		public ParameterDescriptor InvokeParameterDescriptor { get { return _invokeParameterDescriptor; } }
		public ParameterDescriptor ResultParameterDescriptor { get { return _resultParameterDescriptor; } }
        public IDictionary ParameterDescriptors { get { return _parameterDescriptors; } }
	}
}
