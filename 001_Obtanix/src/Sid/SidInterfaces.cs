/*
 * Declares the contracts for loading and comparing SID documents. A provider finds or opens
 * ISidDocument instances by application identifier, specification strings or file path. An
 * ISidReader reports progress, the finished document or an error through events rather than return
 * values. ISidDocument exposes a loaded document's descriptors and conversion policy flags, and
 * comparisons report each parameter's outcome through ISidDifferencesCallback. IUserMessages
 * collects errors, warnings and information with separate counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    /// <summary>
    /// Total is unsigned while count is signed, so a handler computing a ratio must convert one of
    /// them, for example 50 of 200 entries giving 25 percent.
    /// </summary>
    public delegate bool ProgressDelegate(uint totalEntries, int count);

    public interface IParameterDescriptor
    {
        ParameterName Name { get; }
        bool SupportsTextSearch { get; }
        bool IsHidden { get; }
    }

    public interface ISidDifferencesCallback
    {
        /// <summary>
        /// Removed passes only the other document's descriptor and Added only the reference one's,
        /// since the parameter exists on one side alone; Changed gets both plus the difference
        /// kinds.
        /// </summary>
        void ParameterRemoved(IParameterDescriptor otherParameterDescriptor);
        void ParameterAdded(IParameterDescriptor referenceParameterDescriptor);
        void ParameterChanged(IParameterDescriptor referenceParameterDescriptor, IParameterDescriptor otherParameterDescriptor, IEnumerable<ParameterDifferenceType> differences);
    }

    public interface ISidDocument : IDisposable
    {
        string Specification { get; }
        ApplicationIdentifier Identifier { get; }
        uint? IdentifierAddress { get; }
        string ApplicationDescription { get; }
        NonVolatileProtocolType NonVolatileProtocol { get; }
        /// <summary>
        /// These collections are non-generic IDictionary, so callers cast the values, as
        /// SidDocumentwSettingsGroup does to ParameterDescriptor; only
        /// StructureParameterDescriptors is typed.
        /// </summary>
        IDictionary ParameterDescriptors { get; }
        IDictionary LookupTableDescriptors { get; }
        IDictionary ArrayDescriptors { get; }
        IEnumerable<IParameterDescriptor> Settings { get; }
        SecurityDescriptor SecurityDescriptor { get; }
        bool SupportsServlinkSecurity { get; }
        bool SupportsXcpSecurity { get; }
        IDictionary GroupDescriptors { get; }
        bool SupportsGroups { get; }
        IDictionary FunctionDescriptors { get; }
        IDictionary EventStatusDescriptors { get; }
        IDictionary BitVectorEventDescriptors { get; }
        IDictionary LogicManagerDescriptors { get; }
        Dictionary<ParameterName, StructureParameterDescriptor> StructureParameterDescriptors { get; }
        IFunctionDescriptor NonVolatileGroupSaveFunction { get; }
        FunctionDescriptor NonVolatileGroupPrepareFunction { get; }
        bool StrictSpecificationCompatibility { get; }
        bool AllowPartialSettingsCreation { get; }
        bool AllowSettingsGroupCombinations { get; }
        bool EnforceStrictSettingsConversion { get; }
        bool AllowSettingsCreationFromDefaultValues { get; }
        uint[] NonVolatileGroupIds { get; }
        bool IsMostSignificantByteFirst { get; }
        XcpApplicationProtocolConfiguration XcpApplicationProtocolConfiguration { get; }
        FunctionCommandDescriptor LockIOCommand { get; }
        bool SupportsShutdownDefinition { get; }
    }

    public interface ISidDocumentProvider : IDisposable
    {
        bool IsOneAndOnlySidProvider { get; }
        ISidDocument GetSidDocument(ApplicationIdentifier identifier);
        Dictionary<string, ISidDocument> GetAllCompatibleSidDocuments(string[] specifications);
        List<ISidDocument> GetFirstCompatibleSidDocuments(string[] specifications);
        SidFileProperties[] GetSidFileProperties();
        ISidDocument OpenSidDocument(string sidFilePath);
        /// <summary>
        /// Returns nothing, so the document arrives through the supplied reader's Finished event.
        /// </summary>
        void ReadSidFile(ISidReader _sidReader, ApplicationIdentifier ApplicationId);
    }

    public interface ISidReader
    {
        event ProgressDelegate ProgressChanged;
        event Action<ISidDocument> Finished;
        event Action<string> Error;
        /// <summary>
        /// The answer comes through the callback instead of a return value.
        /// </summary>
        void IsSidAvailable(Action<bool> isSidAvailableDelegate);
        void Read(string sidFilePath);
    }

    public interface IUserMessages
    {
        void AddError(string error);
        void AddWarning(string warning);
        void AddInformation(string information);
        /// <summary>
        /// ContainsMessages covers all three kinds, while the counts report each kind separately.
        /// </summary>
        bool ContainsMessages { get; }
        int ErrorCount { get; }
        int WarningCount { get; }
        int InformationCount { get; }
        string ErrorsAsString { get; }
    }
}
