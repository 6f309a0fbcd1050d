// Types of other namespaces that the code names without their namespace.
global using ProgressInfo = Devart.DataCompare.ProgressInfo;
global using ValueCompareResult = Devart.DataCompare.SQLServer.ValueCompareResult;
global using IDbEntity = Devart.DbEntities.IDbEntity;
global using TableSourceBase = Devart.DataCompare.TableSourceBase;
global using ISupportExtendedProperties = Devart.DbEntities.SQLServer.ISupportExtendedProperties;
global using SqlValueComparer = Devart.DataCompare.SQLServer.SqlValueComparer;
global using SqlValueDeserializer = Devart.DataCompare.SQLServer.SqlValueDeserializer;
global using DataSynchronizer = Devart.DataCompare.DataSynchronizer;
global using ISqlScriptTarget = Devart.DataCompare.SQLServer.ISqlScriptTarget;
global using ZipStream = Devart.Streams.ZipStream;
global using ColumnSortSpec = Devart.DataCompare.ColumnSortSpec;
global using TableDescriptor = Devart.DataCompare.TableDescriptor;
global using RecordReadingContext = Devart.DataCompare.SQLServer.RecordReadingContext;
global using ISqlDataSource = Devart.DataCompare.SQLServer.ISqlDataSource;
