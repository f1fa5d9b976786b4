namespace Obtanix.Sid.Descriptors
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Obtanix.Utility;

    /// <summary>
    /// The array descriptor.
    /// </summary>
    [Serializable]
    public class ArrayDescriptor : BaseArrayDescriptor
    {
        /// <summary>
        /// The _size info.
        /// </summary>
        private readonly int _size;

        /// <summary>
        /// The _data type desc.
        /// </summary>
        private IDataTypeDescriptor _dataTypeDesc;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayDescriptor"/> class.
        /// </summary>
        /// <param name="dataTypeDesc">The data type desc.</param>
        /// <param name="size">The size.</param>
        /// <param name="expression">The expression.</param>
        public ArrayDescriptor(IDataTypeDescriptor dataTypeDesc, int size, ExpressionDescriptor expression = null)
            : base(expression, false)
        {
            _dataTypeDesc = dataTypeDesc;
            _size = size;
        }

        /// <summary>Initializes a new instance of the <see cref="ArrayDescriptor"/> class.</summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ArrayDescriptor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _size = info.GetInt32("_size");
            _dataTypeDesc = (IDataTypeDescriptor)info.GetValue("_dataTypeDesc", typeof(IDataTypeDescriptor));
        }

        /// <inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_size", _size);
            // The value is written through the DeviceDataType property. An override of that
            // property changes what gets serialized.
            info.AddValue("_dataTypeDesc", DeviceDataType);
        }

        /// <summary>
        /// Parses the given TextValue into a unit (byte array) and writes to the given dataStream.
        /// </summary>
        /// <param name="value">The value to write</param>
        /// <param name="dataStream">The data stream</param>
        /// <exception cref="ArgumentNullException">value |  dataStream</exception>
        public override void WriteValueToStream(TextValue value, DataStream dataStream)
        {
            // Writing and reading go straight to the element type, so the whole array layout
            // depends on that descriptor. Size is not checked here.
            this.DeviceDataType.WriteValueToStream(value, dataStream);
        }

        /// <summary>
        /// Reads an array from the dataStream and parses into a text value.
        /// </summary>
        /// <param name="dataStream">The data stream</param>
        /// <returns>The text value containing the parsed data</returns>
        public override TextValue ReadValueFromStream(DataStream dataStream)
        {
            return this.DeviceDataType.ReadValueFromStream(dataStream);
        }

        /// <inheritdoc/>
        public override void WriteServlinkTypeIdToStream(DataStream dataStream)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as ArrayDescriptor;
            if (other == null)
            {
                return false;
            }

            return this.DeviceDataType.Equals(other.DeviceDataType) && this.Size == other.Size && IsEqualExpression(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Equal descriptors have equal sizes.
            return this.Size;
        }

        /// <summary>
        /// The extract values.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The <see cref="TextValue[]"/>.</returns>
        public TextValue[] ExtractValues(TextValue value)
        {
            // Non-structure arrays return one element per token. Structure arrays group tokens by
            // the structure's field count.
            if (!(this.DeviceDataType is StructureDescriptor))
            {
                return value.Elements;
            }

            // for each structure ... turn into a new array with just the elements.
            var structureDescriptor = (StructureDescriptor)this.DeviceDataType;
            var result = new List<TextValue>();
            var currentElements = new List<TextValue>();
            foreach (var element in value.Elements)
            {
                currentElements.Add(element);
                // Leftover tokens that do not fill a whole structure are dropped. With 3 fields
                // and 7 tokens, the result is 2 structures and 1 token is ignored.
                if (currentElements.Count == structureDescriptor.Fields.Count)
                {
                    result.Add(new TextValue(currentElements.ToArray()));
                    currentElements.Clear();
                }
            }

            return result.ToArray();
        }

        /// <summary>Gets the number of elements in the array.</summary>
        public override int Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>The device data type</summary>
        public override IDataTypeDescriptor DeviceDataType
        {
            get
            {
                return _dataTypeDesc;
            }
        }
    }
}
