// Names the code uses for types declared under other names.
global using BackupTask = global::AsyncTask;
global using CompareResult = global::DataCompareResult;
global using DatabaseObject = global::SqlDatabase;
global using DbSourceWrapper = global::SqlServerDbSource;
global using ModelSource = global::SqlSchemaSource;
global using RestoreMessage = global::BinaryMessage;
global using SchemaCompare = global::DatabaseComparison;
global using SqlIdentifierQuoter = global::SqlIdentifier;
global using SyncResult = global::ComparisonReport;
global using ZipEntryStream = global::DelegatingStream;
