/*
 * Shared machinery for comparing text values. Configure turns a column pair's settings into one of
 * three orderings: UTF-16 code units, code-page bytes, or a .NET culture's rules. The protected
 * Compare streams both values when no culture, trimming or encoding is needed, and otherwise reads
 * both texts whole. Derived comparers call Configure once, then call Compare and
 * CheckCompatibility per value, optionally passing a string in place of the source.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;
using Devart.DbEntities.SQLServer;
namespace Devart.DataCompare.SQLServer {
    internal abstract partial class SqlComparer_Char_Base : SqlValueComparer {
        /// <summary>
        /// Negative sentinel LCIDs for the binary orderings; neither is ever passed to
        /// GetCompareInfo.
        /// </summary>
        protected const int LCID_BIN = -1;
        protected const int LCID_BIN2 = -2;
        private bool canBeIncompatible;
        private int compareLCID;
        private CompareInfo compareInfo;
        private CompareOptions compareOptions;
        private bool ignoreTrailingSpaces;
        private Encoding encoding;
        /// <summary>
        /// Reused buffers for each side's code-page bytes; Configure sizes them and EnsureLength
        /// grows them in Compare.
        /// </summary>
        private byte[] sourceEncodedChars;
        private byte[] targetEncodedChars;
        private long targetMaxChars;
        public override bool CanBeIncompatible {
            get { return canBeIncompatible; }
        }
        protected void Configure(SqlDataType sourceType, long sourceMaxChars, SqlDataType targetType, long targetMaxChars, string originalCollation, int compareLCID, StringCompareStyles stringCompareStyle, bool ignoreTrailingSpaces) {
            this.targetMaxChars = targetMaxChars;
            // Only a source column longer than the target can yield values that do not fit, e.g.
            // nvarchar(100) into nvarchar(40).
            canBeIncompatible = sourceMaxChars > this.targetMaxChars;
            compareInfo = null;
            compareOptions = CompareOptions.None;
            encoding = null;
            if ((compareLCID != LCID_BIN) && (compareLCID != LCID_BIN2)) {
                try {
                    compareInfo = CompareInfo.GetCompareInfo(compareLCID);
                } catch {
                    // An LCID the runtime cannot resolve falls back to bin2, so ordinal or
                    // code-page ordering is used instead.
                    compareLCID = LCID_BIN2;
                }
            }
            this.compareLCID = compareLCID;
            if ((compareLCID == LCID_BIN) || (compareLCID == LCID_BIN2)) {
                // Code-page byte order applies only to key columns with a known collation where
                // neither side is Unicode; other binary cases stay ordinal over UTF-16.
                if (IsKey && (!String.IsNullOrEmpty(originalCollation)) && (!SqlDataTypeConversion.IsUnicode(sourceType)) && (!SqlDataTypeConversion.IsUnicode(targetType))) {
                    int encodingCodePage = Collation.GetOrCreate(originalCollation).CodePage;
                    // If the code page cannot be loaded, the exception is ignored and encoding
                    // stays null, which leaves ordinal ordering.
                    try {
                        encoding = Encoding.GetEncoding(encodingCodePage);
                        // Pre-sizing is capped at 65536 characters, so max-length columns do not
                        // allocate huge buffers; longer values grow them later.
                        const long charsLimit = 65536;
                        int maxBytes = encoding.GetMaxByteCount((int)(sourceMaxChars > charsLimit ? charsLimit : sourceMaxChars));
                        if ((sourceEncodedChars == null) || (sourceEncodedChars.Length < maxBytes)) {
                            Array.Resize(ref sourceEncodedChars, maxBytes);
                        }
                        maxBytes = encoding.GetMaxByteCount((int)(targetMaxChars > charsLimit ? charsLimit : targetMaxChars));
                        if ((targetEncodedChars == null) || (targetEncodedChars.Length < maxBytes)) {
                            Array.Resize(ref targetEncodedChars, maxBytes);
                        }
                    } catch {
                    }
                }
            } else {
                // Each style flag maps onto one CompareOptions flag; IgnoreAccents becomes
                // IgnoreNonSpace.
                if ((stringCompareStyle & StringCompareStyles.IgnoreCase) != 0) {
                    compareOptions |= CompareOptions.IgnoreCase;
                }
                if ((stringCompareStyle & StringCompareStyles.IgnoreAccents) != 0) {
                    compareOptions |= CompareOptions.IgnoreNonSpace;
                }
                if ((stringCompareStyle & StringCompareStyles.IgnoreKanaType) != 0) {
                    compareOptions |= CompareOptions.IgnoreKanaType;
                }
                if ((stringCompareStyle & StringCompareStyles.IgnoreWidth) != 0) {
                    compareOptions |= CompareOptions.IgnoreWidth;
                }
            }
            this.ignoreTrailingSpaces = ignoreTrailingSpaces;
        }

        /// <summary>
        /// Streams both stored texts as UTF-16 bytes in 4096-byte chunks and orders them by code
        /// unit; an overrideSourceStream replaces the source and is disposed with it.
        /// </summary>
        unsafe protected ValueCompareResult CompareStreams(Stream overrideSourceStream) {
            Stream sStream = null;
            Stream tStream = null;
            try {
                if (overrideSourceStream != null) {
                    sStream = overrideSourceStream;
                } else {
                    sStream = new SqlSerializerStream(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues, context, true);
                }
                tStream = new SqlSerializerStream(targetPointer, context.RightValues, targetOffset, TargetStreamedValues, context, true);
                byte[] sb = new byte[4096];
                byte[] tb = new byte[4096];
                while (true) {
                    int sread = sStream.Read(sb, 0, sb.Length);
                    int tread = tStream.Read(tb, 0, tb.Length);
                    // A side that runs out first holds the shorter text and orders first.
                    if ((sread == 0) && (tread == 0)) {
                        break;
                    } else if (sread == 0) {
                        return ValueCompareResult.Less;
                    } else if (tread == 0) {
                        return ValueCompareResult.Greater;
                    }
                    fixed (byte* psb = sb, ptb = tb) {
                        char* src = (char*)psb, tgt = (char*)ptb;
                        // Byte counts halve into UTF-16 code units, so 4096 bytes give 2048
                        // characters per pass.
                        int cmpLength = (sread < tread ? sread : tread) >> 1;
                        for (int i = 0; i < cmpLength; i++) {
                            if (*src < *tgt) {
                                return ValueCompareResult.Less;
                            } else if (*src > *tgt) {
                                return ValueCompareResult.Greater;
                            }
                            ++src;
                            ++tgt;
                        }
                    }
                    if (sread < tread) {
                        return ValueCompareResult.Less;
                    } else if (sread > tread) {
                        return ValueCompareResult.Greater;
                    }
                }
            } finally {
                if (sStream != null) {
                    sStream.Dispose();
                }
                if (tStream != null) {
                    tStream.Dispose();
                }
            }
            // Reached only on equality, since every other outcome returns inside the loop; the
            // reference copy happens only when the source came from its stored value.
            if (overrideSourceStream == null) {
                SqlValueSerializer.CopyValueReference(targetPointer, sourcePointer, context.DataCache);
            }
            return ValueCompareResult.Equal;
        }

        /// <summary>
        /// Compares the source text, or overrideSourceValue in its place, with the target text.
        /// Binary collations order by UTF-16 code units, or by the bytes of the code page for
        /// non-Unicode keys; the others order by the culture rules set up in Configure.
        /// </summary>
        unsafe protected ValueCompareResult Compare(string overrideSourceValue) {
            // Without a culture, trimming or code page, ordinal UTF-16 order needs no decoding, so
            // the streamed path is taken; an override string is encoded as UTF-16LE to match the
            // stored bytes.
            if (compareInfo == null && !ignoreTrailingSpaces && encoding == null) {
                return CompareStreams(overrideSourceValue == null ? null : new MemoryStream(Encoding.Unicode.GetBytes(overrideSourceValue), false));
            }
            // This path reads both texts whole and, unlike CompareStreams, never shares the stored
            // value on equality.
            string source = overrideSourceValue ?? ReadText(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues);
            string target = ReadText(targetPointer, context.RightValues, targetOffset, TargetStreamedValues);
            if (ignoreTrailingSpaces) {
                // Only the space character is trimmed, so 'abc  ' equals 'abc' but a trailing tab
                // still counts.
                source = source.TrimEnd(' ');
                target = target.TrimEnd(' ');
            }
            int result;
            if (compareInfo != null) {
                result = compareInfo.Compare(source, target, compareOptions);
            } else if (encoding != null) {
                // Each side is encoded into its reused buffer, first grown to the code page's
                // worst case for this length; GetBytes returns the real byte count.
                int sourceLength = encoding.GetBytes(source, 0, source.Length, sourceEncodedChars = EnsureLength(sourceEncodedChars, encoding.GetMaxByteCount(source.Length)), 0);
                int targetLength = encoding.GetBytes(target, 0, target.Length, targetEncodedChars = EnsureLength(targetEncodedChars, encoding.GetMaxByteCount(target.Length)), 0);
                result = 0;
                for (int i = 0; i < sourceLength && i < targetLength && result == 0; i++) {
                    result = sourceEncodedChars[i].CompareTo(targetEncodedChars[i]);
                }
                // When the common prefix is equal, the shorter byte sequence orders first, so 'ab'
                // is Less than 'abc'.
                if (result == 0) {
                    result = sourceLength.CompareTo(targetLength);
                }
            } else {
                result = string.CompareOrdinal(source, target);
            }
            return result < 0 ? ValueCompareResult.Less : result > 0 ? ValueCompareResult.Greater : ValueCompareResult.Equal;
        }

        /// <summary>
        /// Grows but never shrinks; callers store the returned array, because Array.Resize may
        /// replace it.
        /// </summary>
        private static byte[] EnsureLength(byte[] buffer, int length) {
            if (buffer == null || buffer.Length < length) {
                Array.Resize(ref buffer, length);
            }
            return buffer;
        }

        /// <summary>
        /// Copies the whole stream into memory and decodes it as UTF-16; GetBuffer can be longer
        /// than the data, so the length is passed explicitly.
        /// </summary>
        private unsafe string ReadText(byte* value, object[] values, int valueIndex, SegmentListWriter streamedValues) {
            using (Stream stream = new SqlSerializerStream(value, values, valueIndex, streamedValues, context, true)) {
                MemoryStream text = new MemoryStream();
                stream.CopyTo(text);
                return Encoding.Unicode.GetString(text.GetBuffer(), 0, (int)text.Length);
            }
        }

        protected unsafe bool CheckCompatibility(string overrideSourceValue) {
            long srcLength;
            if (overrideSourceValue != null) {
                srcLength = overrideSourceValue.Length;
            } else {
                // The stored length is in bytes, two per UTF-16 unit, so 20 bytes count as 10
                // characters.
                srcLength = SqlValueSerializer.GetDataLength(sourcePointer) >> 1;
            }
            return (srcLength <= targetMaxChars);
        }

        /// <summary>
        /// Maps a language option to an LCID: bin and bin2, in any case, give the sentinels, inv
        /// gives the invariant culture, and any other value is taken as a culture name, which
        /// throws if the runtime does not know it.
        /// </summary>
        protected static int CompareLanguageToLCID(string language) {
            if (String.Equals(language, "bin", StringComparison.OrdinalIgnoreCase)) {
                return LCID_BIN;
            } else if (String.Equals(language, "bin2", StringComparison.OrdinalIgnoreCase)) {
                return LCID_BIN2;
            } else if (String.Equals(language, "inv", StringComparison.OrdinalIgnoreCase)) {
                return CompareInfo.GetCompareInfo(String.Empty).LCID;
            } else {
                return CompareInfo.GetCompareInfo(language).LCID;
            }
        }
    }
}
