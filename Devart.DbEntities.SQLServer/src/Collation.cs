/*
 * Turns a collation name such as Latin1_General_100_CI_AS into a descriptor of its sensitivity
 * flags, locale, code page, LCID and sort id, and keeps each result in a process-wide cache keyed
 * by the exact name. GetOrCreate is the entry point: it looks in the cache under SyncRoot and, on
 * a miss, calls Parse and stores what it returns. Parse splits the name on underscores and reads
 * the tokens from right to left. It fills code page and LCID from the Locales table and the sort
 * id from the SortIds table. Both tables are filled lazily, once, on the first parse that needs
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading;

/// <summary>
/// Instances are built only by Parse through the private constructor, and all setters are private,
/// so a cached Collation is not changed after it is stored and the same object is returned to every
/// caller asking for that name.
/// </summary>
public sealed class Collation
{
	/// <summary>
	/// The name exactly as passed to GetOrCreate, case kept; it is also the cache key, so names
	/// that differ only in case produce separate cached instances.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Starts true in Parse and is cleared by a BIN, BIN2 or SQL token, so
	/// SQL_Latin1_General_CP1_CI_AS yields false.
	/// </summary>
	public bool IsWindowsCollation { get; private set; }

	/// <summary>
	/// The name prefix ending at the rightmost token that is not a sensitivity or binary flag; it
	/// stays null when every token is such a flag, as in CI_AS.
	/// </summary>
	public string LocaleName { get; private set; }

	/// <summary>
	/// Internal by default, External after a BIN token and Generated after a BIN2 token.
	/// </summary>
	public SourceOrigin SortOrder { get; private set; }

	/// <summary>
	/// Taken from the Key of the matching Locales entry; it is -1 when LocaleName is null or not in
	/// that table, and 0 when the entry itself stores 0.
	/// </summary>
	public int CodePage { get; private set; }

	/// <summary>
	/// Taken from the Value of the matching Locales entry, with the same -1 when no entry matches.
	/// </summary>
	public int Lcid { get; private set; }

	/// <summary>
	/// 0 unless a token reads 90 (giving 1) or 100 (giving 2); if both appear, the leftmost wins
	/// because tokens are read right to left.
	/// </summary>
	public int Version { get; private set; }

	/// <summary>
	/// Set only by a PREF token anywhere in the name.
	/// </summary>
	public bool IsPreference { get; private set; }

	public bool IsCaseSensitive { get; private set; }

	public bool IsAccentSensitive { get; private set; }

	public bool IsKanaSensitive { get; private set; }

	public bool IsWidthSensitive { get; private set; }

	/// <summary>
	/// Set only by an SC token.
	/// </summary>
	public bool IsSupplementary { get; private set; }

	/// <summary>
	/// Starts as IgnoreKanaType | IgnoreWidth. WS, KS, AS and CS clear a bit, while AI and CI set
	/// one. BIN or BIN2 replace the whole value when read. IgnoreCase and IgnoreNonSpace are
	/// present only if a CI or AI token sets them.
	/// </summary>
	public SqlCompareOptions CompareOptions { get; private set; }

	/// <summary>
	/// Looked up by the full name in SortIds, ignoring case; 0 when the name is not listed.
	/// Different names can share one id, as Czech_BIN and Slovak_BIN both give 80.
	/// </summary>
	public int SortId { get; private set; }

	/// <summary>
	/// Returns the one cached Collation for this exact name, parsing it on first request. Parse
	/// errors propagate as ArgumentException before Add runs, so nothing is cached and a bad name
	/// throws again on every call.
	/// </summary>
	public static Collation GetOrCreate(string collationName)
	{
		// An empty string is rejected with the same ArgumentNullException as null.
		if (string.IsNullOrEmpty(collationName))
		{
			throw new ArgumentNullException("collationName");
		}
		Collation collation;
		// Checking once under a short lock lets repeat names skip the parse path. The second check
		// inside the lock stops two threads that miss together from both calling Add, which would
		// throw on the duplicate key.
		if (!Collation.TryGetCached(collationName, out collation))
		{
			object obj;
			// Takes the same SyncRoot lock as TryGetCached; Parse and the lazy table fills inside
			// it therefore run one caller at a time.
			Monitor.Enter(obj = Collation.SyncRoot);
			try
			{
				if (!Collation.Cache.TryGetValue(collationName, out collation))
				{
					collation = Collation.Parse(collationName);
					Collation.Cache.Add(collationName, collation);
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}
		return collation;
	}

	/// <summary>
	/// Reads the cache under SyncRoot so the lookup cannot overlap an Add made by GetOrCreate on
	/// another thread.
	/// </summary>
	private static bool TryGetCached(string collationName, out Collation collation)
	{
		lock (Collation.SyncRoot)
		{
			return Collation.Cache.TryGetValue(collationName, out collation);
		}
	}

	private Collation()
	{
	}

	/// <summary>
	/// Splits the name on underscores and reads the tokens from last to first, so tokens further
	/// left overwrite what later ones set. For Latin1_General_100_CI_AS, AS and CI set the accent
	/// and case flags. The token 100 sets Version 2 and, as the first non-flag token, fixes
	/// LocaleName as Latin1_General_100, mapped to code page 1252 and LCID 1033. General and Latin1
	/// change nothing. The full name is not in SortIds, so SortId is 0.
	/// </summary>
	private static Collation Parse(string collationName)
	{
		// Collects the index of every underscore; 8 is only a starting capacity.
		List<int> numList = new List<int>(8);
		int num = 0;
		while (true)
		{
			// IndexOf returns -1 when no underscore remains at or after num, which ends the scan.
			num = collationName.IndexOf('_', num);
			if (num < 0)
			{
				break;
			}
			// A leading underscore would leave an empty first token.
			if (num == 0)
			{
				throw new ArgumentException("Invalid collation name: it cannot start with underscore symbol.", "collationName");
			}
			// A trailing underscore would leave an empty last token.
			if (num == collationName.Length - 1)
			{
				throw new ArgumentException("Invalid collation name: it cannot end with underscore symbol.", "collationName");
			}
			// An underscore directly after the previous one would leave an empty token, as in
			// A__B.
			if (numList.Count > 0 && num == numList[numList.Count - 1] + 1)
			{
				throw new ArgumentException("Invalid collation name: two sequential underscore symbols.", "collationName");
			}
			numList.Add(num);
			// Starting the next search one past this hit keeps IndexOf from finding it again.
			num++;
		}
		// A name with no underscore, such as Latin1, is rejected here, so every name that passes
		// has at least two tokens.
		if (numList.Count == 0)
		{
			throw new ArgumentException("The collation name must contain at least one underscore symbol.", "collationName");
		}
		// The sentinels -1 and Length turn the list into token boundaries: token i runs from
		// numList[i-1]+1 up to numList[i]. For A_BC the list becomes [-1, 1, 4], giving A (start
		// 0, length 1) and BC (start 2, length 2).
		numList.Insert(0, -1);
		numList.Add(collationName.Length);
		Collation collation = new Collation();
		collation.Name = collationName;
		// Defaults applied before any token is read; -1 for CodePage and Lcid stays only if no
		// locale entry is found.
		collation.SortOrder = SourceOrigin.Internal;
		collation.IsWindowsCollation = true;
		collation.CodePage = -1;
		collation.Lcid = -1;
		collation.IsSupplementary = false;
		collation.CompareOptions = SqlCompareOptions.IgnoreKanaType | SqlCompareOptions.IgnoreWidth;
		// i counts down to 1, the token right after the -1 sentinel, so the first token of the
		// name is read last.
		for (int i = numList.Count - 1; i > 0; i--)
		{
			string text = collationName.Substring(numList[i - 1] + 1, numList[i] - numList[i - 1] - 1);
			// Flag matching ignores case, so ci and CI behave alike, but the Locales lookup below
			// uses the name's original spelling.
			string upper = text.ToUpperInvariant();
			// Binary tokens mark every sensitivity flag true and overwrite CompareOptions
			// outright, discarding bits set by tokens to their right.
			if (upper == "BIN")
			{
				collation.IsCaseSensitive = true;
				collation.IsAccentSensitive = true;
				collation.IsKanaSensitive = true;
				collation.IsWidthSensitive = true;
				collation.IsWindowsCollation = false;
				collation.SortOrder = SourceOrigin.External;
				collation.CompareOptions = SqlCompareOptions.BinarySort;
			}
			else if (upper == "BIN2")
			{
				collation.IsCaseSensitive = true;
				collation.IsAccentSensitive = true;
				collation.IsKanaSensitive = true;
				collation.IsWidthSensitive = true;
				collation.IsWindowsCollation = false;
				collation.SortOrder = SourceOrigin.Generated;
				collation.CompareOptions = SqlCompareOptions.BinarySort2;
			}
			else if (upper == "SC")
			{
				collation.IsSupplementary = true;
			}
			else if (upper == "WS")
			{
				collation.IsWidthSensitive = true;
				// Clearing one bit, rather than assigning, keeps the other options gathered so
				// far.
				collation.CompareOptions = collation.CompareOptions & ~SqlCompareOptions.IgnoreWidth;
			}
			else if (upper == "KS")
			{
				collation.IsKanaSensitive = true;
				collation.CompareOptions = collation.CompareOptions & ~SqlCompareOptions.IgnoreKanaType;
			}
			else if (upper == "AS")
			{
				collation.IsAccentSensitive = true;
				collation.CompareOptions = collation.CompareOptions & ~SqlCompareOptions.IgnoreNonSpace;
			}
			else if (upper == "AI")
			{
				// AI and AS both write IsAccentSensitive, so if a name carried both, the one
				// further left, read last, decides.
				collation.IsAccentSensitive = false;
				collation.CompareOptions = collation.CompareOptions | SqlCompareOptions.IgnoreNonSpace;
			}
			else if (upper == "CS")
			{
				collation.IsCaseSensitive = true;
				collation.CompareOptions = collation.CompareOptions & ~SqlCompareOptions.IgnoreCase;
			}
			else if (upper == "CI")
			{
				collation.IsCaseSensitive = false;
				collation.CompareOptions = collation.CompareOptions | SqlCompareOptions.IgnoreCase;
			}
			else
			{
				// Every token that is not a sensitivity or binary flag lands here, including
				// locale words such as General; only PREF, SQL, 90 and 100 change a property
				// directly.
				if (upper == "PREF")
				{
					collation.IsPreference = true;
				}
				else if (upper == "SQL")
				{
					collation.IsWindowsCollation = false;
				}
				else if (upper == "90")
				{
					collation.Version = 1;
				}
				else if (upper == "100")
				{
					collation.Version = 2;
				}
				// Only the first non-flag token met from the right sets LocaleName, as the prefix
				// ending at that token. For SQL_Latin1_General_CP1_CI_AS this is
				// SQL_Latin1_General_CP1, mapped to 1252 and 1033; SQL is read later and only
				// clears IsWindowsCollation.
				if (collation.LocaleName == null)
				{
					collation.LocaleName = collationName.Substring(0, numList[i]);
					// Count 0 means the table has not been filled yet; the re-check under the
					// dictionary's own lock stops a second fill, whose Add calls would throw on
					// duplicate keys.
					if (Locales.Count == 0)
					{
						object obj;
						Monitor.Enter(obj = Collation.Locales);
						try
						{
							if (Collation.Locales.Count == 0)
							{
								Collation.FillLocales();
							}
						}
						finally
						{
							Monitor.Exit(obj);
						}
					}
					KeyValuePair<int, int> keyValuePair;
					// A miss keeps CodePage and Lcid at -1 while LocaleName stays set.
					if (Locales.TryGetValue(collation.LocaleName, out keyValuePair))
					{
						collation.CodePage = keyValuePair.Key;
						collation.Lcid = keyValuePair.Value;
					}
				}
			}
		}
		// The same once-only fill as Locales, locking on the SortIds dictionary itself.
		if (SortIds.Count == 0)
		{
			object obj;
			Monitor.Enter(obj = Collation.SortIds);
			try
			{
				if (Collation.SortIds.Count == 0)
				{
					Collation.FillSortIds();
				}
			}
			finally
			{
				Monitor.Exit(obj);
			}
		}
		int id;
		// Matched on the full name ignoring case, so SQL_Latin1_General_CP1_CI_AS finds the Cp1
		// entry and gets 52; unknown names get 0.
		if (!SortIds.TryGetValue(collationName, out id))
		{
			id = 0;
		}
		collation.SortId = id;
		return collation;
	}

	/// <summary>
	/// Maps a locale prefix, in the form Parse builds for LocaleName, to a pair whose Key becomes
	/// CodePage and whose Value becomes Lcid. Keys are compared case-sensitively, and Add throws on
	/// a repeated key, so each key must appear once.
	/// </summary>
	private static void FillLocales()
	{
		Locales.Add("Albanian", new KeyValuePair<int, int>(1250, 1052));
		Locales.Add("Albanian_100", new KeyValuePair<int, int>(1250, 1052));
		Locales.Add("Arabic", new KeyValuePair<int, int>(1256, 1025));
		Locales.Add("Arabic_100", new KeyValuePair<int, int>(1256, 1025));
		// A Key of 0 is stored as-is, so such locales end with CodePage 0 rather than the -1 used
		// for an unknown locale.
		Locales.Add("Assamese_100", new KeyValuePair<int, int>(0, 1101));
		Locales.Add("Azeri_Cyrillic_100", new KeyValuePair<int, int>(1251, 2092));
		Locales.Add("Azeri_Latin_100", new KeyValuePair<int, int>(1254, 1068));
		Locales.Add("Bashkir_100", new KeyValuePair<int, int>(1251, 1133));
		Locales.Add("Bengali_100", new KeyValuePair<int, int>(0, 1093));
		Locales.Add("Bosnian_Cyrillic_100", new KeyValuePair<int, int>(1251, 8218));
		Locales.Add("Bosnian_Latin_100", new KeyValuePair<int, int>(1250, 5146));
		Locales.Add("Breton_100", new KeyValuePair<int, int>(1252, 1150));
		// Keys keep a suffix such as _90 or _100 because LocaleName includes the version token
		// when it is the rightmost non-flag token.
		Locales.Add("Chinese_Hong_Kong_Stroke_90", new KeyValuePair<int, int>(950, 3076));
		Locales.Add("Chinese_PRC", new KeyValuePair<int, int>(936, 2052));
		Locales.Add("Chinese_PRC_90", new KeyValuePair<int, int>(936, 2052));
		Locales.Add("Chinese_PRC_Stroke", new KeyValuePair<int, int>(936, 133124));
		Locales.Add("Chinese_PRC_Stroke_90", new KeyValuePair<int, int>(936, 133124));
		Locales.Add("Chinese_Simplified_Pinyin_100", new KeyValuePair<int, int>(936, 2052));
		Locales.Add("Chinese_Simplified_Stroke_Order_100", new KeyValuePair<int, int>(936, 133124));
		Locales.Add("Chinese_Taiwan_Bopomofo", new KeyValuePair<int, int>(950, 197636));
		Locales.Add("Chinese_Taiwan_Bopomofo_90", new KeyValuePair<int, int>(950, 197636));
		Locales.Add("Chinese_Taiwan_Stroke", new KeyValuePair<int, int>(950, 1028));
		Locales.Add("Chinese_Taiwan_Stroke_90", new KeyValuePair<int, int>(950, 1028));
		Locales.Add("Chinese_Traditional_Bopomofo_100", new KeyValuePair<int, int>(950, 197636));
		Locales.Add("Chinese_Traditional_Pinyin_100", new KeyValuePair<int, int>(950, 5124));
		Locales.Add("Chinese_Traditional_Stroke_Count_100", new KeyValuePair<int, int>(950, 1028));
		Locales.Add("Chinese_Traditional_Stroke_Order_100", new KeyValuePair<int, int>(950, 136196));
		Locales.Add("Corsican_100", new KeyValuePair<int, int>(1252, 1155));
		Locales.Add("Croatian", new KeyValuePair<int, int>(1250, 1050));
		Locales.Add("Croatian_100", new KeyValuePair<int, int>(1250, 1050));
		Locales.Add("Cyrillic_General", new KeyValuePair<int, int>(1251, 1049));
		Locales.Add("Cyrillic_General_100", new KeyValuePair<int, int>(1251, 1049));
		Locales.Add("Czech", new KeyValuePair<int, int>(1250, 1029));
		Locales.Add("Czech_100", new KeyValuePair<int, int>(1250, 1029));
		Locales.Add("Danish_Greenlandic_100", new KeyValuePair<int, int>(1252, 1030));
		Locales.Add("Danish_Norwegian", new KeyValuePair<int, int>(1252, 1030));
		Locales.Add("Dari_100", new KeyValuePair<int, int>(1256, 1164));
		Locales.Add("Divehi_100", new KeyValuePair<int, int>(0, 1125));
		Locales.Add("Divehi_90", new KeyValuePair<int, int>(0, 1125));
		Locales.Add("Estonian", new KeyValuePair<int, int>(1257, 1061));
		Locales.Add("Estonian_100", new KeyValuePair<int, int>(1257, 1061));
		Locales.Add("Finnish_Swedish", new KeyValuePair<int, int>(1252, 1035));
		Locales.Add("Finnish_Swedish_100", new KeyValuePair<int, int>(1252, 1035));
		Locales.Add("French", new KeyValuePair<int, int>(1252, 1036));
		Locales.Add("French_100", new KeyValuePair<int, int>(1252, 1036));
		Locales.Add("Frisian_100", new KeyValuePair<int, int>(1252, 1122));
		Locales.Add("Georgian_Modern_Sort", new KeyValuePair<int, int>(1252, 66615));
		Locales.Add("Georgian_Modern_Sort_100", new KeyValuePair<int, int>(1252, 66615));
		Locales.Add("German_PhoneBook", new KeyValuePair<int, int>(1252, 66567));
		Locales.Add("German_PhoneBook_100", new KeyValuePair<int, int>(1252, 66567));
		Locales.Add("Greek", new KeyValuePair<int, int>(1253, 1032));
		Locales.Add("Greek_100", new KeyValuePair<int, int>(1253, 1032));
		Locales.Add("Hebrew", new KeyValuePair<int, int>(1255, 1037));
		Locales.Add("Hebrew_100", new KeyValuePair<int, int>(1255, 1037));
		Locales.Add("Hungarian", new KeyValuePair<int, int>(1250, 1038));
		Locales.Add("Hungarian_100", new KeyValuePair<int, int>(1250, 1038));
		Locales.Add("Hungarian_Technical", new KeyValuePair<int, int>(1250, 66574));
		Locales.Add("Hungarian_Technical_100", new KeyValuePair<int, int>(1250, 66574));
		Locales.Add("Icelandic", new KeyValuePair<int, int>(1252, 1039));
		Locales.Add("Icelandic_100", new KeyValuePair<int, int>(1252, 1039));
		Locales.Add("Indic_General_100", new KeyValuePair<int, int>(0, 1081));
		Locales.Add("Indic_General_90", new KeyValuePair<int, int>(0, 1081));
		Locales.Add("Japanese", new KeyValuePair<int, int>(932, 1041));
		Locales.Add("Japanese_90", new KeyValuePair<int, int>(932, 1041));
		Locales.Add("Japanese_Bushu_Kakusu_100", new KeyValuePair<int, int>(932, 263185));
		Locales.Add("Japanese_Unicode", new KeyValuePair<int, int>(932, 66577));
		Locales.Add("Japanese_XJIS_100", new KeyValuePair<int, int>(932, 1041));
		Locales.Add("Kazakh_100", new KeyValuePair<int, int>(1251, 1087));
		Locales.Add("Kazakh_90", new KeyValuePair<int, int>(1251, 1087));
		Locales.Add("Khmer_100", new KeyValuePair<int, int>(0, 1107));
		Locales.Add("Korean_100", new KeyValuePair<int, int>(949, 1042));
		Locales.Add("Korean_90", new KeyValuePair<int, int>(949, 1042));
		Locales.Add("Korean_Wansung", new KeyValuePair<int, int>(949, 1042));
		Locales.Add("Lao_100", new KeyValuePair<int, int>(0, 1108));
		Locales.Add("Latin1_General", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("Latin1_General_100", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("Latvian", new KeyValuePair<int, int>(1257, 1062));
		Locales.Add("Latvian_100", new KeyValuePair<int, int>(1257, 1062));
		Locales.Add("Lithuanian", new KeyValuePair<int, int>(1257, 1063));
		Locales.Add("Lithuanian_100", new KeyValuePair<int, int>(1257, 1063));
		Locales.Add("Macedonian_FYROM_100", new KeyValuePair<int, int>(1251, 1071));
		Locales.Add("Macedonian_FYROM_90", new KeyValuePair<int, int>(1251, 1071));
		Locales.Add("Maltese_100", new KeyValuePair<int, int>(0, 1082));
		Locales.Add("Maori_100", new KeyValuePair<int, int>(0, 1153));
		Locales.Add("Mapudungan_100", new KeyValuePair<int, int>(1252, 1146));
		Locales.Add("Modern_Spanish", new KeyValuePair<int, int>(1252, 3082));
		Locales.Add("Modern_Spanish_100", new KeyValuePair<int, int>(1252, 3082));
		Locales.Add("Mohawk_100", new KeyValuePair<int, int>(1252, 1148));
		Locales.Add("Nepali_100", new KeyValuePair<int, int>(0, 1121));
		Locales.Add("Norwegian_100", new KeyValuePair<int, int>(1252, 1044));
		Locales.Add("Pashto_100", new KeyValuePair<int, int>(0, 1123));
		Locales.Add("Persian_100", new KeyValuePair<int, int>(1256, 1065));
		Locales.Add("Polish", new KeyValuePair<int, int>(1250, 1045));
		Locales.Add("Polish_100", new KeyValuePair<int, int>(1250, 1045));
		Locales.Add("Romanian", new KeyValuePair<int, int>(1250, 1048));
		Locales.Add("Romanian_100", new KeyValuePair<int, int>(1250, 1048));
		Locales.Add("Romansh_100", new KeyValuePair<int, int>(1252, 1047));
		Locales.Add("Sami_Norway_100", new KeyValuePair<int, int>(1252, 1083));
		Locales.Add("Sami_Sweden_Finland_100", new KeyValuePair<int, int>(1252, 2107));
		Locales.Add("Serbian_Cyrillic_100", new KeyValuePair<int, int>(1251, 3098));
		Locales.Add("Serbian_Latin_100", new KeyValuePair<int, int>(1250, 2074));
		Locales.Add("Slovak", new KeyValuePair<int, int>(1250, 1051));
		Locales.Add("Slovak_100", new KeyValuePair<int, int>(1250, 1051));
		Locales.Add("Slovenian", new KeyValuePair<int, int>(1250, 1060));
		Locales.Add("Slovenian_100", new KeyValuePair<int, int>(1250, 1060));
		// SQL_ keys end with the code-page token, such as CP1, since in those names that token is
		// the rightmost one that is not a flag.
		Locales.Add("SQL_1xCompat_CP850", new KeyValuePair<int, int>(850, 1033));
		Locales.Add("SQL_AltDiction_CP850", new KeyValuePair<int, int>(850, 1033));
		Locales.Add("SQL_AltDiction_Pref_CP850", new KeyValuePair<int, int>(850, 1033));
		Locales.Add("SQL_AltDiction2_CP1253", new KeyValuePair<int, int>(1253, 1033));
		Locales.Add("SQL_Croatian_CP1250", new KeyValuePair<int, int>(1250, 1050));
		Locales.Add("SQL_Czech_CP1250", new KeyValuePair<int, int>(1250, 1029));
		Locales.Add("SQL_Danish_Pref_CP1", new KeyValuePair<int, int>(1252, 1030));
		Locales.Add("SQL_EBCDIC037_CP1", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("SQL_EBCDIC273_CP1", new KeyValuePair<int, int>(1252, 66567));
		Locales.Add("SQL_EBCDIC277_CP1", new KeyValuePair<int, int>(1252, 1030));
		Locales.Add("SQL_EBCDIC278_CP1", new KeyValuePair<int, int>(1252, 1035));
		Locales.Add("SQL_EBCDIC280_CP1", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("SQL_EBCDIC284_CP1", new KeyValuePair<int, int>(1252, 3082));
		Locales.Add("SQL_EBCDIC285_CP1", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("SQL_EBCDIC297_CP1", new KeyValuePair<int, int>(1252, 1036));
		Locales.Add("SQL_Estonian_CP1257", new KeyValuePair<int, int>(1257, 1061));
		Locales.Add("SQL_Hungarian_CP1250", new KeyValuePair<int, int>(1250, 1038));
		Locales.Add("SQL_Icelandic_Pref_CP1", new KeyValuePair<int, int>(1252, 1039));
		Locales.Add("SQL_Latin1_General_CP1", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("SQL_Latin1_General_CP1250", new KeyValuePair<int, int>(1250, 1033));
		Locales.Add("SQL_Latin1_General_CP1251", new KeyValuePair<int, int>(1251, 1033));
		Locales.Add("SQL_Latin1_General_CP1253", new KeyValuePair<int, int>(1253, 1033));
		Locales.Add("SQL_Latin1_General_CP1254", new KeyValuePair<int, int>(1254, 1055));
		Locales.Add("SQL_Latin1_General_CP1255", new KeyValuePair<int, int>(1255, 1033));
		Locales.Add("SQL_Latin1_General_CP1256", new KeyValuePair<int, int>(1256, 1033));
		Locales.Add("SQL_Latin1_General_CP1257", new KeyValuePair<int, int>(1257, 1033));
		Locales.Add("SQL_Latin1_General_CP437", new KeyValuePair<int, int>(437, 1033));
		Locales.Add("SQL_Latin1_General_CP850", new KeyValuePair<int, int>(850, 1033));
		Locales.Add("SQL_Latin1_General_Pref_CP1", new KeyValuePair<int, int>(1252, 1033));
		Locales.Add("SQL_Latin1_General_Pref_CP437", new KeyValuePair<int, int>(437, 1033));
		Locales.Add("SQL_Latin1_General_Pref_CP850", new KeyValuePair<int, int>(850, 1033));
		Locales.Add("SQL_Latvian_CP1257", new KeyValuePair<int, int>(1257, 1062));
		Locales.Add("SQL_Lithuanian_CP1257", new KeyValuePair<int, int>(1257, 1063));
		Locales.Add("SQL_MixDiction_CP1253", new KeyValuePair<int, int>(1253, 1033));
		Locales.Add("SQL_Polish_CP1250", new KeyValuePair<int, int>(1250, 1045));
		Locales.Add("SQL_Romanian_CP1250", new KeyValuePair<int, int>(1250, 1048));
		Locales.Add("SQL_Scandinavian_CP850", new KeyValuePair<int, int>(850, 1035));
		Locales.Add("SQL_Scandinavian_Pref_CP850", new KeyValuePair<int, int>(850, 1035));
		Locales.Add("SQL_Slovak_CP1250", new KeyValuePair<int, int>(1250, 1051));
		Locales.Add("SQL_Slovenian_CP1250", new KeyValuePair<int, int>(1250, 1060));
		Locales.Add("SQL_SwedishPhone_Pref_CP1", new KeyValuePair<int, int>(1252, 1035));
		Locales.Add("SQL_SwedishStd_Pref_CP1", new KeyValuePair<int, int>(1252, 1035));
		Locales.Add("SQL_Ukrainian_CP1251", new KeyValuePair<int, int>(1251, 1058));
		Locales.Add("Syriac_100", new KeyValuePair<int, int>(0, 1114));
		Locales.Add("Syriac_90", new KeyValuePair<int, int>(0, 1114));
		Locales.Add("Tamazight_100", new KeyValuePair<int, int>(1252, 2143));
		Locales.Add("Tatar_100", new KeyValuePair<int, int>(1251, 1092));
		Locales.Add("Tatar_90", new KeyValuePair<int, int>(1251, 1092));
		Locales.Add("Thai", new KeyValuePair<int, int>(874, 1054));
		Locales.Add("Thai_100", new KeyValuePair<int, int>(874, 1054));
		Locales.Add("Tibetan_100", new KeyValuePair<int, int>(0, 1105));
		Locales.Add("Traditional_Spanish", new KeyValuePair<int, int>(1252, 1034));
		Locales.Add("Traditional_Spanish_100", new KeyValuePair<int, int>(1252, 1034));
		Locales.Add("Turkish", new KeyValuePair<int, int>(1254, 1055));
		Locales.Add("Turkish_100", new KeyValuePair<int, int>(1254, 1055));
		Locales.Add("Turkmen_100", new KeyValuePair<int, int>(1250, 1090));
		Locales.Add("Uighur_100", new KeyValuePair<int, int>(1256, 1152));
		Locales.Add("Ukrainian", new KeyValuePair<int, int>(1251, 1058));
		Locales.Add("Ukrainian_100", new KeyValuePair<int, int>(1251, 1058));
		Locales.Add("Upper_Sorbian_100", new KeyValuePair<int, int>(1252, 1070));
		Locales.Add("Urdu_100", new KeyValuePair<int, int>(1256, 1056));
		Locales.Add("Uzbek_Latin_100", new KeyValuePair<int, int>(1254, 1091));
		Locales.Add("Uzbek_Latin_90", new KeyValuePair<int, int>(1254, 1091));
		Locales.Add("Vietnamese", new KeyValuePair<int, int>(1258, 1066));
		Locales.Add("Vietnamese_100", new KeyValuePair<int, int>(1258, 1066));
		Locales.Add("Welsh_100", new KeyValuePair<int, int>(1252, 1106));
		Locales.Add("Yakut_100", new KeyValuePair<int, int>(1251, 1157));
	}

	/// <summary>
	/// Maps full collation names to sort ids, compared case-insensitively, so Cp437 and CP437
	/// spellings match either way; names absent here get 0 in Parse.
	/// </summary>
	private static void FillSortIds()
	{
		SortIds.Add("SQL_Latin1_General_Cp437_BIN", 30);
		SortIds.Add("SQL_Latin1_General_Cp437_CS_AS", 31);
		SortIds.Add("SQL_Latin1_General_Cp437_CI_AS", 32);
		SortIds.Add("SQL_Latin1_General_Pref_CP437_CI_AS", 33);
		SortIds.Add("SQL_Latin1_General_Cp437_CI_AI", 34);
		SortIds.Add("SQL_Latin1_General_Cp850_BIN", 40);
		SortIds.Add("SQL_Latin1_General_Cp850_CS_AS", 41);
		SortIds.Add("SQL_Latin1_General_Cp850_CI_AS", 42);
		SortIds.Add("SQL_Latin1_General_Pref_CP850_CI_AS", 43);
		SortIds.Add("SQL_Latin1_General_Cp850_CI_AI", 44);
		SortIds.Add("SQL_1Xcompat_CP850_CI_AS", 49);
		SortIds.Add("Latin1_General_BIN", 50);
		SortIds.Add("SQL_Latin1_General_Cp1_CS_AS", 51);
		SortIds.Add("SQL_Latin1_General_Cp1_CI_AS", 52);
		SortIds.Add("SQL_Latin1_General_Pref_CP1_CI_AS", 53);
		SortIds.Add("SQL_Latin1_General_Cp1_CI_AI", 54);
		SortIds.Add("SQL_AltDiction_Cp850_CS_AS", 55);
		SortIds.Add("SQL_AltDiction_Pref_CP850_CI_AS", 56);
		SortIds.Add("SQL_AltDiction_Cp850_CI_AI", 57);
		SortIds.Add("SQL_Scandinavian_Pref_Cp850_CI_AS", 58);
		SortIds.Add("SQL_Scandinavian_Cp850_CS_AS", 59);
		SortIds.Add("SQL_Scandinavian_Cp850_CI_AS", 60);
		SortIds.Add("SQL_AltDiction_Cp850_CI_AS", 61);
		SortIds.Add("Latin1_General_CS_AS", 71);
		SortIds.Add("Latin1_General_CI_AS", 72);
		SortIds.Add("Danish_Norwegian_CS_AS", 73);
		SortIds.Add("Finnish_Swedish_CS_AS", 74);
		SortIds.Add("Icelandic_CS_AS", 75);
		// Distinct names sharing id 80 are allowed; only the keys must be unique.
		SortIds.Add("Hungarian_BIN", 80);
		SortIds.Add("Albanian_BIN", 80);
		SortIds.Add("Croatian_BIN", 80);
		SortIds.Add("Czech_BIN", 80);
		SortIds.Add("Romanian_BIN", 80);
		SortIds.Add("Slovak_BIN", 80);
		SortIds.Add("Slovenian_BIN", 80);
		SortIds.Add("SQL_Latin1_General_Cp1250_CS_AS", 81);
		SortIds.Add("SQL_Latin1_General_Cp1250_CI_AS", 82);
		SortIds.Add("SQL_Czech_Cp1250_CS_AS", 83);
		SortIds.Add("SQL_Czech_Cp1250_CI_AS", 84);
		SortIds.Add("SQL_Hungarian_Cp1250_CS_AS", 85);
		SortIds.Add("SQL_Hungarian_Cp1250_CI_AS", 86);
		SortIds.Add("SQL_Polish_Cp1250_CS_AS", 87);
		SortIds.Add("SQL_Polish_Cp1250_CI_AS", 88);
		SortIds.Add("SQL_Romanian_Cp1250_CS_AS", 89);
		SortIds.Add("SQL_Romanian_Cp1250_CI_AS", 90);
		SortIds.Add("SQL_Croatian_Cp1250_CS_AS", 91);
		SortIds.Add("SQL_Croatian_Cp1250_CI_AS", 92);
		SortIds.Add("SQL_Slovak_Cp1250_CS_AS", 93);
		SortIds.Add("SQL_Slovak_Cp1250_CI_AS", 94);
		SortIds.Add("SQL_Slovenian_Cp1250_CS_AS", 95);
		SortIds.Add("SQL_Slovenian_Cp1250_CI_AS", 96);
		SortIds.Add("Cyrillic_General_BIN", 104);
		SortIds.Add("Ukrainian_BIN", 104);
		SortIds.Add("Macedonian_FYROM_90_BIN", 104);
		SortIds.Add("SQL_Latin1_General_Cp1251_CS_AS", 105);
		SortIds.Add("SQL_Latin1_General_Cp1251_CI_AS", 106);
		SortIds.Add("SQL_Ukrainian_Cp1251_CS_AS", 107);
		SortIds.Add("SQL_Ukrainian_Cp1251_CI_AS", 108);
		SortIds.Add("Greek_BIN", 112);
		SortIds.Add("SQL_Latin1_General_Cp1253_CS_AS", 113);
		SortIds.Add("SQL_Latin1_General_Cp1253_CI_AS", 114);
		SortIds.Add("SQL_MixDiction_Cp1253_CS_AS", 120);
		SortIds.Add("SQL_AltDiction_Cp1253_CS_AS", 121);
		SortIds.Add("SQL_Latin1_General_Cp1253_CI_AI", 124);
		SortIds.Add("Turkish_BIN", 128);
		SortIds.Add("SQL_Latin1_General_Cp1254_CS_AS", 129);
		SortIds.Add("SQL_Latin1_General_Cp1254_CI_AS", 130);
		SortIds.Add("Hebrew_BIN", 136);
		SortIds.Add("SQL_Latin1_General_Cp1255_CS_AS", 137);
		SortIds.Add("SQL_Latin1_General_Cp1255_CI_AS", 138);
		SortIds.Add("Arabic_BIN", 144);
		SortIds.Add("SQL_Latin1_General_Cp1256_CS_AS", 145);
		SortIds.Add("SQL_Latin1_General_Cp1256_CI_AS", 146);
		SortIds.Add("SQL_Latin1_General_Cp1257_CS_AS", 153);
		SortIds.Add("SQL_Latin1_General_Cp1257_CI_AS", 154);
		SortIds.Add("SQL_Estonian_Cp1257_CS_AS", 155);
		SortIds.Add("SQL_Estonian_Cp1257_CI_AS", 156);
		SortIds.Add("SQL_Latvian_Cp1257_CS_AS", 157);
		SortIds.Add("SQL_Latvian_Cp1257_CI_AS", 158);
		SortIds.Add("SQL_Lithuanian_Cp1257_CS_AS", 159);
		SortIds.Add("SQL_Lithuanian_Cp1257_CI_AS", 160);
		SortIds.Add("SQL_Danish_Pref_Cp1_CI_AS", 183);
		SortIds.Add("SQL_SwedishPhone_Pref_Cp1_CI_AS", 184);
		SortIds.Add("SQL_SwedishStd_Pref_Cp1_CI_AS", 185);
		SortIds.Add("SQL_Icelandic_Pref_Cp1_CI_AS", 186);
		SortIds.Add("Japanese_BIN", 192);
		SortIds.Add("Japanese_CI_AS", 193);
		SortIds.Add("Korean_Wansung_BIN", 194);
		SortIds.Add("Korean_Wansung_CI_AS", 195);
		SortIds.Add("Chinese_Taiwan_Stroke_BIN", 196);
		SortIds.Add("Chinese_Taiwan_Stroke_CI_AS", 197);
		SortIds.Add("Chinese_PRC_BIN", 198);
		SortIds.Add("Chinese_PRC_CI_AS", 199);
		SortIds.Add("Japanese_CS_AS", 200);
		SortIds.Add("Korean_Wansung_CS_AS", 201);
		SortIds.Add("Chinese_Taiwan_Stroke_CS_AS", 202);
		SortIds.Add("Chinese_PRC_CS_AS", 203);
		SortIds.Add("Thai_BIN", 204);
		SortIds.Add("Thai_CI_AS", 205);
		SortIds.Add("Thai_CS_AS", 206);
		SortIds.Add("SQL_EBCDIC037_CP1_CS_AS", 210);
		SortIds.Add("SQL_EBCDIC273_CP1_CS_AS", 211);
		SortIds.Add("SQL_EBCDIC277_CP1_CS_AS", 212);
		SortIds.Add("SQL_EBCDIC278_CP1_CS_AS", 213);
		SortIds.Add("SQL_EBCDIC280_CP1_CS_AS", 214);
		SortIds.Add("SQL_EBCDIC284_CP1_CS_AS", 215);
		SortIds.Add("SQL_EBCDIC285_CP1_CS_AS", 216);
		SortIds.Add("SQL_EBCDIC297_CP1_CS_AS", 217);
	}

	/// <summary>
	/// Guards Cache; GetOrCreate and TryGetCached both lock on it.
	/// </summary>
	private static object SyncRoot = new object();

	/// <summary>
	/// Grows without eviction: each distinct name, compared case-sensitively, keeps one entry for
	/// the life of the process; 3000 is only the initial capacity.
	/// </summary>
	private static Dictionary<string, Collation> Cache = new Dictionary<string, Collation>(3000);

	/// <summary>
	/// Filled on first need by FillLocales and then only read; the default comparer makes lookups
	/// case-sensitive, and the dictionary doubles as its own lock object during the fill.
	/// </summary>
	private static Dictionary<string, KeyValuePair<int, int>> Locales = new Dictionary<string, KeyValuePair<int, int>>(200);

	/// <summary>
	/// Filled once by FillSortIds; OrdinalIgnoreCase lets full names match whatever their case.
	/// </summary>
	private static Dictionary<string, int> SortIds = new Dictionary<string, int>(200, StringComparer.OrdinalIgnoreCase);
}
