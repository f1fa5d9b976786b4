using System;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid
{
    /// <summary>
    /// The "ApplicationId" is the name used in SID, WST, and other file names/file paths.
    /// SID, WST, and other files written from DQA are auto-named with this "ApplicationId" as opposed to
    /// the Upper Case Application Name string.
    /// This class provides the namespace to define equivalent ApplicationName/"ApplicationId" pairs.
    /// </summary>
    [Serializable]
    public class ApplicationIdentifier : ISerializable
    {
        private string _appIdString = string.Empty;   // could get non-empty from SID constructor
        private string _fileExtension = string.Empty; // could get non-empty from SID constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public ApplicationIdentifier()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="applicationId">Unique string assigned by DQA</param>
        /// <param name="fileExtension">Typically, .sid, .was, etc.</param>
        public ApplicationIdentifier(string applicationId, string fileExtension)
        {
            _appIdString = applicationId;
            _fileExtension = fileExtension;

        }

        /// <summary>
        /// SID names have already gone through the filenameString conversion
        /// </summary>
        public static ApplicationIdentifier CreateFromSidFile(string encodedName, string fileExtension)
        {
            // The name is decoded here, while both filename properties encode it again.
            var app_id = new ApplicationIdentifier(FilenameStringConverter.Decode(encodedName), fileExtension);
            return app_id;
        }

        /// <summary>
        /// Constructor for deserialization
        /// </summary>
        public ApplicationIdentifier(SerializationInfo info, StreamingContext context)
        {
            _appIdString = info.GetString("_appIdString");
            // _fileExtension may be missing from older data, so default to .sid
            _fileExtension = info.Exists("_fileExtension") ? info.GetString("_fileExtension") : ".sid";
        }

        /// <summary>
        /// Serialize
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_appIdString", _appIdString);
            info.AddValue("_fileExtension", _fileExtension);
        }

        /// <summary>
        /// Simple ToString
        /// </summary>
        public override string ToString()
        {
            return _appIdString;
        }

        /// <summary>
        /// Case insensitive equality
        /// </summary>
        public override bool Equals(object obj)
        {
            var app_id = obj as ApplicationIdentifier;
            if (app_id == null) return false;
            // Equality ignores case, and so does the hash code.
            return string.Equals(_appIdString, app_id._appIdString, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        public override int GetHashCode()
        {
            // A null id here would throw, which can happen when the constructor was passed null.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(_appIdString);
        }

        /// <summary>
        /// The application identifier with illegal filename characters encoded
        /// </summary>
        public string AsFilenameWithoutExtension
        {
            get { return FilenameStringConverter.Encode(_appIdString); }
        }

        /// <summary>
        /// The application identifier with illegal filename characters encoded and extension added
        /// </summary>
        public string AsFilename
        {
            get { return FilenameStringConverter.Encode(_appIdString) + _fileExtension; }
        }
	}
}
