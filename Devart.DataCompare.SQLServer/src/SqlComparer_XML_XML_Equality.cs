/*
 * Tests two binary XML values for equality by rendering both to text through the base class and
 * comparing the results.
 */
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed partial class SqlComparer_XML_XML_Equality : SqlComparer_XML_Base
	{
		public override bool CanBeIncompatible
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Equal when both values render to the same XML text.
		/// </summary>
		public override unsafe ValueCompareResult Compare()
		{
			SimpleTextWriter sourceText = GetXML(sourcePointer, context.LeftValues, sourceOffset, textWriter1);
			SimpleTextWriter targetText = GetXML(targetPointer, context.RightValues, targetOffset, textWriter2);
			// Different char counts settle the result early; otherwise all charCount * 2 bytes are
			// compared one by one, and the first mismatch returns Different.
			if (sourceText.charCount != targetText.charCount)
				return ValueCompareResult.Different;
			for (int i = 0; i < sourceText.charCount * 2; i++)
				if (sourceText.charBuffer[i] != targetText.charBuffer[i])
					return ValueCompareResult.Different;
			return ValueCompareResult.Equal;
		}
	}
}
