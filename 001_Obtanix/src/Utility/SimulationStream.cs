using System.Threading;
using System.IO;

namespace Obtanix.Utility
{
	/// <summary>
	/// This uses a MemoryStream to implement a class for simulation purposes.
    /// The implementation does not support multiple threads attempting to read or write the stream - use only on one side.
	/// </summary>
    public class SimulationStream : MemoryStream
	{
        /// <summary>
        /// Reads and writes keep separate cursors over one buffer. Each operation sets Position
        /// under the lock before calling the base.
        /// </summary>
        private long _writePosition;
        private long _readPosition;
        private readonly string _name;
        private object _positionLock = new object();
        private readonly bool _emptyOnFlush = true;
        private bool _closed = false;
        /// <summary>
        /// Creates a SimulationStream
        /// </summary>
        /// <param name="name">The stream name</param>
        /// <param name="emptyOnFlush">Indicate to clear the stream the next time it is flushed when no client is reading.</param>
        public SimulationStream(string name, bool emptyOnFlush)
        {
            _name = name;
            _emptyOnFlush = emptyOnFlush;
        }

        /// <summary>
        /// Constructs a SimulationStream
        /// </summary>
        public SimulationStream() : this("", true)
        {
        }

        /// <summary>
        /// Constructs a SimulationStream with the given flush behaviour.
        /// </summary>
        public SimulationStream(bool emptyOnFlush) : this("", emptyOnFlush) { }
        /// <summary>
        /// Closes all clients waiting for data, causing reads and writes to throw exceptions
        /// </summary>
        public override void Close()
        {
            _closed = true;
            lock(_positionLock)
            {
                // This wakes every waiting reader so it can see the closed flag and throw.
                Monitor.PulseAll(_positionLock);
            }
            base.Close();
        }

        /// <summary>
        /// Indicates that the Stream has been closed.
        /// </summary>
        public bool IsClosed { get { return _closed; } }

        /// <summary>
        /// Writes all the given bytes to the end of this Stream
        /// </summary>
        public void Write(byte[] values)
        {
            Write(values, 0, values.Length);
        }

        /// <summary>
        /// Writes on byte to the end of this Stream, notifying any waiting readers
        /// </summary>
        public override void WriteByte(byte byteValue)
        {
            lock(_positionLock)
            {
                Position = _writePosition;
                base.WriteByte(byteValue);
                _writePosition = Position;
                // This wakes one reader blocked in WaitForData.
                Monitor.Pulse(_positionLock);
            }
        }

        /// <summary>
        /// Writes a sequence of bytes to the end of this Stream, notifying any waiting readers
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock(_positionLock)
            {
                Position = _writePosition;
                base.Write(buffer, offset, count);
                _writePosition = Position;
                Monitor.Pulse(_positionLock);
            }
        }

        /// <summary>
        /// Syncronizes reads with writes
        /// </summary>
        public override int ReadByte()
        {
            lock(_positionLock)
            {
                WaitForData();
                Position = _readPosition;
                var val = base.ReadByte();
                _readPosition = Position;
                return val;
            }
        }

        /// <summary>
        /// Syncronizes reads with writes.  Reads will wait for available data to continue.  To test for 
        /// only currently available data, check the Length property first.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock(_positionLock)
            {
                WaitForData();
                Position = _readPosition;
                var val = base.Read(buffer, offset, count);
                _readPosition = Position;
                return val;
            }
        }
        /// <summary>
        /// Waits until all written data has been read.
        /// </summary>
        public void WaitUntilEmpty()
        {
            while (Length > 0) Thread.Sleep(100);
        }

        private void WaitForData()
        {
            // A single Wait is done, not a loop. A wake with no new data lets the read go ahead
            // and return 0 or -1. A closed stream is not waited on, as no pulse can come.
            if (_writePosition > _readPosition) return;
            if (_closed) throw new IOException("Stream closed");
            Monitor.Wait(_positionLock);
            if (_closed) throw new IOException("Stream closed");
        }

        /// <summary>
        /// Gets the length of this MemoryStream (really of the unread part)
        /// </summary>
        public override long Length
        {
            get
            {
                lock(_positionLock)
                {
                    // This is the count of unread bytes, not the buffer size, so it falls to zero
                    // once readers catch up.
                    return _writePosition - _readPosition;
                }
            }
        }

        /// <summary>
        /// Empties the stream.
        /// </summary>
        public override void Flush()
        {
            lock(_positionLock)
            {
                // The reset drops the buffer's content and moves both cursors to zero, so only
                // what is written afterwards can be read.
                if (_emptyOnFlush)
                {
                    SetLength(0);
                    Position = 0;
                    _writePosition = 0;
                    _readPosition = 0;
                }
            }
        }
	}
}
