/*
 * Maps fixed encoding names to .NET Encoding instances and back, for the ASCII, UTF-8 and UTF-16
 * variants built in the static constructor. The table is filled once and only read afterwards.
 * Names are looked up exactly, and the reverse lookup scans entries in insertion order.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Text;

namespace Obtanix.Sid
{
	public static class EncodingMap
	{
        private static readonly ListDictionary _encodingMap;

		static EncodingMap()
		{
            _encodingMap = new ListDictionary();
            _encodingMap.Add("ASCII", System.Text.Encoding.ASCII);
            // Throws on invalid bytes and writes no byte order mark. The
            // UnicodeEncoding(bigEndian, byteOrderMark) entries below do not throw on invalid
            // input.
            _encodingMap.Add("UTF-8", new System.Text.UTF8Encoding(false, true));
            _encodingMap.Add("UTF-16LE", new System.Text.UnicodeEncoding(false, false));
            _encodingMap.Add("UTF-16BE", new System.Text.UnicodeEncoding(true, false));
            _encodingMap.Add("UTF-8 BOM", new System.Text.UTF8Encoding(true, true));
            _encodingMap.Add("UTF-16LE BOM", new System.Text.UnicodeEncoding(false, true));
            _encodingMap.Add("UTF-16BE BOM", new System.Text.UnicodeEncoding(true, true));
		}

		public static Encoding GetEncoding(string encodingString)
		{
			// An unknown name gives null from the indexer, and that null becomes the
			// FormatException below.
			Encoding encoding = (Encoding)_encodingMap[encodingString];

			if (encoding == null)
			{
				throw new System.FormatException(string.Format("Encoding ({0}) not supported.", encodingString));
			}

			return encoding;
		}


		/// <summary>
		/// Matches by code page, which tells the byte order, and by whether a byte order mark is
		/// written; the error handling is not compared. No match gives an empty string.
		/// </summary>
		public static string GetEncodingString(Encoding encoding)
		{
            // The first match wins. For example, Encoding.UTF8 writes a three-byte mark, so it
            // maps to "UTF-8 BOM", not "UTF-8".
            foreach (DictionaryEntry entry in _encodingMap)
            {
				Encoding value = (Encoding)entry.Value;
				if (value.CodePage == encoding.CodePage && value.GetPreamble().Length == encoding.GetPreamble().Length)
				{
                    return (string)entry.Key;
                }
            }
            
			return string.Empty;
		}

		public static IEnumerator Names
		{
			get
			{
                return _encodingMap.Keys.GetEnumerator();
			}
		}

	}
}
