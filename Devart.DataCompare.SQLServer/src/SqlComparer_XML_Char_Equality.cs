/*
 * Compares a source XML value with a target character value for equality. The XML is rendered to
 * text with GetXML. Its length, at two bytes per char, is checked against the target's stored
 * length and then against its streamed length. Only then are the target bytes read in 4096-byte
 * chunks and matched against the rendered buffer.
 */
using System.IO;

namespace Devart.DataCompare.SQLServer
{
  #region SqlComparer_XML_Base

  internal sealed class SqlComparer_XML_Char_Equality : SqlComparer_XML_Base
  {
    public override bool CanBeIncompatible
    {
      // Incompatibility is possible only when the target type's MaxBytes is below int.MaxValue.
      get { return this.TargetTypeDesc.MaxBytes < int.MaxValue; }
    }

    public override unsafe ValueCompareResult Compare()
    {
      int xmlLength = (int) SqlValueSerializer.GetDataLength(sourcePointer);
      int sourceDataLength = (int) SqlValueSerializer.GetDataLength(targetPointer);
      // An empty target with a non-empty source is different, so the XML is never rendered in that
      // case.
      if (sourceDataLength == 0 && xmlLength != 0)
      {
        return ValueCompareResult.Different;
      }

      SimpleTextWriter sourceTextWriter = GetXML(sourcePointer, context.LeftValues, sourceOffset, textWriter1);

      // The stored length is checked directly only under SizeThreshold; for example, 5 rendered
      // chars must match a length of 10.
      if (sourceDataLength < SqlValueSerializer.SizeThreshold && sourceTextWriter.charCount * 2 != sourceDataLength)
      {
        return ValueCompareResult.Different;
      } 

      using (Stream targetStream = new SqlSerializerStream(targetPointer, context.RightValues, targetOffset, TargetStreamedValues, context, true))
      {       
        // Checked before reading any target bytes, so an oversized value reports Incompatible
        // instead of Different.
        if (sourceTextWriter.charCount > TargetTypeDesc.MaxLength)
        {
          return ValueCompareResult.Incompatible;       
        }
        if (sourceTextWriter.charCount*2 != targetStream.Length)
        {
          return ValueCompareResult.Different;
        }
        int bufLen = 4096;
        var bytes = context.GetBytes(bufLen);

        unsafe
        {
          fixed (byte* pSource = sourceTextWriter.charBuffer, pTarget = bytes)
          {
            // pStream advances through the rendered buffer across every chunk, while pCheckBuf
            // restarts at each chunk's start.
            byte* pStream = pSource;
            int blobLength = (int) targetStream.Length;
            while (blobLength > 0)
            {
              int readBytes = blobLength;
              if (readBytes > bufLen)
              {
                readBytes = bufLen;
              }
              targetStream.Read(bytes, 0, readBytes);
              byte* pCheckBuf = pTarget;
              for (int i = 0; i < readBytes; i++)
              {
                if (*pStream != *pCheckBuf)
                {
                  return ValueCompareResult.Different;
                }
                pStream += 1;
                pCheckBuf += 1;
              }
              blobLength = blobLength - readBytes;
            }
          }
        }
      }
      return ValueCompareResult.Equal;
    }

    public override unsafe bool CheckCompatibility()
    {
      var sourceTextWriter = GetXML(sourcePointer, context.LeftValues, sourceOffset, textWriter1);
      // Applies the same character limit as Compare, rendering the XML again.
      return sourceTextWriter.charCount <= TargetTypeDesc.MaxLength;
    }

    internal override unsafe void FinalizeTarget(bool storeData)
    {
      SqlValueSerializer.FinalizeValue(targetPointer, context.RightValues, targetOffset, TargetStreamedValues, context, storeData);
    }
  }

  #endregion SqlComparer_XML_Base
}
