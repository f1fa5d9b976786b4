/*
 * Describes an 8-byte device time type whose values are TimeSpan text. Validation, comparison and
 * writing all go through TextValue.AsTimeSpan. Reading formats the TimeSpan that DataStream
 * returns in the invariant "c" form. TimerDescriptor overrides only the byte count, the stream
 * calls and equality.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A time span stored on the device as whole seconds and microseconds (two 32-bit words). A
    /// value reads as a TimeSpan ("00:01:02.5000000") or as "seconds milliseconds" ("62 500"),
    /// the forms TextValue.AsTimeSpan takes.
    /// </summary>
    [Serializable]
    public class WgTimeDescriptor : IDataTypeDescriptor
    {
        /// <summary>
        /// The node is ignored here; TimerDescriptor reads its own attributes from the same node.
        /// </summary>
        public WgTimeDescriptor(XmlNode dataTypeNode)
        {
        }

        public virtual int ByteCount
        {
            get { return 8; }
        }

        public RangeLimitDescriptor DefaultMinimumRangeLimit()
        {
            return null;
        }

        public RangeLimitDescriptor DefaultMaximumRangeLimit()
        {
            return null;
        }

        /// <summary>
        /// A device time cannot be negative.
        /// </summary>
        public bool CanParse(TextValue inputValue)
        {
            // Only FormatException and OverflowException count as unparseable; any other exception
            // from AsTimeSpan propagates to the caller.
            try
            {
                return inputValue.AsTimeSpan() >= TimeSpan.Zero;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        public bool IsPartialInputValid(TextValue inputValue)
        {
            // Checks the characters only, not the shape, so "1:0" and "62 5" pass, while "-5" or
            // "1h" fail.
            return Regex.IsMatch(inputValue.AsString(), @"^[\d:. ]*$");
        }

        public bool IsRangeConstrained(RangeLimitDescriptor minimum, RangeLimitDescriptor maximum)
        {
            return minimum != null || maximum != null;
        }

        public virtual void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            dataStream.WriteWgTime(value.AsTimeSpan());
        }

        public virtual TextValue ReadValueFromStream(DataStream dataStream)
        {
            return CreateValue(dataStream.ReadWgTime());
        }

        public void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        public int Compare(TextValue value1, TextValue value2)
        {
            // Both values must parse; an invalid one makes AsTimeSpan throw instead of being
            // ordered.
            return value1.AsTimeSpan().CompareTo(value2.AsTimeSpan());
        }

        public TextValue CreateValue(string value)
        {
            var createdValue = TextValue.FromSpaceDelimited(value);
            if (!CanParse(createdValue))
            {
                throw new ArgumentException("Invalid value");
            }
            return createdValue;
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "WGTime";
        }

        public override bool Equals(object obj)
        {
            // Requires the exact type, so a TimerDescriptor never equals a WgTimeDescriptor.
            return obj != null && obj.GetType() == typeof(WgTimeDescriptor);
        }

        public override int GetHashCode()
        {
            return typeof(WgTimeDescriptor).GetHashCode();
        }

        protected static TextValue CreateValue(TimeSpan value)
        {
            // The "c" format with the invariant culture turns 62.5 seconds into
            // "00:01:02.5000000", one of the forms AsTimeSpan reads.
            return new TextValue(value.ToString("c", CultureInfo.InvariantCulture));
        }
    }
}
