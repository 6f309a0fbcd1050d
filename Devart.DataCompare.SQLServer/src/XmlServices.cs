/*
 * Provides reflection-based helpers for reading SQL Server XML values as binary and turning them
 * back into XML. TreatXmlAsVarBinaryMax edits a SqlDataReader's non-public column metadata so an
 * XML column is delivered as varbinary bytes. CreateXmlBinaryReader calls XmlReader's non-public
 * CreateSqlReader to parse such a byte stream, and PrintXML copies XML nodes to a text writer. The
 * first two depend on private member names of SqlClient and System.Xml, and any failure in them
 * surfaces as InvalidOperationException.
 */
using System;
using Sr = System.Reflection;
using Sd = System.Data;
using Sdc = System.Data.SqlClient;
using Sds = System.Data.SqlTypes;
using Si = System.IO;
using Sx = System.Xml;

namespace Devart.DataCompare.SQLServer
{
    internal static class XmlServices
    {
        /// <summary>
        /// Built on the first call and reused for every later column and reader.
        /// </summary>
        private static object XmlMetaType;

        internal static void TreatXmlAsVarBinaryMax(Sdc.SqlDataReader reader, int columnIndex)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            try
            {
                // The path runs from the reader's _metaData field through its indexer Item at
                // columnIndex to that column's type and metaType fields. A missing member makes
                // [0] throw, and the catch below wraps that exception.
                Sr.FieldInfo fi = (Sr.FieldInfo)reader.GetType().FindMembers(
                    Sr.MemberTypes.Field, Sr.BindingFlags.NonPublic | Sr.BindingFlags.Instance,
                    delegate(Sr.MemberInfo m, object filterCriteria) { return m.Name == "_metaData"; }, null)[0];

                object metaDataCollection = fi.GetValue(reader);

                Sr.PropertyInfo pi = (Sr.PropertyInfo)metaDataCollection.GetType().FindMembers(
                    Sr.MemberTypes.Property, Sr.BindingFlags.NonPublic | Sr.BindingFlags.Instance,
                    delegate(Sr.MemberInfo m, object filterCriteria) { return m.Name == "Item"; }, null)[0];

                object metaData = pi.GetValue(metaDataCollection, new object[] { columnIndex });

                fi = (Sr.FieldInfo)metaData.GetType().FindMembers(
                    Sr.MemberTypes.Field, Sr.BindingFlags.NonPublic | Sr.BindingFlags.Instance,
                    delegate(Sr.MemberInfo m, object filterCriteria) { return m.Name == "type"; }, null)[0];

                fi.SetValue(metaData, Sd.SqlDbType.VarBinary);

                fi = (Sr.FieldInfo)metaData.GetType().FindMembers(
                    Sr.MemberTypes.Field, Sr.BindingFlags.NonPublic | Sr.BindingFlags.Instance,
                    delegate(Sr.MemberInfo m, object filterCriteria) { return m.Name == "metaType"; }, null)[0];

                // The constructor is taken from the declared type of the metaType field. The first
                // public instance constructor is invoked with a fixed argument list naming
                // varbinary, byte[], SqlBinary, SqlDbType.VarBinary and DbType.Binary.
                if (XmlMetaType == null)
                {
                    Type typeMetaData = fi.FieldType;
                    Sr.ConstructorInfo xmlMetaTypeConstructor = typeMetaData.GetConstructors(Sr.BindingFlags.Public | Sr.BindingFlags.Instance)[0];
                    object[] constructorParams = new object[] { (byte)0xFF, (byte)0xFF, -1, false,
                            true, true, (byte)0xF1,
                            (byte)0xF1,
                            "varbinary", typeof(byte[]), typeof(Sds.SqlBinary),
                            Sd.SqlDbType.VarBinary, Sd.DbType.Binary, (byte)0 };

                    XmlMetaType = xmlMetaTypeConstructor.Invoke(constructorParams);
                }

                fi.SetValue(metaData, XmlMetaType);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to change metadata from xml to varbinary(max).", ex);
            }
        }

        internal static Sx.XmlReader CreateXmlBinaryReader(Si.Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            try
            {
                Sx.XmlReaderSettings settings = new Sx.XmlReaderSettings();
                // Fragment conformance accepts several top-level nodes, which XML column values
                // may hold.
                settings.ConformanceLevel = Sx.ConformanceLevel.Fragment;

                // The method is looked up once and cached, and it is then invoked with the stream,
                // the settings and a null third argument.
                if (_CreateSqlReader == null)
                    _CreateSqlReader = typeof(Sx.XmlReader).GetMethod("CreateSqlReader", Sr.BindingFlags.Static | Sr.BindingFlags.NonPublic);
                Sr.MethodInfo method = _CreateSqlReader;

                Sx.XmlReader reader;

                reader = (Sx.XmlReader)method.Invoke(null, new object[] { stream, settings, null });

                return reader;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to create XML binary reader.", ex);
            }
        }

        internal static void PrintXML(Sx.XmlReader xmlReader, Si.TextWriter textWriter)
        {
            if (xmlReader == null)
                throw new ArgumentNullException("xmlReader");

            if (textWriter == null)
                throw new ArgumentNullException("textWriter");

            Sx.XmlWriterSettings settings = new Sx.XmlWriterSettings();
            // CloseOutput makes disposing the writer close textWriter as well, so the caller
            // cannot write to it afterwards.
            settings.CloseOutput = true;
            settings.ConformanceLevel = Sx.ConformanceLevel.Fragment;

            using (Sx.XmlWriter writer = Sx.XmlWriter.Create(textWriter, settings))
            {
                while (!xmlReader.EOF)
                {
                    // WriteNode copies the current node with its subtree and moves the reader past
                    // it, so the loop ends once all remaining nodes are written.
                    writer.WriteNode(xmlReader, false);
                }
            }
        }

        #region Binary xml hack specific

        private static Sr.MethodInfo _CreateSqlReader;

        #endregion
    }
}
