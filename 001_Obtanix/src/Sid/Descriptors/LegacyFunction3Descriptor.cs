/*
 * Describes a function defined by a LegacyFunction3 SID element, built the same way as
 * LegacyFunction2Descriptor. Only InvokeDataItem children are accepted, each parsed by
 * DataItemParser into a local table, and the descriptor needs a name and at least one such item.
 * Parse adds it to a name-keyed table, tracing and skipping it when the constructor throws
 * FormatException.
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
	public class LegacyFunction3Descriptor : IFunctionDescriptor, IParameterDescriptor
	{
		/// <summary>
		/// These unsigned status codes sit at the top of the byte range. They are public, static
		/// and writable, so a change affects every instance.
		/// </summary>
		public static uint		ReadyValue	= 254;
		public static uint		ErrorValue	= 255;

		private ParameterName				_name;
		private ParameterDescriptor			_invokeParameterDescriptor;

		public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
		{
			try
			{
				LegacyFunction3Descriptor function = new LegacyFunction3Descriptor(schemaVersion, functionNode);
				functionDescriptors.Add(function.Name, function);
			}
			catch (FormatException e)
			{
				Trace.WriteLine("FormatException in LegacyFunction3Descriptor: " + e.Message);
			}
		}

		public LegacyFunction3Descriptor(string schemaVersion, XmlNode functionNode)
		{
			Hashtable invokeDataItemDescriptors = new Hashtable();

			// Unknown attributes are traced and ignored rather than rejected.
			foreach (XmlNode node in functionNode.Attributes)
			{
				if (node.Name.Equals("Name"))
				{
					_name = new ParameterName(node.Value);
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected attribute ({0}) in LegacyFunction3 ({1}) in SID file.", node.Name, _name), "SID Parser");
				}
			}

			foreach (XmlNode node in functionNode.ChildNodes)
			{
				if (node.Name.Equals ("InvokeDataItem"))
				{
					new DataItemParser(schemaVersion, node, null, invokeDataItemDescriptors, null).ParseDataItem();
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected child node ({0}) in LegacyFunction3 ({1}) in SID file.", node.Name, _name), "SID Parser");
				}
			}

			// The check runs after all children are parsed, so a nameless element is still fully
			// parsed before it is rejected.
			if (_name == null || invokeDataItemDescriptors.Count < 1)
			{
				Trace.WriteLine(String.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name), "SID Parser");
				throw new FormatException(String.Format("Missing attribute(s) in LegacyFunction3 definition for {0} in SID file.", _name));
			}

			// Only one invoke item is kept; when several exist, which one follows Hashtable order
			// rather than file order.
			IEnumerator iterator = invokeDataItemDescriptors.Values.GetEnumerator();
			iterator.MoveNext();
			_invokeParameterDescriptor = (ParameterDescriptor)iterator.Current;
		}

		public LegacyFunction3Descriptor(
			string name,
			ParameterDescriptor invokeParameterDescriptor)
		{
			_name = new ParameterName(name);
			_invokeParameterDescriptor = invokeParameterDescriptor;
		}

		public ParameterName Name { get { return _name; } }

		public bool SupportsTextSearch { get { return false; } }

		public bool IsHidden { get { return _invokeParameterDescriptor.IsHidden; } }
		public ParameterDescriptor InvokeParameterDescriptor { get { return _invokeParameterDescriptor; } }
	}
}
