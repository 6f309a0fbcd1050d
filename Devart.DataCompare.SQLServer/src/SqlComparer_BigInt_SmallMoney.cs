/*
 * Compares a bigint source with a smallmoney target like the money case: the source is scaled by
 * 10000 and compared as a long, and sources beyond ±214748 (int.MaxValue divided by 10000,
 * truncated) are flagged Incompatible.
 */
namespace Devart.DataCompare.SQLServer{
    internal sealed class SqlComparer_BigInt_SmallMoney:SqlValueComparer{
        public override bool CanBeIncompatible{get{return true;}}
        public unsafe override bool CheckCompatibility(){long iv=*(long*)sourcePointer;if(iv<-214748||iv>214748){return false;}return true;}
        public unsafe override ValueCompareResult Compare(){ValueCompareResult ret;long iv=*(long*)sourcePointer;bool flag=true;if(iv<-214748||iv>214748){flag=false;}iv*=10000;long num2=*(long*)targetPointer;if(iv<num2){ret=ValueCompareResult.Less;}else if(iv>num2){ret=ValueCompareResult.Greater;}else{ret=ValueCompareResult.Equal;}if(!flag){ret|=ValueCompareResult.Incompatible;}return ret;}}
}
