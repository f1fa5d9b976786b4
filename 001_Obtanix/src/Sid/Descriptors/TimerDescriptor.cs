/*
 * Describes a timer data type that reuses WgTimeDescriptor's text forms and checks but occupies 4
 * bytes scaled by a Resolution read from the element. Writing and reading pass the resolution to
 * DataStream, and values read back are formatted by the base CreateValue.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Obtanix.Utility;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A time span stored on the device as a 32-bit count of Resolution seconds (1 by default).
    /// Values take the same text forms as WGTime.
    /// </summary>
    [Serializable]
    public class TimerDescriptor : WgTimeDescriptor
    {
        /// <summary>
        /// Kept when the element has no Resolution attribute.
        /// </summary>
        private readonly float _resolution = 1;

        public TimerDescriptor(XmlNode dataTypeNode) : base(dataTypeNode)
        {
            foreach (XmlNode node in dataTypeNode.Attributes)
            {
                if (node.Name.Equals("Resolution"))
                {
                    _resolution = XmlConvert.ToSingle(node.Value);
                }
                else
                {
                    Trace.WriteLine("Unexpected attribute in Timer definition.", "SID Parser");
                }
            }
        }

        public override int ByteCount
        {
            get { return 4; }
        }

        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            dataStream.WriteTimer(value.AsTimeSpan(), _resolution);
        }

        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return CreateValue(dataStream.ReadTimer(_resolution));
        }

        public override string ToString()
        {
            return "Timer";
        }

        public override bool Equals(object obj)
        {
            var other = obj as TimerDescriptor;
            // Only the resolution is compared. A plain WgTimeDescriptor never compares equal here,
            // because the cast yields null.
            return other != null && _resolution == other._resolution;
        }

        public override int GetHashCode()
        {
            // The base hash is one constant for every instance, so it stays consistent with this
            // Equals.
            return base.GetHashCode();
        }
    }
}
