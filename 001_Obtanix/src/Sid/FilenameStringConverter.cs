using System;

namespace Obtanix.Sid
{
	/// <summary>
	/// Escapes characters Windows forbids in file names as percent codes, e.g. "a/b" becomes
	/// "a%2fb". The percent sign itself is escaped too, and decoded last, so a name round-trips.
	/// </summary>
	public class FilenameStringConverter
	{
		private const string Reserved = @"\/:*?""<>|%";

		private static readonly string[] Replacement = new string[] { "%5c", "%2f", "%3a", "%2a", "%3f", "%22", "%3c", "%3e", "%7c", "%25" };

		public static string Encode(string rawString)
		{
            string encodedString = rawString;
			for (int index = 0; index < encodedString.Length; index++)
			{
				int reservedIndex = Reserved.IndexOf(encodedString[index]);
				if (reservedIndex >= 0)
				{
					encodedString = encodedString.Remove(index, 1);
					encodedString = encodedString.Insert(index, Replacement[reservedIndex]);
					// Skips over the three inserted characters, so they are not scanned again.
					index += Replacement[reservedIndex].Length - 1;
				}
			}
            return encodedString;
		}

		/// <summary>
		/// Both lower- and upper-case hex forms are decoded, e.g. "%2F" and "%2f" both give "/".
		/// </summary>
		public static string Decode(string filename)
		{
            string rawString = filename;
			for (int i = 0; i < Replacement.Length; i++)
			{
				rawString = rawString.Replace(Replacement[i].ToLower(), new string(Reserved[i], 1));
				rawString = rawString.Replace(Replacement[i].ToUpper(), new string(Reserved[i], 1));
			}
            return rawString;
		}
	}
}
