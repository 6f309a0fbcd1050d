/*
 * Reads a mapping from XML with a root Mapping element and nested DatabasePair, SchemaPair,
 * TablePair and ColumnPair elements, any of which may contain Option elements. For each pair
 * element it builds entities that hold only names, calls Map on the matching mapping to get the
 * pair, and reads the children into that pair. Options are applied by name through a table loaded
 * at the start of Deserialize and released in its finally block, so the instance methods work only
 * during a Deserialize call. An unexpected element raises XmlException, and an unknown option name
 * raises InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Devart.Compare;
using Devart.DbEntities;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class XmlMappingDeserializer
    {
        /// <summary>
        /// Option lookup by name, filled only while Deserialize runs.
        /// </summary>
        private Dictionary<string, IOption> options;

        internal void Deserialize(XmlReader reader, SqlDatabaseMapping mapping)
        {
            // The reader must already be positioned on the root Mapping element, otherwise this
            // throws.
            EnsureElementName(reader.LocalName, XmlMappingSerializer.XmlTagMapping);

            if (reader.IsEmptyElement)
                return;

            this.options = mapping.OptionsStorage.GetAllOptions();
            try
            {
                if (!reader.IsEmptyElement)
                    ReadRootPairContent(reader, mapping, ((IMapping)mapping).ParentPair);
            }
            finally
            {
                this.options.Clear();
                this.options = null;
            }
        }

        private void ReadRootPairContent(XmlReader reader, SqlDatabaseMapping mapping, IPair parentPair)
        {
            // Options placed directly under the root apply to the parent pair of the database
            // mapping.
            while (ReadToElement(reader))
            {
                if (reader.LocalName == XmlMappingSerializer.XmlTagOption)
                    ReadOption(reader, parentPair);
                else if (reader.LocalName == XmlMappingSerializer.XmlTagDatabasePair)
                {
                    // IsEmptyElement is read before any attribute is read, because MoveToAttribute
                    // leaves the reader on an attribute node, where IsEmptyElement is false.
                    var isEmpty = reader.IsEmptyElement;
                    EnsureElementName(reader.LocalName, XmlMappingSerializer.XmlTagDatabasePair);
                    var source = new SqlDatabase() { Name = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrSource) };
                    var target = new SqlDatabase() { Name = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrTarget) };
                    var databasePair = mapping.Map(source, target);

                    // Children are read only for a non-empty element. Otherwise ReadToElement
                    // would consume the following siblings as if they were this element's content.
                    if (!isEmpty)
                        ReadDatabasePairContent(reader, databasePair);
                }
                else
                    ThrowUnsupportedTagException(reader);
            }
        }

        private void ReadDatabasePairContent(XmlReader reader, SqlDatabasePair parentPair)
        {
            SqlSchemaMapping schemaMapping = parentPair.SchemaMapping;
            SqlTableMapping tableMapping = parentPair.TableMapping;
            while (ReadToElement(reader))
            {
                if (reader.LocalName == XmlMappingSerializer.XmlTagOption)
                    ReadOption(reader, parentPair);
                else if (reader.LocalName == XmlMappingSerializer.XmlTagSchemaPair)
                {
                    var isEmpty = reader.IsEmptyElement;
                    EnsureElementName(reader.LocalName, XmlMappingSerializer.XmlTagSchemaPair);
                    var source = new DatabaseSchema() { Name = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrSource) };
                    var target = new DatabaseSchema() { Name = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrTarget) };
                    var schemaPair = schemaMapping.Map(source, target);
                    if (!isEmpty)
                        ReadSchemaPairContent(reader, schemaPair);
                }
                else if (reader.LocalName == XmlMappingSerializer.XmlTagTablePair)
                {
                    var isEmpty = reader.IsEmptyElement;
                    // A missing schema defaults to "dbo" and a missing type defaults to "Table".
                    // The serializer omits the type for tables and omits an empty schema.
                    var schemaSrc = ReadOptionalAttribute(reader, XmlMappingSerializer.XmlAttrSourceSchema, "dbo");
                    var nameSrc = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrSource);
                    var typeSrc = ReadOptionalAttribute(reader, XmlMappingSerializer.XmlAttrSourceType, "Table");
                    var schemaDst = ReadOptionalAttribute(reader, XmlMappingSerializer.XmlAttrTargetSchema, "dbo");
                    var nameDst = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrTarget);
                    var typeDst = ReadOptionalAttribute(reader, XmlMappingSerializer.XmlAttrTargetType, "Table");

                    var source = CreateTableEntity(typeSrc, schemaSrc, nameSrc);
                    var target = CreateTableEntity(typeDst, schemaDst, nameDst);

                    var tablePair = tableMapping.Map(source, target);
                    if (!isEmpty)
                        ReadTablePairContent(reader, tablePair);
                }
                else
                    ThrowUnsupportedTagException(reader);
            }
        }

        private void ReadSchemaPairContent(XmlReader reader, SqlSchemaPair parentPair)
        {
            while (ReadToElement(reader))
            {
                if (reader.LocalName == XmlMappingSerializer.XmlTagOption)
                    ReadOption(reader, parentPair);
                else
                    ThrowUnsupportedTagException(reader);
            }
        }

        private void ReadTablePairContent(XmlReader reader, SqlTablePair parentPair)
        {
            while (ReadToElement(reader))
            {
                if (reader.LocalName == XmlMappingSerializer.XmlTagOption)
                    ReadOption(reader, parentPair);
                else if (reader.LocalName == XmlMappingSerializer.XmlTagColumnPair)
                {
                    var isEmpty = reader.IsEmptyElement;

                    EnsureElementName(reader.LocalName, XmlMappingSerializer.XmlTagColumnPair);
                    var source = new SqlColumn() { Name = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrSource) };
                    var target = new SqlColumn() { Name = ReadRequiredAttribute(reader, XmlMappingSerializer.XmlAttrTarget) };

                    var columnPair = parentPair.ColumnMapping.Map(source, target);
                    if (!isEmpty)
                        ReadColumnPairContent(reader, columnPair);
                }
                else
                    ThrowUnsupportedTagException(reader);
            }
        }

        private void ReadColumnPairContent(XmlReader reader, SqlColumnPair parentPair)
        {
            while (ReadToElement(reader))
            {
                if (reader.LocalName == XmlMappingSerializer.XmlTagOption)
                    ReadOption(reader, parentPair);
                else
                    ThrowUnsupportedTagException(reader);
            }
        }

        /// <summary>
        /// An empty Option element, or one with a missing or empty Name, is ignored silently. Only
        /// a nonempty name that is not in the table throws. MoveToContent returns from the Name
        /// attribute to the owning element before its text is read.
        /// </summary>
        private void ReadOption(XmlReader reader, IPair pair)
        {
            if (reader.IsEmptyElement) return;

            if (!reader.MoveToAttribute(XmlMappingSerializer.XmlAttrName))
                return;

            string name = reader.Value;
            if (string.IsNullOrEmpty(name)) return;

            IOption option;
            if (!this.options.TryGetValue(name, out option))
                throw new InvalidOperationException(String.Format("Unknown option name '{0}'.", name));

            reader.MoveToContent();
            string stringValue = reader.ReadString();
            option.SetStringValue(pair, stringValue);
        }

        /// <summary>
        /// Overload for callers that hold an options storage rather than a pair. It returns false
        /// instead of throwing for a non-Option, empty or unnamed element. The option comes from
        /// GetOption. Unlike the instance overload, it also consumes the end tag.
        /// </summary>
        internal static bool ReadOption(XmlReader reader, SqlDataCompareOptionsStorage optionStorage, out IOption option, out string value)
        {
            option = null;
            value = null;

            if (reader.LocalName != XmlMappingSerializer.XmlTagOption || reader.IsEmptyElement)
                return false;

            if (!reader.MoveToAttribute(XmlMappingSerializer.XmlAttrName))
                return false;

            string name = reader.Value;
            if (string.IsNullOrEmpty(name)) return false;

            option = optionStorage.GetOption(name);

            reader.MoveToContent();
            value = reader.ReadString();
            reader.ReadEndElement();
            return true;
        }

        #region XmlReader helpers

        /// <summary>
        /// Advances to the next child element and skips text, comments and whitespace. It returns
        /// false on the closing tag of the current container or at end of input, which ends each
        /// caller's loop.
        /// </summary>
        private static bool ReadToElement(XmlReader reader)
        {
            while(reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                    return true;
                if (reader.NodeType == XmlNodeType.EndElement)
                    break;
            }

            return false;
        }

        /// <summary>
        /// The type is compared case-insensitively. A null, empty or "Table" type yields a
        /// SqlTable, "View" yields a ViewEntity, and anything else throws ArgumentException.
        /// </summary>
        private static IDbTableEntity CreateTableEntity(string type, string schemaName, string name)
        {
            if (string.IsNullOrEmpty(type) ||
                string.Equals(type, "Table", StringComparison.OrdinalIgnoreCase))
            {
                SqlTable table = new SqlTable() { Name = name };
                table.SetSchemaName(schemaName);
                return table;
            }
            if (string.Equals(type, "View", StringComparison.OrdinalIgnoreCase))
            {
                ViewEntity view = new ViewEntity() { Name = name };
                view.SetSchemaName(schemaName);
                return view;
            }
            throw new ArgumentException(String.Format("Unknown table entity type of '{0}'.", type));
        }

        private static void EnsureElementName(string actual, string expected)
        {
            if (actual != expected)
                throw new InvalidOperationException(String.Format("Invalid element name: '{0}'. Expected name: '{1}'.", actual, expected));
        }

        /// <summary>
        /// Both a missing attribute and an empty attribute value throw.
        /// </summary>
        private static string ReadRequiredAttribute(XmlReader reader, string attr)
        {
            if (!reader.MoveToAttribute(attr) || string.IsNullOrEmpty(reader.Value))
                throw new InvalidOperationException(String.Format("'{0}' element has invalid '{1}' attribute.", reader.LocalName, attr));
            return reader.Value;
        }

        /// <summary>
        /// Only an absent attribute gets the default. A present but empty attribute returns an
        /// empty string.
        /// </summary>
        private static string ReadOptionalAttribute(XmlReader reader, string attr, string defaultValue)
        {
            if (!reader.MoveToAttribute(attr))
                return defaultValue;
            return reader.Value;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "System.Xml.XmlException.#ctor(System.String,System.Exception,System.Int32,System.Int32)")]
        private static void ThrowUnsupportedTagException(XmlReader reader)
        {
            // Position information is added only when the reader is an XmlTextReader.
            var textReader = reader as XmlTextReader;
            if (textReader != null)
                throw new XmlException(String.Format("Unsupported tag of '{0}', line={1}, pos={2}.",
                    reader.LocalName, textReader.LineNumber, textReader.LinePosition),
                    null, textReader.LineNumber, textReader.LinePosition);
            else
                throw new XmlException(String.Format("Unsupported tag of '{0}'.", reader.LocalName));
        }

        private static void ThrowInvalidElementContent(string name)
        {
            throw new InvalidOperationException(String.Format("XML element '{0}' has invalid content.", name));
        }

        #endregion
    }
}
