/*
 * Decides whether a character source value is valid XML, and whether it equals the XML text that a
 * binary XML target renders to. CheckCompatibility parses the source stream as an XML fragment
 * with whitespace ignored and sends the output to a writer that discards it, so only parse errors
 * matter. Compare renders the target through the base class's cached GetXML, then streams the
 * source bytes and checks them against the rendered UTF-16 bytes. The source is finalized as a
 * plain serialized value, while the target keeps the base class's XML storage.
 */
using System.Data.SqlTypes;
using System.Text;
using System.Xml;
using System.IO;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed partial class SqlComparer_Char_XML_Equality : SqlComparer_XML_Base
	{
		/// <summary>
		/// Writer that throws away everything written to it, so that XmlServices.PrintXML can walk
		/// the whole document without building any text.
		/// </summary>
		private sealed class NullTextWriter : TextWriter
		{
			public override Encoding Encoding
			{
				get
				{
					return Encoding.Unicode;
				}
			}

			public override void Write(char[] buffer, int index, int count)
			{
				// Nothing to do
			}

			public override void Write(string value)
			{
				// Nothing to do
			}
		}

		private NullTextWriter nullTextWriter = new NullTextWriter();


		public override bool CanBeIncompatible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Parsing the entire source is the only test here: an XmlException thrown anywhere in the
		/// walk makes the value incompatible, and any other exception propagates.
		/// </summary>
		public override unsafe bool CheckCompatibility()
		{
			try
			{
				unsafe
				{
					using (Stream stream = new SqlSerializerStream(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues, context, true))
					{
						using (StreamReader reader = new StreamReader(stream, Encoding.Unicode))
						{
							XmlReaderSettings settings = new XmlReaderSettings();
							settings.CloseInput = true;
							settings.ConformanceLevel = ConformanceLevel.Fragment;
							settings.IgnoreWhitespace = true;
							using (XmlReader xmlReader = XmlReader.Create(reader, settings))
							{
								// The output goes to nullTextWriter, so this call only drives the
								// reader through every node and surfaces malformed input.
								XmlServices.PrintXML(xmlReader, nullTextWriter);
							}
						}
					}
				}
			}
			catch (XmlException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Equal when the source text is exactly the text the target XML renders to.
		/// </summary>
		public override unsafe ValueCompareResult Compare()
		{
			// The target's rendered text is cached in its object slot by GetXML, so later calls
			// for the same value skip the binary XML rendering.
			SimpleTextWriter targetText = GetXML(targetPointer, context.RightValues, targetOffset, textWriter2);
			using (Stream stream = new SqlSerializerStream(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues, context, true))
			{
				// The source stream yields UTF-16 bytes, so the lengths must match two bytes per
				// rendered char; for example, a target rendered as "<a/>" (4 chars) needs an
				// 8-byte source.
				if (stream.Length != targetText.charCount * 2)
					return ValueCompareResult.Different;
				byte[] buffer = context.GetBytes(4096);
				int position = 0;
				int read;
				while ((read = stream.Read(buffer, 0, 4096)) > 0)
				{
					// position counts the bytes already checked, so each 4096-byte chunk is
					// matched against the same byte range of charBuffer.
					for (int i = 0; i < read; i++)
						if (buffer[i] != targetText.charBuffer[position + i])
							return ValueCompareResult.Different;
					position += read;
				}
			}
			return ValueCompareResult.Equal;
		}

		/// <summary>
		/// Overrides the base XML storage so that the character source is finalized as an ordinary
		/// serialized value rather than as rendered XML.
		/// </summary>
		internal override unsafe void FinalizeSource(bool storeData)
		{
			unsafe
			{
				SqlValueSerializer.FinalizeValue(sourcePointer, context.LeftValues, sourceOffset, SourceStreamedValues, context, storeData);
			}
		}
	}
}
