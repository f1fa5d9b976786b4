using System.IO;

namespace Obtanix.Utility
{
    /// <summary>
    /// MemoryDataStream extends DataStream and is used to wrap a block of memory as a DataStream.
    /// </summary>
    public class MemoryDataStream : DataStream
    {
        /// <summary>
        /// Constructs and initializes the MemoryDataStream.
        /// </summary>
        public MemoryDataStream(bool isLittleEndian, bool stringsNullTerminated) : base(new MemoryStream(), isLittleEndian, stringsNullTerminated)
        {
        }

        /// <summary>
        /// Constructs and initializes the MemoryDataStream.
        /// </summary>
        /// <param name="capacity">Defines the capacity of the underlying MemoryStream.</param>
        /// <param name="isLittleEndian">Indicates the endianness of the data read/written from/to the DataStream.</param>
        /// <param name="stringsNullTerminated">Indicates if the strings from/to the DataStream are null terminated.</param>
        public MemoryDataStream(int capacity, bool isLittleEndian, bool stringsNullTerminated)
            : base(new MemoryStream(capacity), isLittleEndian, stringsNullTerminated)
        {
        }

        /// <summary>
        /// Constructs the MemoryDataStream with an initial data buffer.
        /// </summary>
        /// <param name="data">Data to initialize the stream.</param>
        /// <param name="isLittleEndian">Indicates the endianness of the data read/written from/to the DataStream.</param>
        /// <param name="stringsNullTerminated">Indicates if the strings from/to the DataStream are null terminated.</param>
        public MemoryDataStream(byte[] data, bool isLittleEndian, bool stringsNullTerminated)
            : base(new MemoryStream(data, false), isLittleEndian, stringsNullTerminated)
        {
        }

        /// <summary>
        /// Gets the encoded data in the underlying Memory stream.
        /// </summary>
        public byte[] EncodedData
        {
            // ToArray returns a copy of the data up to the stream length, whatever the current
            // position.
            get { return MemoryStream.ToArray(); }
        }

        /// <summary>
        /// Sets the length of the underlying MemoryStream.
        /// </summary>
        public void SetLength(long newLength)
        {
            MemoryStream.SetLength(newLength);
        }

        /// <summary>
        /// Every constructor passes a MemoryStream to the base class, so this cast always succeeds.
        /// </summary>
        private MemoryStream MemoryStream { get { return (MemoryStream)EncodedStream; } }
    }
}
