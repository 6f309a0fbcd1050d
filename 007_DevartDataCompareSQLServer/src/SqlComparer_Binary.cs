namespace Devart.DataCompare.SQLServer{
    /// <summary>
    /// Compares binary values. Incompatibility is possible only when the source column can hold
    /// more bytes than the target.
    /// </summary>
    internal sealed class SqlComparer_Binary:SqlValueComparer{private bool canBeIncompatible;private long targetMaxBytes;private int localSourceValueOffset;private int localTargetValueOffset;public sealed override bool CanBeIncompatible{get{return canBeIncompatible;}}
		protected override void Configure(){canBeIncompatible=SourceTypeDesc.MaxBytes>TargetTypeDesc.MaxBytes;targetMaxBytes=TargetTypeDesc.MaxBytes ;localSourceValueOffset=0;localTargetValueOffset=0;}
		/// <summary>
		/// The stored length of the source value is compared in bytes against the target's maximum.
		/// </summary>
		unsafe public override bool CheckCompatibility(){long dataLength=SqlValueSerializer.GetDataLength(sourcePointer) ;
            return dataLength <= targetMaxBytes;
                }
                /// <summary>
                /// The source is finalized with compression settings and the target with
                /// decompression settings, matching the side each value was read from.
                /// </summary>
                internal unsafe override void FinalizeSource(bool storeData ){SqlValueSerializer.FinalizeValue(sourcePointer ,
                    (object[])opts .sourceCompareData ,sourceOffset  +localSourceValueOffset,opts .sourceFieldLength ,opts .encryption ,opts .compression ,opts ,
                    storeData );                }

                internal unsafe override void FinalizeTarget(bool storeData ){SqlValueSerializer.FinalizeValue(targetPointer ,
                    (object[])opts .targetCompareData ,targetOffset  +localTargetValueOffset,opts .targetFieldLength ,opts .encryption ,opts .decompression ,
                    opts ,storeData );                }}
}
