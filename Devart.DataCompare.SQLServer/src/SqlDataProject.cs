/*
 * Holds one compare project: a source and a target data source, the mapping tree of paired
 * databases, schemas, tables, indexes, columns and sequences built on a root source/target pair,
 * and the options storage that the mapping is built on. The constructor links the root pair and
 * the mapping to each other. SubstituteDataSources keeps the fields and the root pair in step when
 * the sources are swapped. Clone rebuilds the whole mapping tree for cloned sources and moves
 * options across through an old-to-new pair table. Save writes a SqlDataProject element holding
 * Source, Target and the serialized mapping, and Load reads them back in that same order, so the
 * two methods must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Devart.Compare;
using Devart.DbSources.SQLServer;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  ///   Establishes correspondence between source and target databases,
  ///   stores compare/sync parameters and compare options.
  /// </summary>
  public sealed class SqlDataProject : ICloneable, IDisposable
  {
    /// <summary>
    /// Save writes this value into the Version attribute. Load only requires the attribute to be
    /// present and non-empty and never compares it with this value.
    /// </summary>
    private const string ProjectFileVersion = "1.0";
    private const string XmlTagSqlDataProject = "SqlDataProject";
    private const string XmlTagSource = "Source";
    private const string XmlTagTarget = "Target";
    private const string XmlAttrVersion = "Version";
    private const string XmlAttrType = "Type";

    /// <summary>
    /// The project owns both sources: Dispose disposes them, and Clone makes clones of them rather
    /// than sharing them.
    /// </summary>
    private ISqlDataSource source;
    private ISqlDataSource target;
    private SqlDatabaseMapping mapping;
    /// <summary>
    /// The same storage is handed to the mapping in the constructor; Clone fills the copy's storage
    /// from it, and Load can pass in a caller's storage to use instead.
    /// </summary>
    private SqlDataCompareOptionsStorage optionsStorage;

    /// <summary>
    ///   Initializes a new instance of <see cref= "SqlDataProject" /> class.
    /// </summary>
    public SqlDataProject(ISqlDataSource source, ISqlDataSource target) : this(source, target, null) { }

    internal SqlDataProject(ISqlDataSource source, ISqlDataSource target, SqlDataCompareOptionsStorage options)
    {
      // A null argument gets a fresh, empty storage, so the mapping always has one.
      this.optionsStorage = options ?? new SqlDataCompareOptionsStorage();
      this.source = source;
      this.target = target;

      // The root pair and the mapping refer to each other: the mapping is built on the pair, then
      // the pair's DatabaseMapping is set back to it, so the pair cannot be completed before the
      // mapping exists.
      SqlDataSourcePair rootPair = new SqlDataSourcePair(source, target);
      this.mapping = new SqlDatabaseMapping(optionsStorage, rootPair);
      rootPair.DatabaseMapping = mapping;
    }

    /// <summary>
    ///   Gets the source data source.
    /// </summary>
    public ISqlDataSource Source
    {
      get { return source; }
    }

    /// <summary>
    ///   Gets the target data source.
    /// </summary>
    public ISqlDataSource Target
    {
      get { return target; }
    }

    /// <summary>
    ///   Gets database mapping between source and target data sources.
    /// </summary>
    public SqlDatabaseMapping Mapping
    {
      get { return mapping; }
    }
    
    /// <summary>
    /// Swaps in new data sources without rebuilding the mapping. Both the project fields and the
    /// mapping's root pair are updated, so the two stay in agreement. Nulls are rejected before
    /// anything changes.
    /// </summary>
    internal void SubstituteDataSources(ISqlDataSource source, ISqlDataSource target)
    {
      if (source == null) throw new ArgumentNullException("source");
      if (target == null) throw new ArgumentNullException("target");
      this.source = source;
      this.target = target;
      ((SqlDataSourcePair)((IMapping)this.mapping).ParentPair).Source = source;
      ((SqlDataSourcePair)((IMapping)this.mapping).ParentPair).Target = target;
    }

    /// <summary>
    ///   Releases all resources used by the <see cref= "SqlDataProject" />.
    /// </summary>
    public void Dispose()
    {
      // Each source is disposed once and its field set to null, so a second Dispose call skips
      // them. The mapping and options are only dropped, not disposed.
      if (source != null)
      {
        source.Dispose();
        source = null;
      }

      if (target != null)
      {
        target.Dispose();
        target = null;
      }

      mapping = null;
      optionsStorage = null;
    }

    /// <summary>
    ///   Creates a deep copy of this object.
    /// </summary>
    /// <returns>A new instance of <see cref= "SqlDataProject" />.</returns>
    public object Clone()
    {
      // Reads source and target directly, so it relies on the project not having been disposed,
      // because Dispose sets both fields to null.
      ISqlDataSource newSource = (ISqlDataSource)source.Clone();
      ISqlDataSource newTarget = (ISqlDataSource)target.Clone();
      // The public constructor gives the copy its own new options storage, which is filled from
      // this one at the end.
      SqlDataProject newProject = new SqlDataProject(newSource, newTarget);

      // Maps every pair of this project to its counterpart in the copy, starting with the root
      // pair; CopyFrom uses it to move per-pair options onto the new pairs. Dictionary.Add throws
      // if the same pair is reached twice.
      Dictionary<IPair, IPair> pairsTable = new Dictionary<IPair, IPair>();
      pairsTable.Add(((IMapping)mapping).ParentPair, ((IMapping)newProject.mapping).ParentPair);
      // Walks the tree depth-first: each database pair is copied, then its schema, table and
      // sequence pairs, and each table pair is followed by its index and column pairs. New pairs
      // are attached with InternalAdd to the matching collection of their new parent.
      foreach (SqlDatabasePair dbPair in mapping) {
        SqlDatabasePair newDbPair = new SqlDatabasePair(newProject.Mapping, dbPair);
        newProject.Mapping.InternalAdd(newDbPair);
        pairsTable.Add(dbPair, newDbPair);

        foreach (SqlSchemaPair schemaPair in dbPair.SchemaMapping) {
          SqlSchemaPair newSchemaPair = new SqlSchemaPair(newDbPair.SchemaMapping, schemaPair);
          newDbPair.SchemaMapping.InternalAdd(newSchemaPair);
          pairsTable.Add(schemaPair, newSchemaPair);
        }

        foreach (SqlTablePair tablePair in dbPair.TableMapping) {
          SqlTablePair newTablePair = new SqlTablePair(newDbPair.TableMapping, tablePair);
          newDbPair.TableMapping.InternalAdd(newTablePair);
          pairsTable.Add(tablePair, newTablePair);

          foreach (SqlIndexPair indexPair in tablePair.IndexMapping) {
            SqlIndexPair newIndexPair = new SqlIndexPair(newTablePair.IndexMapping, indexPair);
            newTablePair.IndexMapping.InternalAdd(newIndexPair);
            pairsTable.Add(indexPair, newIndexPair);
          }

          foreach (SqlColumnPair columnPair in tablePair.ColumnMapping) {
            SqlColumnPair newColumnPair = new SqlColumnPair(newTablePair.ColumnMapping, columnPair);
            newTablePair.ColumnMapping.InternalAdd(newColumnPair);
            pairsTable.Add(columnPair, newColumnPair);
          }
        }

        foreach (SqlSequencePair sequencePair in dbPair.SequenceMapping)
        {
          SqlSequencePair newSequencePair = new SqlSequencePair(newDbPair.SequenceMapping, sequencePair);
          newDbPair.SequenceMapping.InternalAdd(newSequencePair);
          pairsTable.Add(sequencePair, newSequencePair);
        }
      }
      
      // Runs last because the table must already hold every copied pair before the options can be
      // remapped.
      newProject.optionsStorage.CopyFrom(optionsStorage, pairsTable);

      return newProject;
    }

    /// <summary>
    ///   Saves project data in the file of specified name.
    /// </summary>
    /// <param name="fileName">The file to which project should be saved.</param>
    public void Save(string fileName)
    {
      // An empty name is also reported with ArgumentNullException.
      if (string.IsNullOrEmpty(fileName))
        throw new ArgumentNullException("fileName");

      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = Encoding.UTF8;
      settings.Indent = true;

      // Disposing the writer flushes it and closes the file once the XML has been written.
      using (XmlWriter xw = XmlWriter.Create(fileName, settings))
        Save(xw);
    }

    /// <summary>
    ///   Saves project data using given <see cref = "XmlWriter" />.
    /// </summary>
    /// <param name="writer">The XmlWriter interface.</param>
    public void Save(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // This is the element order Load expects: the root with Version, then Source, then Target,
      // then the mapping written by the serializer inside the root.
      writer.WriteStartDocument();
      writer.WriteStartElement(XmlTagSqlDataProject);
      writer.WriteAttributeString(XmlAttrVersion, ProjectFileVersion);
      {
        writer.WriteStartElement(XmlTagSource);
        {
          // The Type attribute is written before the source's own XML, so Load can create the
          // right source class before handing it the reader.
          writer.WriteAttributeString(XmlAttrType, SqlDataSourceTypeToString(source.SourceType));
          ((ISqlDbSourceInternal)source).WriteXml(writer);
        }
        writer.WriteEndElement();

        writer.WriteStartElement(XmlTagTarget);
        writer.WriteAttributeString(XmlAttrType, SqlDataSourceTypeToString(target.SourceType));
        ((ISqlDbSourceInternal)target).WriteXml(writer);
        writer.WriteEndElement();

        // Mapping, general options and table specific options.
        XmlMappingSerializer ser = new XmlMappingSerializer();
        ser.Serialize(writer, mapping);
      }
      writer.WriteEndElement();
    }
    
    /// <summary>
    ///   Loads project data from the file of specified name.
    /// </summary>
    /// <param name="fileName">The file from which project should be loaded.</param>
    /// <returns>The <see cref="SqlDataProject" />.</returns>
    public static SqlDataProject Load(string fileName)
    {
      if (string.IsNullOrEmpty(fileName))
        throw new ArgumentNullException("fileName");

      // Uses the internal overload with no existing options, so the loaded project gets a fresh
      // storage.
      return SqlDataProject.Load(fileName, null);
    }

    /// <summary>
    ///   Loads project data using given <see cref = "XmlReader" />.
    /// </summary>
    /// <param name="reader">The XmlReader interface.</param>
    /// <returns>The <see cref="SqlDataProject" />.</returns>
    public static SqlDataProject Load(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      return SqlDataProject.Load(reader, null);
    }

    internal static SqlDataProject Load(string fileName, SqlDataCompareOptionsStorage existentOptionsStorage)
    {
      XmlReaderSettings settings = new XmlReaderSettings();
      // Skipping comments and whitespace lets ReadToElement stop directly on the next element.
      settings.IgnoreComments = true;
      settings.IgnoreWhitespace = true;

      using (XmlReader xr = XmlReader.Create(fileName, settings))
        return Load(xr, existentOptionsStorage);
    }

    internal static SqlDataProject Load(XmlReader reader, SqlDataCompareOptionsStorage existentOptionsStorage)
    {
      // Skips the XML declaration and any leading nodes so the reader stands on the root element.
      reader.MoveToContent();
      EnsureElementName(reader.LocalName, XmlTagSqlDataProject);
      // An empty root element has no Source or Target child, so it is rejected before reading
      // further.
      if (reader.IsEmptyElement)
        throw new InvalidOperationException("XML document is empty.");

      // The version value is read only to check that it exists; its content is not checked.
      ReadRequiredAttribute(reader, XmlAttrVersion);

      ReadToElement(reader, XmlTagSource);
      EnsureElementName(reader.LocalName, XmlTagSource);
      ISqlDataSource source = CreateSqlDataSource(ReadRequiredAttribute(reader, XmlAttrType));
      ((ISqlDbSourceInternal)source).ReadXml(reader);

      ReadToElement(reader, XmlTagTarget);
      EnsureElementName(reader.LocalName, XmlTagTarget);
      ISqlDataSource target = CreateSqlDataSource(ReadRequiredAttribute(reader, XmlAttrType));
      ((ISqlDbSourceInternal)target).ReadXml(reader);

      // Advances to the next element after the target's XML. The name passed here is used only in
      // the error message; the element reached is handed to the deserializer without a name check.
      ReadToElement(reader, "Mapping");

      // The project is created before deserializing so the mapping can be filled in place, on the
      // given storage or a new one.
      SqlDataProject newProject = new SqlDataProject(source, target, existentOptionsStorage);
      XmlMappingDeserializer deser = new XmlMappingDeserializer();
      deser.Deserialize(reader, newProject.mapping);

      return newProject;
    }

    private static void EnsureElementName(string actual, string expected)
    {
      if (actual != expected)
        throw new InvalidOperationException(string.Format("Invalid element name: '{0}'. Expected name: '{1}'.", actual, expected));
    }

    /// <summary>
    /// Reads forward to the next start element. If an end element or the end of input comes first,
    /// the expected child is absent and the method throws; for example, a Source followed directly
    /// by the root's end tag fails while looking for Target.
    /// </summary>
    private static void ReadToElement(XmlReader reader, string expectedElement)
    {
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
          return;

        if (reader.NodeType == XmlNodeType.EndElement)
          break;
      }

      throw new InvalidOperationException(string.Format("Element '{0}' is expected.", expectedElement));
    }

    private static string ReadRequiredAttribute(XmlReader reader, string attr)
    {
      // A missing attribute and an attribute with an empty value are treated the same way. On
      // success the reader is left positioned on the attribute node.
      if (!reader.MoveToAttribute(attr) || string.IsNullOrEmpty(reader.Value))
        throw new InvalidOperationException(string.Format("'{0}' element has invalid '{1}' attribute.", reader.LocalName, attr));

      return reader.Value;
    }
    
    private static string SqlDataSourceTypeToString(SqlDataSourceType type)
    {
      // Only LiveDB has a string form. Any other value throws and reports its numeric value, so a
      // project with such a source cannot be saved.
      switch (type)
      {
        case SqlDataSourceType.LiveDB: return "LiveDB";
        default: throw new InvalidOperationException(string.Format("Unknown data source type: '{0}'.", (int)type));
      }
    }

    private static ISqlDataSource CreateSqlDataSource(string type)
    {
      // The reverse of SqlDataSourceTypeToString. The string is compared exactly, so a value that
      // differs only in case throws.
      switch (type)
      {
        case "LiveDB": return new SqlLiveDbDataSource();
        default: throw new InvalidOperationException(string.Format("Unknown data source type: '{0}'.", type));
      }
    }
  }
}
