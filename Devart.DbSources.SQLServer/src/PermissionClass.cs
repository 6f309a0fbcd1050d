/// <summary>
/// The securable class numbers of sys.database_permissions.class, as read by LoadPermissions.
/// </summary>
internal enum PermissionClass : byte
{
    Database = 0,
    ObjectOrColumn = 1,
    Schema = 3,
    DatabasePrincipal = 4,
    Assembly = 5,
    Type = 6,
    XmlSchemaCollection = 10,
    MessageType = 15,
    ServiceContract = 16,
    Service = 17,
    RemoteServiceBinding = 18,
    Route = 19,
    FullTextCatalog = 23,
    SymmetricKey = 24,
    Certificate = 25,
    AsymmetricKey = 26
}
