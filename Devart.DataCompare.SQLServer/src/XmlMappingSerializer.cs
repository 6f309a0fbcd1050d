/*
 * Writes a mapping to XML in the layout that XmlMappingDeserializer reads, using the tag and
 * attribute names both classes share. The options storage groups the stored options by pair. Only
 * pairs that carry options, or are ancestors of such pairs, are written, except that database
 * pairs are written in every case. The grouping and the set of pairs to write exist only for the
 * duration of Serialize.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Devart.Compare;
using Devart.DbEntities;

namespace Devart.DataCompare.SQLServer
{
    internal sealed class XmlMappingSerializer
    {
        /// <summary>
        /// These names define the file format for both writing and reading, so changing one changes
        /// what the deserializer expects.
        /// </summary>
        internal const string XmlTagMapping = "Mapping";

        internal const string XmlTagOption = "Option";
        internal const string XmlTagDatabasePair = "DatabasePair";
        internal const string XmlTagSchemaPair = "SchemaPair";
        internal const string XmlTagTablePair = "TablePair";
        internal const string XmlTagColumnPair = "ColumnPair";

        internal const string XmlAttrName = "Name";
        internal const string XmlAttrSource = "Source";
        internal const string XmlAttrSourceSchema = "SourceSchema";
        internal const string XmlAttrTarget = "Target";
        internal const string XmlAttrTargetSchema = "TargetSchema";
        internal const string XmlAttrSourceType = "SourceType";
        internal const string XmlAttrTargetType = "TargetType";

        /// <summary>
        /// groupedPairs holds the options of each pair. pairsToSerialize holds those pairs together
        /// with every ancestor pair.
        /// </summary>
        Dictionary<IPair, List<IOption>> groupedPairs;
        HashSet<IPair> pairsToSerialize;

        internal void Serialize(XmlWriter writer, SqlDatabaseMapping mapping)
        {
            try
            {
                writer.WriteStartElement(XmlTagMapping);
                // When the storage returns no grouping, empty collections are used instead, so the
                // later lookups still work and only bare database pairs are written.
                this.groupedPairs = mapping.OptionsStorage.GroupByPairs();
                if (this.groupedPairs != null)
                {
                    this.pairsToSerialize = GetPairsToSerialize(this.groupedPairs);
                    SerializePairOptions(writer, ((IMapping)mapping).ParentPair);
                }
                else
                {
                    this.groupedPairs = new Dictionary<IPair, List<IOption>>();
                    this.pairsToSerialize = new HashSet<IPair>();
                }
                SerializeDatabaseMapping(writer, mapping);
                writer.WriteEndElement();
            }
            finally
            {
                this.groupedPairs = null;
                this.pairsToSerialize = null;
            }
        }

        private void SerializeDatabaseMapping(XmlWriter writer, SqlDatabaseMapping databaseMapping)
        {
            // Every database pair is written whether or not it has options.
            for (int i = 0; i < databaseMapping.Count; i++)
            {
                var pair = databaseMapping[i];
                writer.WriteStartElement(XmlTagDatabasePair);
                writer.WriteAttributeString(XmlAttrSource, pair.Source.Name);
                writer.WriteAttributeString(XmlAttrTarget, pair.Target.Name);

                SerializePairOptions(writer, pair);

                SerializeSchemaMapping(writer, pair.SchemaMapping);
                SerializeTableMapping(writer, pair.TableMapping);
                writer.WriteEndElement();
            }
        }

        private void SerializeSchemaMapping(XmlWriter writer, SqlSchemaMapping schemaMapping)
        {
            for (int i = 0; i < schemaMapping.Count; i++)
            {
                var pair = schemaMapping[i];
                // Skips any pair that has no options, either on itself or on a descendant.
                if (!this.pairsToSerialize.Contains(pair))
                    continue;

                writer.WriteStartElement(XmlTagSchemaPair);
                writer.WriteAttributeString(XmlAttrSource, pair.Source.Name);
                writer.WriteAttributeString(XmlAttrTarget, pair.Target.Name);
                SerializePairOptions(writer, pair);
                writer.WriteEndElement();
            }
        }

        private void SerializeTableMapping(XmlWriter writer, SqlTableMapping tableMapping)
        {
            for (int i = 0; i < tableMapping.Count; i++)
            {
                var pair = tableMapping[i];
                if (!this.pairsToSerialize.Contains(pair))
                    continue;

                writer.WriteStartElement(XmlTagTablePair);
                
                // Source
                var schemaName = GetSchemaName(pair.Source);
                // An empty schema is omitted and a "Table" type is not written. On reading, these
                // fall back to "dbo" and "Table".
                if (!string.IsNullOrEmpty(schemaName))
                    writer.WriteAttributeString(XmlAttrSourceSchema, schemaName);
                writer.WriteAttributeString(XmlAttrSource, pair.Source.Name);
                if (pair.Source.EntityType != "Table")
                    writer.WriteAttributeString(XmlAttrSourceType, pair.Source.EntityType);

                // Target
                schemaName = GetSchemaName(pair.Target);
                if (!string.IsNullOrEmpty(schemaName))
                    writer.WriteAttributeString(XmlAttrTargetSchema, schemaName);
                writer.WriteAttributeString(XmlAttrTarget, pair.Target.Name);
                if (pair.Target.EntityType != "Table")
                    writer.WriteAttributeString(XmlAttrTargetType, pair.Target.EntityType);

                SerializePairOptions(writer, pair);
                SerializeColumnMapping(writer, pair.ColumnMapping);
                writer.WriteEndElement();
            }
        }

        private void SerializeColumnMapping(XmlWriter writer, SqlColumnMapping columnMapping)
        {
            for (int i = 0; i < columnMapping.Count; i++)
            {
                var pair = columnMapping[i];
                if (!this.pairsToSerialize.Contains(pair))
                    continue;

                writer.WriteStartElement(XmlTagColumnPair);
                writer.WriteAttributeString(XmlAttrSource, pair.Source.Name);
                writer.WriteAttributeString(XmlAttrTarget, pair.Target.Name);
                SerializePairOptions(writer, pair);
                writer.WriteEndElement();
            }
        }

        private void SerializePairOptions(XmlWriter writer, IPair pair)
        {
            List<IOption> options;
            if (this.groupedPairs.TryGetValue(pair, out options))
            {
                SerializeOptions(writer, options, pair);
            }
        }

        internal static void SerializeOptions(XmlWriter writer, IList<IOption> options, IPair pair)
        {
            for (int i = 0; i < options.Count; i++)
            {
                var option = options[i];
                writer.WriteStartElement(XmlTagOption);
                writer.WriteAttributeString(XmlAttrName, option.Name);
                string stringValue = option.GetStringValue(pair);
                // Adds xml:space="preserve" when the value is empty or starts or ends with
                // whitespace, so that readers keep that whitespace. For example, the value " a" is
                // written with the attribute.
                if (stringValue.Length == 0 ||
                    Char.IsWhiteSpace(stringValue[0]) ||
                    Char.IsWhiteSpace(stringValue[stringValue.Length - 1]))
                {
                    writer.WriteAttributeString("xml", "space", null, "preserve");
                }
                writer.WriteString(stringValue);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Climbs from each pair through its owner mapping's ParentPair until there is no owner or
        /// no parent, adding each pair on the way. For example, a column pair with an option adds
        /// itself, the table pair that owns its column mapping, and so on up the hierarchy.
        /// </summary>
        private static HashSet<IPair> GetPairsToSerialize(Dictionary<IPair, List<IOption>> groupedPairs)
        {
            var pairs = new HashSet<IPair>();
            foreach (var pair in groupedPairs.Keys)
            {
                var p = pair;
                do
                {
                    pairs.Add(p);
                    if (p.Owner == null)
                        break;
                    p = ((IMapping)p.Owner).ParentPair;
                }
                while (p != null);
            }

            return pairs;
        }

        /// <summary>
        /// Returns an empty string for any entity type other than Table or View, so no schema
        /// attribute is written for it.
        /// </summary>
        private static string GetSchemaName(IDbTableEntity tableEntity)
        {
            if (tableEntity.EntityType == "Table")
                return ((SqlTable)tableEntity).GetSchemaName();
            else if (tableEntity.EntityType == "View")
                return ((ViewEntity)tableEntity).GetSchemaName();
            return string.Empty;
        }
    }
}
