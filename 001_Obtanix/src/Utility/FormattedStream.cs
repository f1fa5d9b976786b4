/*
 * Wraps a stream that begins with a fixed 10-byte header: an 8-byte format type followed by a
 * 2-byte version, both little-endian. The single-stream constructor reads the header at once, and
 * the other two constructors write it at once. After that, reads and writes pass straight through,
 * while Position, Length, SetLength and Seek from the beginning are shifted by the header size, so
 * callers see offset 0 as the first byte after the header. This relies on the header sitting at
 * the very start of the underlying stream.
 */
using System;
using System.IO;

namespace Obtanix.Utility
{
    public class FormattedStream : Stream
    {
        /// <summary>
        /// Each value is written as the first eight header bytes and read back as the same number;
        /// reading a value not listed here still casts without error.
        /// </summary>
        public enum FormatTypes : ulong
        {
            Setting = 14004345274117732884UL,
            ToolDocument = 14004345274117732885UL,
            GZipXmlSid = 14004345274117732886UL,
            Bindings = 14004345274117732887UL,
            ApplicationProperties = 14004345274117732888UL,
            SealedTool = 14004345274117732889UL,
            DataLog = 14004345274117732896UL,
            DataLogRecovery = 14004345274117732897UL,
            Application = 14004345274117732898UL,
            UpdatePackage = 14004345274117732899UL,
            UpdateProject = 14004345274117732900UL,
        }

        private readonly Stream _stream;
        private ushort _version;
        private FormatTypes _formatType;
        private const int SizeOfFormat = 8;
        private const int SizeOfVersion = 2;
        private const int SizeOfFormatInfo = SizeOfFormat + SizeOfVersion;

        /// <summary>
        /// The stream must be at its header when this runs, as the header is read from the current
        /// position.
        /// </summary>
        public FormattedStream(Stream stream)
        {
            _stream = stream;
            ReadFormat();
        }

        public FormattedStream(Stream stream, FormatTypes formatType, ushort version) : this(stream, stream, formatType, version)
        {
        }

        /// <summary>
        /// The header goes to baseStream, but all later data goes to stream, so the two can be
        /// different objects layered over the same output.
        /// </summary>
        public FormattedStream(Stream baseStream, Stream stream, FormatTypes formatType, ushort version)
        {
            _stream = stream;
            _formatType = formatType;
            _version = version;
            WriteFormat(baseStream);
        }

        public ushort Version
        {
            get { return _version; }
        }

        public FormatTypes FormatType
        {
            get { return _formatType; }
        }

        public override bool CanRead
        {
            get { return _stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _stream.CanWrite; }
        }

        public override long Position
        {
            // For example, an underlying position of 25 is reported as 15.
            get { return _stream.Position - SizeOfFormatInfo; }
            set { _stream.Position = value + SizeOfFormatInfo; }
        }

        public override long Length
        {
            get { return _stream.Length - SizeOfFormatInfo; }
        }

        /// <summary>
        /// Only the data stream is closed; a separate baseStream given to the constructor is left
        /// open.
        /// </summary>
        public override void Close()
        {
             _stream.Close();
        }

        private void WriteFormat(Stream stream)
        {
            var formatBytes = BitConverter.GetBytes((ulong)_formatType);
            // Reversing on big-endian machines keeps the header little-endian on every platform.
            if (!BitConverter.IsLittleEndian) Array.Reverse(formatBytes);
            stream.Write(formatBytes, 0, formatBytes.Length);

            var versionBytes = BitConverter.GetBytes(_version);
            if (!BitConverter.IsLittleEndian) Array.Reverse(versionBytes);
            stream.Write(versionBytes, 0, versionBytes.Length);
        }

        private void ReadFormat()
        {
            // A read may return fewer bytes than asked for, so each part is read until it is full
            // or the stream ends.
            var formatData = new byte[SizeOfFormat];
            // With throwing turned off, a stream shorter than the header leaves the unread bytes
            // at zero instead of failing.
            _stream.ReadAtLeast(formatData, formatData.Length, false);
            if (!BitConverter.IsLittleEndian) Array.Reverse(formatData);
            _formatType = (FormatTypes)BitConverter.ToUInt64(formatData, 0);

            var versionData = new byte[SizeOfVersion];
            _stream.ReadAtLeast(versionData, versionData.Length, false);
            if (!BitConverter.IsLittleEndian) Array.Reverse(versionData);
            _version = BitConverter.ToUInt16(versionData, 0);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Only seeks from the beginning are shifted past the header. Seeks from the current
            // position or the end pass through unchanged. The position returned hides the header,
            // as Position does.
            if (origin == SeekOrigin.Begin) return _stream.Seek(offset + SizeOfFormatInfo, origin) - SizeOfFormatInfo;
            return _stream.Seek(offset, origin) - SizeOfFormatInfo;
        }

        public override void SetLength(long value)
        {
            // Adding the header size keeps the header intact, so SetLength(0) leaves only the 10
            // header bytes.
            _stream.SetLength(SizeOfFormatInfo + value);
        }

        /// <summary>
        /// No offset is applied here because the header was already consumed or written by the
        /// constructor.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }
    }
}
