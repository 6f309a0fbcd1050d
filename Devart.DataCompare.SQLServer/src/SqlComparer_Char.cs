/*
 * Chooses how a char-family column pair is compared (collation, culture, case, accent, kana and
 * width options, and trailing-space handling) and passes the choices to the base class. The base
 * class then does the work in Compare and CheckCompatibility, with no override string. The
 * Finalize methods release each side's streamed data.
 */
using System;
using Devart.DbEntities.SQLServer;
namespace Devart.DataCompare.SQLServer {
    internal sealed class SqlComparer_Char:SqlComparer_Char_Base{protected override void Configure(){int lcid=LCID_BIN;StringCompareStyles style=StringCompareStyles.None;string collation=ColumnPair .SelectedCollation ;
                bool useDefaults = false;
                // The collation falls back from the pair's chosen one to the target's, then to the
                // source's, and may stay null.
                if (collation == null && TargetTypeDesc .Collation != null)collation=TargetTypeDesc .Collation;
                if (collation == null && SourceTypeDesc .Collation != null)collation=SourceTypeDesc .Collation;
                // Key columns always take their ordering from the collation and ignore the
                // per-pair options.
                if (IsKey)useDefaults = true;
                else
                {
                    SqlDataCompareOptionsStorage o2 = ColumnPair.Owner.OptionsStorage;
                    string language = o2.StringCompareLanguage.Get(ColumnPair);
                    // When the language resolves to inv without being defined for this pair and a
                    // collation is known, the collation's own settings win.
                    if (language == "inv" && !String.IsNullOrEmpty(collation) && (!o2.StringCompareLanguage.IsDefined(ColumnPair)))
                        useDefaults = true;
                    else
                    {
                        useDefaults = false;
                        lcid = CompareLanguageToLCID(language);
                        style = o2.StringCompareStyle.Get(ColumnPair);
                    }
                }
                // Sort order External maps to the bin sentinel and Generated to bin2; other
                // collations supply their own LCID, and each insensitive trait adds an ignore
                // flag.
                if(useDefaults){
                    Collation orderInfo=Collation.GetOrCreate(collation);
                    if(orderInfo.SortOrder==SourceOrigin.External)lcid=LCID_BIN;
                    else if(orderInfo.SortOrder==SourceOrigin.Generated)lcid=LCID_BIN2;
                    else lcid=orderInfo.Lcid;
                    style=StringCompareStyles.None;
                    if(!orderInfo.IsCaseSensitive)style|=StringCompareStyles.IgnoreCase;
                    if(!orderInfo.IsAccentSensitive)style|=StringCompareStyles.IgnoreAccents;
                    if(!orderInfo.IsKanaSensitive)style|=StringCompareStyles.IgnoreKanaType;
                    if(!orderInfo.IsWidthSensitive)style|=StringCompareStyles.IgnoreWidth;
                }
                bool trimSpaces=false;
                // Fixed-length char or nchar on either side always drops trailing spaces; other
                // non-key columns follow the option, and other key columns never trim.
                if(SourceTypeDesc .Type ==SqlDataType.Char ||SourceTypeDesc .Type ==SqlDataType.NChar ||TargetTypeDesc .Type ==SqlDataType.Char ||TargetTypeDesc .Type ==SqlDataType.NChar )trimSpaces=true;
                else if(!IsKey )trimSpaces=ColumnPair .Owner .OptionsStorage .IgnoreTrailingSpaces .Get(ColumnPair );
                base.Configure(SourceTypeDesc.Type,SourceTypeDesc.MaxLength,TargetTypeDesc.Type,TargetTypeDesc.MaxLength,collation,lcid,style,trimSpaces);}

        public override ValueCompareResult Compare() {
            return Compare(null);
        }

        public override bool CheckCompatibility() {
            return CheckCompatibility(null);
        }

        internal unsafe override void FinalizeSource(bool storeData) {
            SqlValueSerializer.FinalizeValue(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues, context, storeData);
        }

        internal unsafe override void FinalizeTarget(bool storeData) {
            SqlValueSerializer.FinalizeValue(targetPointer, context.RightValues, targetOffset, TargetStreamedValues, context, storeData);
        }
    }
}
