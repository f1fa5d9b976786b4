using System;
using System.IO;
using System.Text;

namespace Obtanix.Utility
{
    /// <summary>
    /// DataStream wraps a Stream that was encoded with specific a specific endianness and string type.  The DataStream
    /// provides methods to read and write all common data types in these formats.
    /// </summary>
    public class DataStream : IDisposable
    {
        private const string ReplacementCharacter = "�";

        private readonly Stream _encodedStream;

        private bool _orderReversed;

        private readonly bool _stringsNullTerminated;

        /// <summary>
        /// Constructs and initializes the DataStream.
        /// </summary>
        /// <param name="encodedStream">The stream contianing the encoded data.</param>
        /// <param name="isLittleEndian">Indicates the endianness of the stream.</param>
        /// <param name="stringsNullTerminated">Indicates how strings are encoded in the stream.</param>
        public DataStream(Stream encodedStream, bool isLittleEndian, bool stringsNullTerminated)
        {
            _encodedStream = encodedStream;
            // The flag is true when the stream's byte order differs from the machine's. Every
            // multi-byte read and write then reverses its bytes.
            _orderReversed = BitConverter.IsLittleEndian ^ isLittleEndian;
            _stringsNullTerminated = stringsNullTerminated;
        }

        /// <summary>
        /// Disposes of the original stream.
        /// </summary>
        public void Dispose()
        {
            _encodedStream.Dispose();
        }

        /// <summary>
        /// Gets the encoded stream.
        /// </summary>
        public Stream EncodedStream { get { return _encodedStream; } }

        /// <summary>
        /// Gets or sets the endianness of data read/write from the stream.
        /// </summary>
        public bool IsLittleEndian { get { return _orderReversed ^ BitConverter.IsLittleEndian; } set { _orderReversed = BitConverter.IsLittleEndian ^ value; } }

        /// <summary>
        /// Gets or sets the current absolute position of the underlying encoded stream.
        /// </summary>
        public long Position { get { return _encodedStream.Position; } set { _encodedStream.Position = value; } }

        /// <summary>
        /// Gets the current length of the underlying encoded stream.
        /// </summary>
        public long Length { get { return _encodedStream.Length; } }

        /// <summary>
        /// Reads a value of type UInt8 from the underlying stream.
        /// </summary>
        public byte ReadUInt8()
        {
            if (_encodedStream.Length - _encodedStream.Position < 1) throw new IOException("Stream too short");
            return (byte)_encodedStream.ReadByte();
        }

        /// <summary>
        /// Writes a value of type UInt8 to the underlying stream.
        /// </summary>
        public void WriteUInt8(byte value)
        {
            _encodedStream.WriteByte(value);
        }

        /// <summary>
        /// Reads a value of type Int8 from the underlying stream.
        /// </summary>
        public sbyte ReadInt8()
        {
            if (_encodedStream.Length - _encodedStream.Position < 1) throw new IOException("Stream too short");
            return (sbyte)ReadUInt8();
        }

        /// <summary>
        /// Writes a value of type Int8 to the underlying stream.
        /// </summary>
        public void WriteInt8(sbyte value)
        {
            WriteUInt8((byte)value);
        }

        /// <summary>
        /// Reads a value of type UInt16 from the underlying stream.
        /// </summary>
        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadBytes(2), 0);
        }

        /// <summary>
        /// Writes a value of type UInt16 to the underlying stream.
        /// </summary>
        public void WriteUInt16(ushort value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Reads a value of type Int16 from the underlying stream.
        /// </summary>
        public Int16 ReadInt16()
        {
            return (short)ReadUInt16();
        }

        /// <summary>
        /// Writes a value of type Int16 to the underlying stream.
        /// </summary>
        public void WriteInt16(Int16 value)
        {
            WriteUInt16((ushort)value);
        }

        /// <summary>
        /// Reads a value of type UInt32 from the underlying stream.
        /// </summary>
        public UInt32 ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadBytes(4), 0);
        }

        /// <summary>
        /// Writes a value of type UInt32 to the underlying stream.
        /// </summary>
        public void WriteUInt32(UInt32 value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Reads a value of type Int32 from the underlying stream.
        /// </summary>
        public Int32 ReadInt32()
        {
            return (int)ReadUInt32();
        }

        /// <summary>
        /// Writes a value of type Int32 to the underlying stream.
        /// </summary>
        public void WriteInt32(Int32 value)
        {
            WriteUInt32((uint)value);
        }

        /// <summary>
        /// Reads a value of type Single from the underlying stream.
        /// </summary>
        public float ReadSingle()
        {
            return BitConverter.ToSingle(ReadBytes(4), 0);
        }

        /// <summary>
        /// Writes a value of type Single to the underlying stream.
        /// </summary>
        public void WriteSingle(float value)
        {
            WriteBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Reads a value of type Timer from the underlying stream.
        /// </summary>
        public TimeSpan ReadTimer(float resolution)
        {
            // Each unit is worth resolution seconds, and a TimeSpan tick is 100 ns (10^7 per
            // second). For example, with resolution 0.01, 250 units gives 2.5 s, which is
            // 25,000,000 ticks. The product is taken in decimal, so a float resolution such as 0.01
            // does not lose a tick.
            var timerTicks = (long)Math.Round((decimal)resolution * 10000000m * ReadUInt32());
            return new TimeSpan(timerTicks);
        }

        /// <summary>
        /// Writes a value of type timer from the underlying stream.
        /// </summary>
        public void WriteTimer(TimeSpan value, float resolution)
        {
            // The value is rounded up, so a time that falls between units is stored as the next
            // whole unit; the division is done in decimal, so an exact multiple of a resolution
            // such as 0.01 stays exact. A negative span or one longer than uint can hold throws
            // OverflowException.
            WriteUInt32((uint) Math.Ceiling((decimal)value.TotalSeconds/(decimal)resolution));
        }

        /// <summary>
        /// Reads a value of type WgTime from the underlying stream.
        /// </summary>
        public TimeSpan ReadWgTime()
        {
            var timerTicks = (double)ReadUInt32();
            var microTicks = (double)ReadUInt32();
            // The second word counts microseconds, added to the whole seconds in the first word.
            return TimeSpan.FromSeconds(timerTicks + microTicks/1000000);
        }

        /// <summary>
        /// Writes a value of type WgTime to the underlying stream.
        /// </summary>
        public void WriteWgTime(TimeSpan value)
        {
            WriteUInt32((uint)value.TotalSeconds);
            // Only the millisecond part is written, as microseconds. Any finer precision is lost,
            // so a read returns at most millisecond accuracy.
            WriteUInt32((uint)(value.Milliseconds * 1000));
        }

        /// <summary>
        /// Reads a null terminated string from the underlying stream.
        /// </summary>
        public string ReadString(Encoding encoding)
        {
            // Everything left in the stream is read and decoded at once. The position is then
            // moved back to just past the terminator.
            var data = new byte[_encodedStream.Length - _encodedStream.Position];
            _encodedStream.Read(data, 0, data.Length);
            var encoder = (Encoding)encoding.Clone();
            encoder.DecoderFallback = new DecoderReplacementFallback(ReplacementCharacter);
            var str = encoder.GetString(data, 0, data.Length);
            var index = str.IndexOf('\0');
            if (index >= 0)
            {
                str = str.Substring(0, index);
                // The bytes after the terminator are handed back by re-encoding the kept text plus
                // the null. This assumes re-encoding gives the same byte count that was read.
                _encodedStream.Position -= data.Length - encoding.GetByteCount(str + '\0');
            }
            // The clone always replaces bad bytes. An exception is raised only if the caller's
            // encoding was set to throw on bad input.
            if (encoding.DecoderFallback is DecoderExceptionFallback && str.Contains(ReplacementCharacter))
            {
                throw new DecoderFallbackException(string.Format("ReadString failed during parse of {0}. Characters that failed to parse are marked by {1}", str, ReplacementCharacter));
            }
            return str;
        }

        /// <summary>
        /// Writes a null terminated string to the underlying stream.
        /// </summary>
        public void WriteString(string value, Encoding encoding)
        {
            // Whether a terminator is written depends on the constructor flag. ReadString stops at
            // a null either way.
            var total = _stringsNullTerminated ? value + '\0' : value;
            var data = encoding.GetBytes(total);
            _encodedStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads a value of type Fixed16x16 from the underlying stream.
        /// </summary>
        public decimal ReadFixed16x16()
        {
            // The value is stored as signed 16.16 fixed point. For example, 98304 / 65536 = 1.5.
            return decimal.Divide(ReadInt32(), 65536);
        }

        /// <summary>
        /// Writes a value of type Fixed16x16 to the underlying stream.
        /// </summary>
        public void WriteFixed16x16(decimal value)
        {
            // The cast truncates any precision below 1/65536. Values outside the Int32 range throw
            // OverflowException.
            WriteInt32((int)decimal.Multiply(value, 65536));
        }

        /// <summary>
        /// Reads a value of type Boolean from the underlying stream, encoded as an 8 bit value.
        /// </summary>
        public bool ReadBoolean8()
        {
            if (_encodedStream.Length - _encodedStream.Position < 1) throw new IOException("Stream too short");
            return _encodedStream.ReadByte() != 0;
        }

        /// <summary>
        /// Writes a value of type Boolean to the underlying stream, encoded as an 8 bit value.
        /// </summary>
        public void WriteBoolean8(bool value)
        {
            _encodedStream.WriteByte(value ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// Copies from the underlying encoded stream to the given stream.
        /// </summary>
        public void MoveBytesTo(Stream stream, int byteCount)
        {
            var data = new byte[byteCount];
            // Copies fewer than byteCount bytes if the stream has fewer left; only the bytes
            // actually read are written.
            var bytesToMove = _encodedStream.Read(data, 0, byteCount);
            stream.Write(data, 0, bytesToMove);
        }
        /// <summary>
        /// Determines whether two DataStreams are equivalent.
        /// </summary>
        /// <param name="obj">The DataStream to compare.</param>
        /// <returns>True when obj is a valid DataStream whose underlying encoded stream is the same.</returns>
        public override bool Equals(object obj)
        {
            var stream = obj as DataStream;
            if (stream == null) return false;
            if (_orderReversed != stream._orderReversed || _stringsNullTerminated != stream._stringsNullTerminated) return false;
            if (_encodedStream.Length != stream._encodedStream.Length) return false;
            var equal = true;
            // Both streams are compared from their start, and afterwards both positions are put
            // back where they were.
            var position = _encodedStream.Position;
            var otherPosition = stream._encodedStream.Position;
            _encodedStream.Position = 0;
            stream._encodedStream.Position = 0;
            for (var i = 0; i < _encodedStream.Length; i++)
            {
                if (_encodedStream.ReadByte() != stream._encodedStream.ReadByte())
                {
                    equal = false;
                    break;
                }
            }
            _encodedStream.Position = position;
            stream._encodedStream.Position = otherPosition;
            return equal;
        }

        /// <summary>
        /// Gets the number used to uniquely identify this object.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private byte[] ReadBytes(int byteCount)
        {
            // Checks the length first, so a short stream throws instead of returning a partly
            // filled buffer.
            if (_encodedStream.Length - _encodedStream.Position < byteCount) throw new IOException("Stream too short");
            var buffer = new byte[byteCount];
            _encodedStream.Read(buffer, 0, byteCount);
            if (_orderReversed) Array.Reverse(buffer, 0, byteCount);
            return buffer;
        }

        private void WriteBytes(byte[] bytes)
        {
            // The array is reversed in place, which is fine here because every caller passes a
            // freshly made buffer.
            if (_orderReversed) Array.Reverse(bytes);
            _encodedStream.Write(bytes, 0, bytes.Length);
        }
    }
}
