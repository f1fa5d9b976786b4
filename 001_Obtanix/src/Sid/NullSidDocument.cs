/*
 * Implements ISidDocument for a document that holds no descriptors, and answers only from the
 * identifier given to the constructor. Each descriptor collection comes back empty and is built
 * fresh on every read. The capability flags report that nothing is supported, and a few settings
 * flags return fixed values that steer how callers handle settings. The identifier is the only
 * state kept, so the object needs no setup and disposing it releases nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    public class NullSidDocument : ISidDocument
    {
        /// <summary>
        /// Set once in the constructor; Identifier returns it as is, and the two text properties
        /// below return its ToString.
        /// </summary>
        private readonly ApplicationIdentifier _applicationId;

        public NullSidDocument(ApplicationIdentifier applicationId)
        {
            _applicationId = applicationId;
        }

        #region ISidDocument Members

        /// <summary>
        /// Nothing is held, so there is nothing to release, yet callers can still put it in a using
        /// block like any other document.
        /// </summary>
        public void Dispose()
        {
        }

        public string Specification
        {
            get { return _applicationId.ToString(); }
        }

        public ApplicationIdentifier Identifier
        {
            get { return _applicationId; }
        }

        /// <summary>
        /// Null: this document carries no address for its identifier.
        /// </summary>
        public uint? IdentifierAddress
        {
            get { return null; }
        }

        public string ApplicationDescription
        {
            get { return _applicationId.ToString(); }
        }

        public NonVolatileProtocolType NonVolatileProtocol
        {
            get { return NonVolatileProtocolType.None; }
        }

        public XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration
        {
            get { return new XcpApplicationProtocolConfiguration(); }
        }


        /// <summary>
        /// Each read builds a new empty Hashtable, so two reads never return the same instance and
        /// any entries a caller adds are not kept.
        /// </summary>
        public IDictionary ParameterDescriptors
        {
            get { return new Hashtable(); }
        }

        public IDictionary LookupTableDescriptors
        {
            get { return new Hashtable(); }
        }

        public IDictionary ArrayDescriptors
        {
            get { return new Hashtable(); }
        }

        public SecurityDescriptor SecurityDescriptor
        {
            get { throw new NotImplementedException(); }
        }


        public bool SupportsServlinkSecurity
        {
            get { return false; }
        }

        public bool SupportsXcpSecurity
        {
            get { return false; }
        }

        public IDictionary GroupDescriptors
        {
            get { throw new NotImplementedException(); }
        }

        public bool SupportsGroups
        {
            get { return false; }
        }

        public IDictionary FunctionDescriptors
        {
            get { return new Hashtable(); }
        }

        public IDictionary EventStatusDescriptors
        {
            get { return new Hashtable(); }
        }

        public IDictionary BitVectorEventDescriptors
        {
            get { return new Hashtable(); }
        }

        public IDictionary LogicManagerDescriptors
        {
            get { return new Hashtable(); }
        }

        public IDictionary EnumerationDescriptors
        {
            get
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// Like the Hashtable properties, this gives a new empty dictionary, keyed by
        /// ParameterName, on every read.
        /// </summary>
        public Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors
        {
            get { return new Dictionary<ParameterName, StructureParameterDescriptor>(); }
        }

        /// <summary>
        /// An empty list, so enumerating the settings yields nothing instead of failing.
        /// </summary>
        public IEnumerable<IParameterDescriptor> Settings
        {
            get { return new List<IParameterDescriptor>(); }
        }

        public IFunctionDescriptor NonVolatileGroupSaveFunction
        {
            get { throw new NotImplementedException(); }
        }

        public FunctionDescriptor NonVolatileGroupPrepareFunction
        {
            get { throw new NotImplementedException(); }
        }

        public bool StrictSpecificationCompatibility
        {
            get
            {
                return false;
            }
        }

        public bool AllowSettingsGroupCombinations
        {
            get
            {
                // For a NullSIDDocument (no SID file has been selected) we want=
                // the file dialog to show group files from all documents.
                // That keeps the behavior that we had before.
                return true;
            }
        }

        /// <summary>
        /// Fixed to true, while the partial and default-value creation flags below are fixed to
        /// false.
        /// </summary>
        public bool EnforceStrictSettingsConversion
        {
            get
            {
                return true;
            }
        }

        public bool AllowPartialSettingsCreation
        {
            get
            {
                return false;
            }
        }

        public bool AllowSettingsCreationFromDefaultValues
        {
            get
            {
                return false;
            }
        }

        public uint[] NonVolatileGroupIds
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsMostSignificantByteFirst
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// No lock command is described, so callers get null instead of a descriptor.
        /// </summary>
        public FunctionCommandDescriptor LockIOCommand =>
            null;

        /// <summary>
        /// A get-only auto-property set to false by its initializer; nothing can change it after
        /// construction.
        /// </summary>
        public bool SupportsShutdownDefinition
        {
            get;
        } = false;

        #endregion
    }
}
