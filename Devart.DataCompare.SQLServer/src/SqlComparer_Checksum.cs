/*
 * Compares a source and a target value by the 4-byte integer stored at the start of each, and
 * flags a source value whose data is longer than the target type allows. Configure must run before
 * Compare or CheckCompatibility, since it sets the length limit they use.
 */
namespace Devart.DataCompare.SQLServer {

    internal sealed class SqlComparer_Checksum : SqlValueComparer {


        private bool canBeIncompatible = false;
        private long targetMaxBytes = 0;

        protected override void Configure() {
            // The per-value length check is needed only when the source type can hold more bytes
            // than the target type.
            this.canBeIncompatible = this.SourceTypeDesc.MaxBytes > this.TargetTypeDesc.MaxBytes;
            this.targetMaxBytes = this.TargetTypeDesc.MaxBytes;
        }


        public override bool CanBeIncompatible {get { return this.canBeIncompatible; }}
        

        public override unsafe ValueCompareResult Compare() {
            // The data starts after the 4-byte prefix. If the source data is too long, the result
            // is Different plus Incompatible, and the integers are never compared.
            if (this.canBeIncompatible)
                if (SqlValueSerializer.GetDataLength(this.sourcePointer + 4) > this.targetMaxBytes)
                    return (ValueCompareResult.Different | ValueCompareResult.Incompatible);
                
            (new SqlSerializerStream(this.sourcePointer + 4, context.LeftValues, sourceOffset, SourceStreamedValues,
                                     context, true)).Dispose();
            (new SqlSerializerStream(this.targetPointer + 4, context.RightValues, targetOffset, TargetStreamedValues,
                                     context, true)).Dispose();
                          
            // Compares the prefixes as signed integers. For example, 5 against 9 gives Less.
            int v1 = (*(int*)this.sourcePointer);
            int v2 = (*(int*)this.targetPointer);
            
            if (v1 < v2)
                return ValueCompareResult.Less;
            
            if (v1 > v2) 
                return ValueCompareResult.Greater;
            
            return ValueCompareResult.Equal;   
        }
        
        public override unsafe bool CheckCompatibility() {
            long len = SqlValueSerializer.GetDataLength(this.sourcePointer + 4);
            return len <= targetMaxBytes;
        }
        
        internal override unsafe void FinalizeSource(bool storeData) {
            // Uses the same address past the prefix as the streams in Compare.
            SqlValueSerializer.FinalizeValue(this.sourcePointer + 4, context.LeftValues, sourceOffset, SourceStreamedValues, context, storeData);
        }

        internal override unsafe void FinalizeTarget(bool storeData) {
            SqlValueSerializer.FinalizeValue(this.targetPointer + 4, context.RightValues, targetOffset, TargetStreamedValues, context, storeData);
        }

    }
}
