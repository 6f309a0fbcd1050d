/*
 * Compares two binary values byte by byte through their serialized streams, and flags sources
 * longer than the target column allows. The Finalize methods release each side's streamed data.
 * Configure must run before Compare, since it sets whether the length check runs and the target's
 * byte limit.
 */
namespace Devart.DataCompare.SQLServer{
    internal sealed class SqlComparer_Binary:SqlValueComparer{private bool canBeIncompatible;private long targetMaxBytes;private int localSourceValueOffset;private int localTargetValueOffset;public sealed override bool CanBeIncompatible{get{return canBeIncompatible;}}
		/// <summary>
		/// The length check is enabled only when the source column can hold more bytes than the
		/// target, e.g. varbinary(100) into varbinary(50).
		/// </summary>
		protected override void Configure(){canBeIncompatible=SourceTypeDesc.MaxBytes>TargetTypeDesc.MaxBytes;targetMaxBytes=TargetTypeDesc.MaxBytes ;localSourceValueOffset=0;localTargetValueOffset=0;}
		/// <summary>
		/// Compares the bytes of both values in 4096-byte chunks; after an equal prefix the shorter
		/// value orders first. On equality the source slot shares the target's stored data.
		/// </summary>
		unsafe public override ValueCompareResult Compare(){
			ValueCompareResult result = ValueCompareResult.Equal;
			using (System.IO.Stream sStream = new SqlSerializerStream(sourcePointer, context.LeftValues, sourceOffset + localSourceValueOffset, SourceStreamedValues, context, true))
			using (System.IO.Stream tStream = new SqlSerializerStream(targetPointer, context.RightValues, targetOffset + localTargetValueOffset, TargetStreamedValues, context, true)) {
				byte[] sb = new byte[4096];
				byte[] tb = new byte[4096];
				// The loop stops as soon as a byte differs or the lengths diverge, so only the
				// chunks needed for a decision are read.
				while (result == ValueCompareResult.Equal) {
					int sread = sStream.Read(sb, 0, sb.Length);
					int tread = tStream.Read(tb, 0, tb.Length);
					if (sread == 0 && tread == 0)
						break;
					// Only the bytes both chunks hold are compared; if they match, the shorter
					// read decides, so 0x0102 is Less than 0x010203.
					int cmpLength = sread < tread ? sread : tread;
					for (int i = 0; i < cmpLength && result == ValueCompareResult.Equal; i++) {
						if (sb[i] < tb[i])
							result = ValueCompareResult.Less;
						else if (sb[i] > tb[i])
							result = ValueCompareResult.Greater;
					}
					if (result == ValueCompareResult.Equal && sread != tread)
						result = sread < tread ? ValueCompareResult.Less : ValueCompareResult.Greater;
				}
			}
			if (result == ValueCompareResult.Equal)
				SqlValueSerializer.CopyValueReference(targetPointer, sourcePointer, context.DataCache);
			if (canBeIncompatible && !CheckCompatibility())
				result |= ValueCompareResult.Incompatible;
			return result;
		}
		/// <summary>
		/// Compares the stored source length in bytes with the target limit; 60 bytes into a
		/// 50-byte target are incompatible.
		/// </summary>
		unsafe public override bool CheckCompatibility(){long dataLength=SqlValueSerializer.GetDataLength(sourcePointer) ;
            return dataLength <= targetMaxBytes;
                }
                internal unsafe override void FinalizeSource(bool storeData ){SqlValueSerializer.FinalizeValue(sourcePointer, context.LeftValues, sourceOffset + localSourceValueOffset, SourceStreamedValues, context, storeData);                }

                internal unsafe override void FinalizeTarget(bool storeData ){SqlValueSerializer.FinalizeValue(targetPointer, context.RightValues, targetOffset + localTargetValueOffset, TargetStreamedValues, context, storeData);                }}
}
