/*
 * An integer data type whose individual bits carry names. The names array is stored as given and
 * is not copied, and `BitNames` returns that same array. Equality needs the same names in the same
 * order as well as the base type's equality. The hash code comes from the base type alone, which
 * keeps equal instances hashing alike.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.Sid.Descriptors
{
    [Serializable]
    public class BitVectorDescriptor : IntegerDescriptor
    {
        readonly ParameterName[] _bitNames;

        public BitVectorDescriptor(int size, bool isSigned, ParameterName[] bitNames) : base(size, isSigned)
        {
            _bitNames = bitNames;
        }

        protected BitVectorDescriptor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _bitNames = (ParameterName[])info.GetValue("_bitNames", typeof(ParameterName[]));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_bitNames", _bitNames);
        }

        public ParameterName[] BitNames
        {
            get { return _bitNames; }
        }

        public override string ToString()
        {
            return $"BitVector - Size: {Size}, Bit Name Count: {_bitNames.Length}";
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(this, obj))
            {
                return true;
            }

            // This also matches subclasses. A null or differently typed object gives false.
            var other = obj as BitVectorDescriptor;
            if (other == null ||
                _bitNames.Length != other._bitNames.Length)
            {
                return false;
            }
            for (int index = 0; index < _bitNames.Length; index++)
            {
                // The static `object.Equals` is used, so two null names at the same index count as
                // equal.
                if (!Equals(_bitNames[index], other._bitNames[index]))
                {
                    return false;
                }
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Names are left out of the hash. Objects that are equal are also base-equal, so their
            // hashes still match.
            return base.GetHashCode();
        }
    }
}
