/*
 * Tests the utility layer by driving each type through a round trip or a handoff. MemoryDataStream
 * is written and read back in both byte orders, FormattedStream places a header ahead of a GZip
 * payload, SimulationStream passes bytes between threads and handles close and flush, and
 * PriorityQueue, FilenameStringConverter and EncodingMap are checked against fixed expected
 * values. Each test builds its own objects, so no state is shared between tests and they can run
 * in any order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Obtanix.Sid;
using Obtanix.Utility;
using Xunit;

namespace Obtanix.Tests
{
    public class UtilityTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DataStreamReadsBackEveryWidthAndString(bool isLittleEndian)
        {
            var stream = new MemoryDataStream(isLittleEndian, true);
            stream.WriteUInt8(0xFE);
            stream.WriteInt8(-2);
            stream.WriteUInt16(0x0102);
            stream.WriteInt16(-300);
            stream.WriteUInt32(0x01020304);
            stream.WriteInt32(-70000);
            stream.WriteSingle(1.25f);
            stream.WriteFixed16x16(1.5m);
            stream.WriteBoolean8(true);
            stream.WriteString("abc", Encoding.ASCII);
            stream.WriteUInt16(7);

            var data = stream.EncodedData;
            // The UInt16 starts at offset 2 because two one-byte values come before it, so these
            // two bytes show which byte order was used.
            Assert.Equal(isLittleEndian ? new byte[] { 0x02, 0x01 } : new byte[] { 0x01, 0x02 }, new[] { data[2], data[3] });

            // The reader must use the same endianness flag as the writer and read the values in
            // the same order they were written.
            var reader = new MemoryDataStream(data, isLittleEndian, true);
            Assert.Equal(0xFE, reader.ReadUInt8());
            Assert.Equal(-2, reader.ReadInt8());
            Assert.Equal(0x0102, reader.ReadUInt16());
            Assert.Equal(-300, reader.ReadInt16());
            Assert.Equal(0x01020304u, reader.ReadUInt32());
            Assert.Equal(-70000, reader.ReadInt32());
            Assert.Equal(1.25f, reader.ReadSingle());
            Assert.Equal(1.5m, reader.ReadFixed16x16());
            Assert.True(reader.ReadBoolean8());
            Assert.Equal("abc", reader.ReadString(Encoding.ASCII));
            Assert.Equal(7, reader.ReadUInt16());
            // All written bytes have been read by now, so one more read fails with IOException.
            Assert.Throws<IOException>(() => reader.ReadUInt8());
        }

        /// <summary>
        /// 1.0 s at 0.01 s per unit is exactly 100 units, and 1.005 s is 100.5 units, which the
        /// test expects to be written as 101.
        /// </summary>
        [Theory]
        [InlineData(1.0, 100u)]
        [InlineData(1.005, 101u)]
        public void WriteTimerWritesWholeUnitsAndRoundsUpBetweenThem(double seconds, uint units)
        {
            var stream = new MemoryDataStream(true, true);
            stream.WriteTimer(TimeSpan.FromSeconds(seconds), 0.01f);
            var reader = new MemoryDataStream(stream.EncodedData, true, true);
            Assert.Equal(units, reader.ReadUInt32());
            // The stream is rewound so ReadTimer decodes the same four bytes. One 0.01 s unit is
            // 100,000 ticks, so 101 units is 10,100,000 ticks.
            reader.Position = 0;
            Assert.Equal(TimeSpan.FromTicks(units * 100000L), reader.ReadTimer(0.01f));
        }

        [Fact]
        public void FormattedStreamReadsTheHeaderThenTheGZipPayload()
        {
            var file = new MemoryStream();
            // This object is used only for what it writes into file. The reading constructor below
            // expects the header to be there, ahead of the GZip data.
            new FormattedStream(file, FormattedStream.FormatTypes.GZipXmlSid, 3);
            // leaveOpen is true so that disposing the GZip stream flushes the compressed data
            // without closing file, which is rewound next.
            using (var zip = new GZipStream(file, CompressionMode.Compress, true))
            {
                zip.Write(Encoding.UTF8.GetBytes("<payload/>"));
            }

            file.Position = 0;
            // The one-argument constructor parses the header, so the GZipStream below starts
            // decompressing at the payload.
            var formatted = new FormattedStream(file);
            Assert.Equal(FormattedStream.FormatTypes.GZipXmlSid, formatted.FormatType);
            Assert.Equal(3, formatted.Version);
            using var reader = new StreamReader(new GZipStream(formatted, CompressionMode.Decompress));
            Assert.Equal("<payload/>", reader.ReadToEnd());
        }

        [Fact]
        public async Task SimulationStreamHandsWrittenBytesToAWaitingReader()
        {
            var stream = new SimulationStream();
            var read = Task.Run(() => stream.ReadByte());
            // The delay gives the reader time to block before any data exists, but it does not
            // guarantee that it has.
            await Task.Delay(50);
            stream.Write(new byte[] { 42 });
            // The five-second timeout makes a read that never wakes fail the test instead of
            // hanging it.
            Assert.Equal(42, await read.WaitAsync(TimeSpan.FromSeconds(5)));
            // A length of zero after the read shows that consumed bytes are removed from the
            // stream.
            Assert.Equal(0, stream.Length);
        }

        [Fact]
        public async Task SimulationStreamRefusesAReadOnceClosed()
        {
            var stream = new SimulationStream();
            stream.Close();
            var read = Task.Run(() => stream.ReadByte());
            // A read after Close must throw IOException rather than block waiting for data.
            await Assert.ThrowsAsync<IOException>(() => read.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void DataStreamsCompareFromTheirStartAndKeepTheirPositions()
        {
            var one = new MemoryDataStream(new byte[] { 1, 2, 3 }, true, true);
            var other = new MemoryDataStream(new byte[] { 1, 2, 3 }, true, true);
            one.ReadUInt8();
            // Equality compares from the start of the data, so it ignores the byte that one has
            // already read, and it leaves one's position unchanged.
            Assert.Equal(one, other);
            Assert.Equal(1, one.Position);
            Assert.NotEqual(one, new MemoryDataStream(new byte[] { 1, 2, 4 }, true, true));
        }

        [Fact]
        public void SimulationStreamFlushDropsWhatWasWritten()
        {
            var stream = new SimulationStream();
            stream.Write(new byte[10]);
            stream.ReadExactly(new byte[10], 0, 10);
            // Flush discards the written data, so only the three bytes written afterwards are
            // counted.
            stream.Flush();
            stream.Write(new byte[] { 1, 2, 3 });

            Assert.Equal(3, stream.Length);
            var buffer = new byte[16];
            // Read returns the three bytes available rather than waiting to fill all sixteen.
            Assert.Equal(3, stream.Read(buffer, 0, buffer.Length));
            Assert.Equal(new byte[] { 1, 2, 3 }, buffer[..3]);
        }

        [Fact]
        public void PriorityQueueGivesHighestFirstAndEqualPrioritiesInOrder()
        {
            var queue = new PriorityQueue<string>();
            queue.Enqueue("a", 1);
            queue.Enqueue("b", 5);
            queue.Enqueue("c", 3);
            queue.Enqueue("d", 1);
            // b (5) comes first, then c (3), then a and d, which share priority 1, in the order
            // they were enqueued.
            Assert.Equal("bcad", queue.Dequeue() + queue.Dequeue() + queue.Dequeue() + queue.Dequeue());
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }

        [Fact]
        public void FilenameStringConverterRoundTripsReservedCharacters()
        {
            const string raw = @"a\b/c:d*e?f""g<h>i|j";
            var encoded = FilenameStringConverter.Encode(raw);
            // Each reserved character becomes % followed by two lowercase hex digits of its code,
            // for example \ (0x5C) becomes %5c. Letters pass through unchanged.
            Assert.Equal("a%5cb%2fc%3ad%2ae%3ff%22g%3ch%3ei%7cj", encoded);
            Assert.Equal(raw, FilenameStringConverter.Decode(encoded));
            // Decoding also accepts uppercase hex digits.
            Assert.Equal("x/y", FilenameStringConverter.Decode("x%2Fy"));
        }

        [Fact]
        public void EncodingMapKnowsItsNamesOnly()
        {
            Assert.Equal(Encoding.BigEndianUnicode.GetBytes("x"), EncodingMap.GetEncoding("UTF-16BE").GetBytes("x"));
            // An unknown name throws FormatException instead of falling back to a default
            // encoding.
            Assert.Throws<FormatException>(() => EncodingMap.GetEncoding("EBCDIC"));
            Assert.Equal("UTF-16BE", EncodingMap.GetEncodingString(EncodingMap.GetEncoding("UTF-16BE")));
            Assert.Equal("UTF-8 BOM", EncodingMap.GetEncodingString(EncodingMap.GetEncoding("UTF-8 BOM")));
        }
    }
}
