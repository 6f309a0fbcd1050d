/*
 * Turns object names into byte sort keys, so that names which compare equal under the chosen rules
 * get equal keys and can be matched through dictionaries. SqlSortKeyProvider picks a mode from the
 * language string. It either builds culture keys from CompareInfo with options taken from the
 * compare style, or uses one of two binary modes that reorder the UTF-16 bytes of the name.
 * SqlSortKey wraps the bytes with ordinal byte comparison, byte-wise equality and a cached hash.
 */
using System.Globalization;
using System;
using Devart.Compare;

namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Normal uses culture sort keys; Bin and Bin2 build keys from the raw characters.
	/// </summary>
	enum SortMode
	{
		Normal,
		Bin,
		Bin2
	}

	#region SqlSortKeyProvider

	internal sealed class SqlSortKeyProvider
	{
		#region Private fields

		private SortMode sortMode = SortMode.Normal;
		private bool ignoreWhitespace;
		private bool ignoreUnderscores;

		private CompareInfo compareInfo;
		private CompareOptions compareOptions;

		private static byte[] EmptyByteArray = new byte[0];

		#endregion

		#region Constructor

		public SqlSortKeyProvider(string language, StringCompareStyles compareStyle, bool ignoreWhitespace, bool ignoreUnderscores)
		{
			// An empty language also throws ArgumentNullException.
			if (string.IsNullOrEmpty(language))
				throw new ArgumentNullException("language");

			this.ignoreWhitespace = ignoreWhitespace;
			this.ignoreUnderscores = ignoreUnderscores;

			// "bin" and "bin2" are matched ignoring case; in these modes the compare style is not
			// applied, so case and accents always count.
			if (string.Equals(language, "bin", StringComparison.OrdinalIgnoreCase))
			{
				this.sortMode = SortMode.Bin;
				return;
			}

			if (string.Equals(language, "bin2", StringComparison.OrdinalIgnoreCase))
			{
				this.sortMode = SortMode.Bin2;
				return;
			}

			this.sortMode = SortMode.Normal;
			// "inv" selects the invariant culture; any other value is taken as a culture name for
			// CompareInfo.
			if (string.Equals(language, "inv", StringComparison.OrdinalIgnoreCase))
				this.compareInfo = CompareInfo.GetCompareInfo(string.Empty); // invariant culture
			else
				this.compareInfo = CompareInfo.GetCompareInfo(language);
			this.compareOptions = CompareOptions.None;
			if ((compareStyle & StringCompareStyles.IgnoreCase) != 0)
				this.compareOptions |= CompareOptions.IgnoreCase;
			if ((compareStyle & StringCompareStyles.IgnoreAccents) != 0)
				this.compareOptions |= CompareOptions.IgnoreNonSpace;
			if ((compareStyle & StringCompareStyles.IgnoreWidth) != 0)
				this.compareOptions |= CompareOptions.IgnoreWidth;
			if ((compareStyle & StringCompareStyles.IgnoreKanaType) != 0)
				this.compareOptions |= CompareOptions.IgnoreKanaType;
		}
		#endregion

		#region public methods

		public SqlSortKey GetSortKey(string source)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			// Underscores are removed before spaces, and only the space character is stripped, not
			// tabs or other whitespace. Example: with both options set, "Order_ Items" becomes
			// "OrderItems".
			if (this.ignoreUnderscores)
				source = source.Replace("_", "");

			if (this.ignoreWhitespace)
				source = source.Replace(" ", "");

			if (this.compareInfo != null)
				return new SqlSortKey(this.compareInfo.GetSortKey(source, this.compareOptions).KeyData);

			if (this.sortMode == SortMode.Bin)
				return new SqlSortKey(GetKeyData_BIN(source));

			if (this.sortMode == SortMode.Bin2)
				return new SqlSortKey(GetKeyData_BIN2(source));

			throw new InvalidOperationException("Invalid sort mode.");
		}

		#endregion

		#region private methods
		#region unsafe methods

		// original SQL cbin
		private unsafe static byte[] GetKeyData_BIN(string source)
		{
			// The key is twice as long as the character count. Only the first character's two
			// bytes are swapped, and the rest are copied as laid out in memory. Example on a
			// little-endian machine: "ab", stored as 61 00 62 00, gives 00 61 62 00.
			int sourceLength = source.Length << 1;
			if (sourceLength == 0)
				return EmptyByteArray;
			byte[] keyData = new byte[sourceLength];

			fixed (char* psrc = source)
			{
				fixed (byte* pdst = keyData)
				{
					// put 'lead byte' at first byte of pair
					byte* s = (byte*)psrc;
					byte* d = pdst;
					*d = *(s + 1);
					*(d + 1) = *s;

					s += 2;
					d += 2;
					// copy rest
					for (int i = 2; i < sourceLength; i++)
						*d++ = *s++;
				}
			}
			return keyData;
		}

		// original SQL cbin2
		private unsafe static byte[] GetKeyData_BIN2(string source)
		{
			// Every character's two bytes are swapped, so on a little-endian machine "ab" gives 00
			// 61 00 62, and keys compare by UTF-16 code unit.
			int sourceLength = source.Length << 1;
			if (sourceLength == 0)
				return EmptyByteArray;
			byte[] keyData = new byte[sourceLength];

			fixed (char* psrc = source)
			{
				fixed (byte* pdst = keyData)
				{
					// byte order is inverted inside *pairs* (not in whole string)
					byte* s = (byte*)psrc;
					byte* d = pdst;
					for (int i = 0; i < sourceLength; i += 2)
					{
						*d = *(s + 1);
						*(d + 1) = *s;

						s += 2;
						d += 2;
					}
				}
			}
			return keyData;
		}

		#endregion
		#endregion
	}
	#endregion

	#region SqlSortKey

	public sealed class SqlSortKey
	{
		private byte[] keyData;
		private int hashCode;
		private bool hashCodeComputed;

		public SqlSortKey(byte[] keyData)
		{
			this.keyData = keyData;
		}

		public int CompareTo(SqlSortKey key)
		{
			return Compare(this, key);
		}

		/// <summary>
		/// An empty key sorts before any other. Otherwise bytes are compared in order, and when one
		/// key is a prefix of the other, the shorter one sorts first.
		/// </summary>
		public static int Compare(SqlSortKey x, SqlSortKey y)
		{
			byte[] c1 = x.keyData;
			byte[] c2 = y.keyData;
			if (c1.Length == 0)
			{
				if (c2.Length == 0)
					return 0;
				else
					return -1;
			}
			if (c2.Length == 0)
				return 1;
			int len = c1.Length;
			if (c2.Length < len)
				len = c2.Length;
			for (int i = 0; i < len; i++)
			{
				if (c1[i] < c2[i])
					return -1;
				else if (c1[i] > c2[i])
					return 1;
			}
			if (c1.Length != c2.Length)
			{
				if (c1.Length > c2.Length)
					return 1;
				else
					return -1;
			}
			return 0;
		}

		public unsafe override int GetHashCode()
		{
			// The hash is computed once and cached, so keyData must not change after the key is
			// used in a hash table.
			if (!hashCodeComputed)
			{
				fixed (byte* ptr = keyData)
				{
					hashCode = HashHelper.ComputeHash(ptr, keyData.Length);
				}
				hashCodeComputed = true;
			}
			return hashCode;
		}

		public override bool Equals(object obj)
		{
			// Equality is exact byte-for-byte, consistent with the hash, which lets the Dictionary
			// and HashSet lookups in the mappings find names with equal keys.
			SqlSortKey key = (SqlSortKey)obj;
			byte[] c1 = this.keyData;
			byte[] c2 = key.keyData;
			if (c1.Length != c2.Length)
				return false;
			int len = c1.Length;
			for (int i = 0; i < len; i++)
			{
				if (c1[i] != c2[i])
					return false;
			}
			return true;
		}
	}
	#endregion
}
