using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    /// <summary>
    /// This class provides extensions to the SerializationInfo class
    /// </summary>
    public static class SerializationInfoExtensions
    {
        /// <summary>
        /// The Get method returns the requested type from the info object
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        /// <param name="info">The info object</param>
        /// <param name="memberName">The name of the stored member</param>
        /// <returns>The return value of object type T</returns>
        public static T Get<T>(this SerializationInfo info, string memberName)
        {
            return (T)info.GetValue(memberName, typeof(T));
        }

        /// <summary>
        /// The Tryget method returns the requested type fromn the info object, if this is possible
        /// </summary>
        /// <typeparam name="T">The return type</typeparam>
        /// <param name="info">The info object</param>
        /// <param name="memberName">The name of the stored member</param>
        /// <param name="member">Receives the stored value when it can be retrieved</param>
        /// <returns>TRUE if value can be retrieved, FALSE otherwise</returns>
        public static bool TryGet<T>(this SerializationInfo info, string memberName, ref T member)
        {
            if (!info.CanGetValue(memberName, typeof(T))) return false;
            member = info.Get<T>(memberName);
            return true;
        }

        /// <summary>
        /// The Exists function determines if the 'member' string passed to the function can be found
        /// in the 'info' seraialiion object.
        /// </summary>
        /// <param name="info">The object to be searched.</param>
        /// <param name="member">The string to search for.</param>
        /// <returns>TRUE if the member can be found, FALSE otherwise.</returns>
        public static bool Exists(this SerializationInfo info, string member)
        {
            var infoEnumerator = info.GetEnumerator();
            while (infoEnumerator.MoveNext())
            {
                // The name match is exact and case-sensitive.
                if (infoEnumerator.Current.Name.Equals(member)) return true;
            }
            return false;
        }
        /// <summary>
        /// The CanGetValue function combines the Exists function and a type comparison to
        /// determine if a member can be found and a specific type comparison.
        /// </summary>
        /// <param name="info">The object to be searched</param>
        /// <param name="member">The member name string to search for.</param>
        /// <param name="type">The type of member to find.</param>
        /// <returns>True if the member name exists in the object and its type matches the 
        /// requested type.</returns>
        public static bool CanGetValue(this SerializationInfo info, string member, Type type)
        {
            var infoEnumerator = info.GetEnumerator();
            while (infoEnumerator.MoveNext())
            {
                // Find the member
                if (infoEnumerator.Current.Name.Equals(member))
                {
                    // If found, check for a matching type
                    var infoType = infoEnumerator.Current.ObjectType;
                    // A stored null matches any requested type. Otherwise the stored type must be
                    // the same type, implement the requested interface, or derive from it.
                    return ((infoEnumerator.Current.Value == null || infoType == type || infoType.GetInterfaces().Contains(type)) || infoType.IsSubclassOf(type));
                }
            }
            // Member name not found
            return false;
        }
    }
}
