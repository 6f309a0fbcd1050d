/*
 * Base for XML comparers: it renders binary XML values to UTF-16 text and stores that text in the
 * data stream when a value is finalized. SimpleTextWriter collects rendered chars as raw bytes in
 * a growable buffer. GetXML renders a value on first use and puts the writer into the value's
 * object slot, so later comparisons and StoreXmlValue reuse the text. Each side owns one writer
 * that every render on that side reuses.
 */
using System;
using System.Data.SqlTypes;
using System.Text;
using System.Xml;
using System.IO;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal abstract class SqlComparer_XML_Base : SqlValueComparer
	{
		#region SimpleTextWriter

		/// <summary>
		/// Text writer that appends chars as little-endian UTF-16 bytes into charBuffer; charCount
		/// counts chars, not bytes.
		/// </summary>
		protected sealed class SimpleTextWriter : TextWriter
		{
			internal byte[] charBuffer;
			internal int charCount;


			public SimpleTextWriter()
			{
				this.charBuffer = new byte[32768];
			}

			public void Reset(int approximateLength)
			{
				this.charCount = 0;
				// The size hint is scaled by 170/128, about 1.33; for example, 1000 gives 1328
				// chars, which is 2656 bytes and already fits in the initial 32768-byte buffer.
				int requiredLength = (approximateLength * 170) >> 7;
				unsafe
				{
					if (charBuffer.Length < requiredLength * 2)
					{
						Array.Resize<byte>(ref this.charBuffer, requiredLength * 2);
					};
				}
			}

			public unsafe string GetString()
			{
				string str;
				fixed (byte* pBuffer = charBuffer)
				{
					str = new string((char*)pBuffer, 0, charCount);
				}
				return str;
			}

			public override Encoding Encoding
			{
				get
				{
					return Encoding.Unicode;
				}
			}

			public override unsafe void Write(char[] buffer, int index, int count)
			{
				unsafe
				{
					int requiredLength = charCount + count;
					// Growth adds room for one more write of the same size; for example, charCount
					// 16000 plus 1000 needs 34000 bytes, so the buffer grows to 36000.
					if (requiredLength * 2 > charBuffer.Length)
					{
						Array.Resize<byte>(ref charBuffer, (requiredLength + count) * 2);
					};
					fixed (char* pSrcBuffer = buffer)
					{
						fixed (byte* pDstBuffer = charBuffer)
						{
							if (IntPtr.Size > 4)
							{
								// The copy size is count * 2 bytes, and the destination is
								// addressed in 2-byte units from charCount.
								MemoryCopy.CopyBlock64Bit((byte*)(pSrcBuffer + index), (byte*)(((short*)pDstBuffer) + charCount), (int)(count * 2));
							}
							else
							{
								MemoryCopy.CopyBlock32Bit((byte*)(pSrcBuffer + index), (byte*)(((short*)pDstBuffer) + charCount), (int)(count * 2));
							};
						}
					};
				}
				charCount += count;
			}

			public override unsafe void Write(string value)
			{
				unsafe
				{
					int requiredLength = charCount + value.Length;
					if (requiredLength * 2 > charBuffer.Length)
					{
						Array.Resize<byte>(ref charBuffer, (requiredLength + value.Length) * 2);
					};
					fixed (char* pSrcBuffer = value)
					{
						fixed (byte* pDstBuffer = charBuffer)
						{
							if (IntPtr.Size > 4)
							{
								MemoryCopy.CopyBlock64Bit((byte*)pSrcBuffer, (byte*)(((short*)pDstBuffer) + charCount), (int)(value.Length * 2));
							}
							else
							{
								MemoryCopy.CopyBlock32Bit((byte*)pSrcBuffer, (byte*)(((short*)pDstBuffer) + charCount), (int)(value.Length * 2));
							};
						}
					};
				}
				charCount += value.Length;
			}

			public override void Flush()
			{
				// Nothing to do
			}
		}
		#endregion
		
		/// <summary>
		/// Reusable writers for the source and target sides; a rendered text is valid only until
		/// the next render on the same side.
		/// </summary>
		protected SimpleTextWriter textWriter1;
		protected SimpleTextWriter textWriter2;

		public SqlComparer_XML_Base()
		{
			textWriter1 = new SimpleTextWriter();
			textWriter2 = new SimpleTextWriter();
		}


		/// <summary>
		/// Rendered XML is written to the data stream only when the caller asks for the data to be
		/// stored.
		/// </summary>
		internal override unsafe void FinalizeSource(bool storeData)
		{
			unsafe
			{
				if (storeData)
				{
					StoreXmlValue(sourcePointer, context.LeftValues, sourceOffset, textWriter1);
				};
			}
		}

		internal override unsafe void FinalizeTarget(bool storeData)
		{
			unsafe
			{
				if (storeData)
				{
					StoreXmlValue(targetPointer, context.RightValues, targetOffset, textWriter2);
				};
			}
		}

		private unsafe void StoreXmlValue(byte* pValue, object[] objValues, int objValIndex, SimpleTextWriter textWriter)
		{
			unsafe
			{
				// Mask bit 4 marks a value that already holds a length and stream position, so it
				// is not written a second time.
				if ((*pValue & 4) != 0)
				{
					return;
				};

				byte[] binXmlData;
				// The slot holds either the writer left by an earlier GetXML or the raw binary XML
				// bytes, which are rendered here.
				SimpleTextWriter renderedXml = objValues[objValIndex] as SimpleTextWriter;

				if (renderedXml == null)
				{
					renderedXml = textWriter;
					binXmlData = (byte[])objValues[objValIndex];
					PrintXML(binXmlData, renderedXml);
				};


				// Store the data
				int dataLength = renderedXml.charCount * 2;
				// The header is the one the deserializers read: the length in the upper 24 bits of
				// the first int with the mask byte below it, then the 8-byte stream position at
				// offset 4.
				Stream memStream = context.DataStream;

				// Write info mask and data length
				*((int*)pValue) = (dataLength << 8) | 4;

				// Write "position" of the value
				*((long*)(pValue + 4)) = memStream.Position;

				// Write data
				memStream.Write(renderedXml.charBuffer, 0, dataLength);
			}
		}


		protected void PrintXML(byte[] binXmlData, SimpleTextWriter textWriter)
		{
			// The binary length serves only as a size hint; the writer still grows if the rendered
			// text is longer.
			textWriter.Reset(binXmlData.Length);

			MemoryStream memStream1 = new MemoryStream(binXmlData, false);
			using (memStream1)
			{
				XmlReader xmlReader = XmlServices.CreateXmlBinaryReader(memStream1);
				using (xmlReader)
				{
					XmlServices.PrintXML(xmlReader, textWriter);
				}
			}
		}

		protected unsafe SimpleTextWriter GetXML(byte* pValue, object[] objValues, int objValueIndex, SimpleTextWriter textWriter)
		{
			unsafe
			{
				SimpleTextWriter renderedXml = objValues[objValueIndex] as SimpleTextWriter;
				if (renderedXml == null)
				{
					renderedXml = textWriter;
					byte[] binXmlData = (byte[])objValues[objValueIndex];
					PrintXML(binXmlData, renderedXml);
					// Replacing the binary bytes with the writer marks the value as rendered, so
					// StoreXmlValue and later GetXML calls skip rendering.
					objValues[objValueIndex] = renderedXml;
				};
				return renderedXml;
			}
		}
	}
}
