/*
 * Turns strings into byte sort keys so names can be compared under a chosen collation. The
 * constructor picks Bin, Bin2 or Normal from the language string, and Normal uses a culture's
 * CompareInfo with options built from the flags. GetSortKey can strip underscores and spaces
 * first. It then builds the key with CompareInfo.GetSortKey, or from the raw UTF-16 bytes in the
 * binary modes, and wraps it in a ByteKey.
 */
using System;
using System.Globalization;

internal sealed class CollationComparer
{
    private SortMode sortMode;
    private bool ignoreSpaces;
    private bool ignoreUnderscores;
    /// <summary>
    /// Set only in Normal mode; GetSortKey tests it first to choose the culture path.
    /// </summary>
    private CompareInfo compareInfo;
    private CompareOptions compareOptions;
    /// <summary>
    /// One shared result for empty input in both binary modes, so no zero-length array is allocated
    /// per call.
    /// </summary>
    private static byte[] emptyBytes;

    static CollationComparer()
    {
        CollationComparer.emptyBytes = new byte[0];
    }

    public CollationComparer(string language, ObjectFilter flags, bool ignoreSpaces, bool ignoreUnderscores)
    {
        // An empty name is rejected too, with the same exception type.
        if (string.IsNullOrEmpty(language))
            throw new ArgumentNullException("language");
        this.ignoreSpaces = ignoreSpaces;
        this.ignoreUnderscores = ignoreUnderscores;
        if (string.Equals(language, "bin", StringComparison.OrdinalIgnoreCase))
        {
            this.sortMode = SortMode.Bin;
        }
        else
        {
            if (string.Equals(language, "bin2", StringComparison.OrdinalIgnoreCase))
            {
                this.sortMode = SortMode.Bin2;
            }
            else
            {
                this.sortMode = SortMode.Normal;
                // The name inv selects the invariant culture; any other name goes to
                // GetCompareInfo, which throws for a culture it does not know.
                if (string.Equals(language, "inv", StringComparison.OrdinalIgnoreCase))
                    this.compareInfo = CompareInfo.GetCompareInfo(string.Empty);
                else
                    this.compareInfo = CompareInfo.GetCompareInfo(language);
                this.compareOptions = CompareOptions.None;
                // Each flag adds one option: Table gives IgnoreCase, View gives IgnoreNonSpace,
                // Key gives IgnoreWidth and Index gives IgnoreKanaType. For example, Table plus
                // View yields IgnoreCase | IgnoreNonSpace.
                if ((flags & ObjectFilter.Table) != 0)
                    this.compareOptions |= CompareOptions.IgnoreCase;
                if ((flags & ObjectFilter.View) != 0)
                    this.compareOptions |= CompareOptions.IgnoreNonSpace;
                if ((flags & ObjectFilter.Key) != 0)
                    this.compareOptions |= CompareOptions.IgnoreWidth;
                if ((flags & ObjectFilter.Index) != 0)
                    this.compareOptions |= CompareOptions.IgnoreKanaType;
            }
        }
    }

    public ByteKey GetSortKey(string source)
    {
        if (source == null)
            throw new ArgumentNullException("source");
        // Stripping happens before any mode applies, so with both flags set, my_ col and mycol get
        // equal keys.
        if (this.ignoreUnderscores)
            source = source.Replace("_", "");
        if (this.ignoreSpaces)
            source = source.Replace(" ", "");
        if (this.compareInfo != null)
            return new ByteKey(this.compareInfo.GetSortKey(source, this.compareOptions).KeyData);
        if (this.sortMode == SortMode.Bin)
            return new ByteKey(CollationComparer.GetBinaryBytes(source));
        if (this.sortMode == SortMode.Bin2)
            return new ByteKey(CollationComparer.GetCodePointBytes(source));
        throw new InvalidOperationException("Invalid sort mode.");
    }

    private static unsafe byte[] GetBinaryBytes(string text)
    {
        // Each char takes two bytes. The first char is written high byte first, and the rest are
        // copied byte for byte in memory order. For a two-char little-endian string the output is
        // char0 high, char0 low, char1 low, char1 high.
        int length = text.Length << 1;
        if (length == 0)
            return CollationComparer.emptyBytes;
        byte[] bytes = new byte[length];
        fixed (char* chars = text)
        {
            fixed (byte* buffer = bytes)
            {
                byte* src = (byte*)chars;
                byte* dst = buffer;
                *dst = *(src + 1);
                *(dst + 1) = *src;
                src += 2;
                dst += 2;
                int index = 2;
                while (index < length)
                {
                    *dst = *src;
                    ++index;
                    ++src;
                    ++dst;
                }
            }
        }
        return bytes;
    }

    private static unsafe byte[] GetCodePointBytes(string text)
    {
        // Every char is written high byte first, giving big-endian UTF-16 code units whose byte
        // order follows code unit order. Two chars give char0 high, char0 low, char1 high, char1
        // low.
        int length = text.Length << 1;
        if (length == 0)
            return CollationComparer.emptyBytes;
        byte[] bytes = new byte[length];
        fixed (char* chars = text)
        {
            fixed (byte* buffer = bytes)
            {
                byte* src = (byte*)chars;
                byte* dst = buffer;
                int index = 0;
                while (index < length)
                {
                    *dst = *(src + 1);
                    *(dst + 1) = *src;
                    index += 2;
                    src += 2;
                    dst += 2;
                }
            }
        }
        return bytes;
    }
}
