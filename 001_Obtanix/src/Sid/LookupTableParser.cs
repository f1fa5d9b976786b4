/*
 * Reads one LookupTable element and adds a LookupTableDescriptor to the shared table dictionary,
 * provided it checks out against the arrays and parameters parsed earlier. ParseTable first runs
 * Parse to collect the output array name and the Index entries. It then runs ValidateLookupTable
 * to resolve them to descriptors, and only then builds and registers the descriptor. Every problem
 * is written to trace and causes the table to be skipped rather than an exception to be thrown.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class LookupTableParser
    {
        private readonly XmlNode _tableNode;
        /// <summary>
        /// The index lists run in parallel: entry i of each belongs to the i-th Index element, in
        /// document order.
        /// </summary>
        private readonly List<ParameterDescriptor> _indexArrayDescriptors = new List<ParameterDescriptor>(2);
        private readonly List<ParameterName> _inputParameterNames = new List<ParameterName>(2);
        private readonly List<ParameterName> _indexArrayNames = new List<ParameterName>(2);
        private ParameterName _outputArrayName;
        private ParameterDescriptor _outputArrayDescriptor;
        private readonly Hashtable _arrayDescriptors;
        private readonly Hashtable _paramDescriptors;
        private readonly Hashtable _lookupTableDescriptors;
        public LookupTableParser(XmlNode tableNode, Hashtable lookupTableDescriptors, Hashtable arrayDescriptors, Hashtable paramDescriptors )
        {
            this._tableNode = tableNode;
            this._arrayDescriptors = arrayDescriptors;
            this._paramDescriptors = paramDescriptors;
            this._lookupTableDescriptors = lookupTableDescriptors;
        }
        /// <summary>
        /// When a descriptor with the same name is already registered, the first definition is kept
        /// and this one is traced and dropped.
        /// </summary>
        public void ParseTable()
        {
            if (!Parse())
                return;

            if (!this.ValidateLookupTable())
                return;

            LookupTableDescriptor ltd
            = new LookupTableDescriptor(this._outputArrayDescriptor, this._indexArrayDescriptors.ToArray(), this._inputParameterNames.ToArray() );

            if (this._lookupTableDescriptors.Contains(ltd.Name))
            {
                Trace.WriteLine($"Lookup Table ({this._outputArrayName}) is defined more than once in SID file.", "SID Parser");
                return;
            }
            this._lookupTableDescriptors.Add( ltd.Name, ltd );
        }
        /// <summary>
        /// The output array name is used exactly as written, without any namespace prefix. A single
        /// Index with a missing attribute makes the whole table fail.
        /// </summary>
        private bool Parse()
        {
            foreach ( XmlNode attrNode in this._tableNode.Attributes )
            {
                if (attrNode.Name.Equals("OutputArray"))
                {
                    this._outputArrayName = new ParameterName(attrNode.Value);
                }
                else
                {
                    Trace.WriteLine($"Unexpected attribute ({attrNode.Name}) in Lookup Table ({this._outputArrayName}) in SID file.", "SID Parser");
                }
            }
            if (this._outputArrayName == null)
            {
                Trace.WriteLine("Missing output array name attribute in Lookup Table definition in SID file.", "SID Parser"); 
                return false;
            }

            foreach ( XmlNode elementNode in this._tableNode.ChildNodes )
            {
                if (elementNode.Name.Equals("Index"))
                {
                    if (!this.ParseIndex(elementNode))
                        return false;
                }
                else
                {
                    Trace.WriteLine($"Unsupported Element ({elementNode.Name}) found in Namespace ({this._outputArrayName}) in SID file.", "SID Parser");
                }
            }

            return true;
        }
        private bool ParseIndex(XmlNode indexNode)
        {
            string indexText       = null;
            string inputText       = null;

            foreach (XmlNode attrNode in indexNode.Attributes)
            {
                if (attrNode.Name.Equals("Name"))
                {
                    indexText = attrNode.Value;
                }
                else if (attrNode.Name.Equals("Input"))
                {
                    inputText = attrNode.Value;
                }
                else
                {
                    Trace.WriteLine($"Unexpected Lookup Table Index attribute ({attrNode}) in Lookup Table ({this._outputArrayName}) in SID file.", "SID Parser");
                }
            }

            if ((indexText == null) || (inputText == null))
            {
                Trace.WriteLine($"Missing attribute(s) in Lookup Table Index definition in Lookup Table ({this._outputArrayName}) in SID file.", "SID Parser");
                return false;
            }

            this._indexArrayNames.Add(new ParameterName(indexText));
            this._inputParameterNames.Add(new ParameterName(inputText));
            return true;
        }

        private bool ValidateLookupTable()
        {
            // validate in order
            // - The output array exists.
            // - there is at least one index.
            // - for each index the index array exists.
            // - the output array size = product of index array sizes, or product of index array sizes minus one.
            // - for each index, if an input is present, the input parameter exists.

            if (this._arrayDescriptors.ContainsKey(this._outputArrayName))
            {
                this._outputArrayDescriptor = (ParameterDescriptor)this._arrayDescriptors[this._outputArrayName];
            }
            else
            {
                Trace.WriteLine($"Cannot find Lookup Table output array ({this._outputArrayName}) in SID file.", "SID Parser");
                return false;
            }
            if (this._indexArrayNames.Count < 1)
            {
                Trace.WriteLine($"Incomplete lookup table definition in Lookup Table ({this._outputArrayName}) in SID file.", "SID Parser");
                return false;
            }

            if (!this.ValidateIndexArrayNames())
                return false;

            if (!this.ValidateArraySizes())
                return false;

            if (!this.ValidateInputNames())
                return false;

            return true;
        }
        /// <summary>
        /// Looking up an absent name in a Hashtable yields null, which fails the type test. Each
        /// index array found is marked monotonic-restricted at once, so the flag stays set even if
        /// a later size or input check rejects the table.
        /// </summary>
        private bool ValidateIndexArrayNames()
        {
            foreach (ParameterName indexName in this._indexArrayNames)
            {
                if (this._arrayDescriptors[indexName] is ParameterDescriptor pd)
                {
                    ((IArrayDescriptor)pd.DataTypeDescriptor).IsMonotonicRestricted = true;
                    this._indexArrayDescriptors.Add( pd );
                }
                else
                {
                    Trace.WriteLine($"Lookup Table Index ({indexName}) was not defined prior to defining Lookup Table ({this._outputArrayName}) in SID file.", "SID Parser");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The output size must equal either the product of the index sizes or the product of each
        /// size minus one. Example: index arrays of 3 and 4 give 12 and 2 × 3 = 6, so an output
        /// array of 12 or 6 elements passes.
        /// </summary>
        private bool ValidateArraySizes()
        {
            int totalSize   = 1;
            int totalLength = 1;

            foreach (ParameterDescriptor pd in this._indexArrayDescriptors)
            {
                totalSize   *= ((IArrayDescriptor)pd.DataTypeDescriptor).Size;
                totalLength *= ((IArrayDescriptor)pd.DataTypeDescriptor).Size-1;
            }

            if ((((IArrayDescriptor)this._outputArrayDescriptor.DataTypeDescriptor).Size != totalSize) &&
                (((IArrayDescriptor)this._outputArrayDescriptor.DataTypeDescriptor).Size != totalLength))
            {
                Trace.WriteLine($"Lookup Table Output ({this._outputArrayName}) is not of the proper size for the defined Lookup Table Index(s) in the SID file.", "SID Parser");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inputs are looked up only among ordinary parameters, so each input must appear earlier
        /// in the document than the table.
        /// </summary>
        private bool ValidateInputNames()
        {
            foreach (var inputName in _inputParameterNames)
            {
                if (inputName != null)
                {
                    if (!this._paramDescriptors.ContainsKey(inputName))
                    {
                        Trace.WriteLine($"Lookup Table Input ({inputName}) was not defined prior to defining Lookup Table ({this._outputArrayName}) in SID file.", "SID Parser");
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
