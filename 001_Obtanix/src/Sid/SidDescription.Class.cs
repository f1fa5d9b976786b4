/*
 * Holds a SID file's specification text and application description as a pair that compares by
 * value and round-trips through ISerializable custom serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.Sid
{
    [Serializable()]
    public class SidDescription : ISerializable
    {
        #region Instance variables

        private string _sidSpecification = string.Empty;

        private string _appDescription = string.Empty;

        #endregion

        #region ctors

        public SidDescription(string sidSpecification, string appDescription)
        {
            _sidSpecification = sidSpecification;
            _appDescription = appDescription;
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// The keys written here must match the keys read by the deserialization constructor below;
        /// renaming one on either side breaks reading data that the other side wrote.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_sidSpecification", _sidSpecification);
            info.AddValue("_appDescription", _appDescription);
        }

        /// <summary>
        /// The formatter calls this during deserialization; it reads back the two values that
        /// GetObjectData stored.
        /// </summary>
        public SidDescription(SerializationInfo info, StreamingContext context)
        {
            _sidSpecification = (string)info.GetValue("_sidSpecification", typeof(string));
            _appDescription = (string)info.GetValue("_appDescription", typeof(string));
        }

        #endregion

        #region Properties

        public string SidSpecification
        {
            get
            {
                return _sidSpecification;
            }
            set
            {
                _sidSpecification = value;
            }
        }

        public string ApplicationDescription
        {
            get
            {
                return _appDescription;
            }
            set
            {
                _appDescription = value;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Two descriptions are equal when both texts match exactly under ordinal string
        /// comparison; any object that is not a SidDescription, including null, gives false.
        /// </summary>
        public override bool Equals(object other)
        {
            SidDescription otherAsSidDescription = other as SidDescription;

            if (otherAsSidDescription == null)
            {
                return false;
            }

            return (this.SidSpecification.Equals(otherAsSidDescription.SidSpecification) &&
                    this.ApplicationDescription.Equals(otherAsSidDescription.ApplicationDescription));
        }

        /// <summary>
        /// Built from the two texts that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the two hashes, using 0 for a null text. Equal objects get equal hashes,
            // though swapping the two texts also gives the same value.
            return (SidSpecification == null ? 0 : SidSpecification.GetHashCode()) ^ (ApplicationDescription == null ? 0 : ApplicationDescription.GetHashCode());
        }

        #endregion
    }
}
