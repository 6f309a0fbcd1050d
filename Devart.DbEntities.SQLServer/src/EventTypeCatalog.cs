/// <summary>
/// Builds a fixed catalog of named event-type entries and wires most of them into a tree rooted at
/// DdlEvents. The static constructor works in two phases. First it creates every DbContainer and
/// DbObject with a number, an upper-case name, the entry it sits under (or null) and a
/// SqlServerVersions tag. Then it calls SetChildren once per container to store the list of entries
/// beneath it. Containers are built before anything that names them, and SetChildren runs only
/// after every field is set, so no null reaches a third argument or a children array. The third
/// arguments and the SetChildren lists agree entry by entry and are kept in step by hand.
/// </summary>
public static class EventTypeCatalog
{
	/// <summary>
	/// Insert, Update and Delete are built with the numbers 1, 2 and 3, a null third argument and
	/// SqlServerVersions.Sql2000Start, and they are the only entries with that tag. None of the
	/// three is passed to SetChildren, so they sit outside the DdlEvents tree and are given no
	/// children here.
	/// </summary>
	public static readonly DbContainer Insert;
	public static readonly DbContainer Update;
	public static readonly DbContainer Delete;
	/// <summary>
	/// Built with the number 296 and a null third argument. It appears in no SetChildren call,
	/// either as a container or as an item, so it stands apart from the DdlEvents tree even though
	/// its type is DbContainer.
	/// </summary>
	public static readonly DbContainer AlterServerConfiguration;
	/// <summary>
	/// Root of the tree. It is the only entry with a null third argument that is given children:
	/// DdlServerLevelEvents and DdlDatabaseLevelEvents.
	/// </summary>
	public static readonly DbContainer DdlEvents;
	/// <summary>
	/// The two level containers split the tree in two, and every deeper container reaches the root
	/// through exactly one of them. Following third arguments upward shows the path, for example
	/// DdlLoginEvents to DdlServerSecurityEvents to DdlServerLevelEvents to DdlEvents.
	/// </summary>
	public static readonly DbContainer DdlServerLevelEvents;
	public static readonly DbContainer DdlDatabaseLevelEvents;
	/// <summary>
	/// The containers declared from DdlEndpointEvents through DdlRemoteServerEvents all sit
	/// directly under DdlServerLevelEvents. Two of them, DdlServerSecurityEvents and
	/// DdlLinkedServerEvents, hold further containers besides objects; the others hold objects
	/// only.
	/// </summary>
	public static readonly DbContainer DdlEndpointEvents;
	public static readonly DbContainer DdlDatabaseEvents;
	public static readonly DbContainer DdlServerSecurityEvents;
	public static readonly DbContainer DdlExtendedProcedureEvents;
	public static readonly DbContainer DdlLinkedServerEvents;
	public static readonly DbContainer DdlMessageEvents;
	public static readonly DbContainer DdlRemoteServerEvents;
	/// <summary>
	/// The containers declared from DdlTableViewEvents through DdlRuleEvents all sit directly under
	/// DdlDatabaseLevelEvents. DdlTableViewEvents, DdlDatabaseSecurityEvents, DdlSsbEvents and
	/// DdlPartitionEvents group further containers, while the rest hold objects only.
	/// </summary>
	public static readonly DbContainer DdlTableViewEvents;
	public static readonly DbContainer DdlSynonymEvents;
	public static readonly DbContainer DdlFunctionEvents;
	public static readonly DbContainer DdlProcedureEvents;
	public static readonly DbContainer DdlTriggerEvents;
	public static readonly DbContainer DdlEventNotificationEvents;
	public static readonly DbContainer DdlAssemblyEvents;
	public static readonly DbContainer DdlTypeEvents;
	public static readonly DbContainer DdlDatabaseSecurityEvents;
	public static readonly DbContainer DdlSsbEvents;
	public static readonly DbContainer DdlXmlSchemaCollectionEvents;
	public static readonly DbContainer DdlPartitionEvents;
	public static readonly DbContainer DdlDefaultEvents;
	public static readonly DbContainer DdlExtendedPropertyEvents;
	public static readonly DbContainer DdlFulltextCatalogEvents;
	public static readonly DbContainer DdlPlanGuideEvents;
	public static readonly DbContainer DdlRuleEvents;
	/// <summary>
	/// These two are declared among the database-level containers, yet DdlEventSessionEvents and
	/// DdlResourceGovernorEvents are built under DdlServerLevelEvents and listed there. Field order
	/// therefore says nothing about an entry's position in the tree; only the third constructor
	/// argument and the SetChildren lists do.
	/// </summary>
	public static readonly DbContainer DdlEventSessionEvents;
	public static readonly DbContainer DdlResourceGovernorEvents;
	public static readonly DbContainer DdlFulltextStoplistEvents;
	/// <summary>
	/// DdlSearchPropertyListEvents and DdlSequenceEvents carry SqlServerVersions.Sql2012Start, as
	/// do the three objects under each of them. DdlFulltextStoplistEvents, just above, keeps
	/// Sql2008Start. All three sit under DdlDatabaseLevelEvents.
	/// </summary>
	public static readonly DbContainer DdlSearchPropertyListEvents;
	public static readonly DbContainer DdlSequenceEvents;
	/// <summary>
	/// AlterInstance and Rename are objects attached straight to a level container rather than to
	/// an intermediate one. AlterInstance heads the DdlServerLevelEvents list and Rename heads the
	/// DdlDatabaseLevelEvents list, ahead of the containers there.
	/// </summary>
	public static readonly DbObject AlterInstance;
	public static readonly DbObject Rename;
	/// <summary>
	/// Third-tier containers. Each is built with a second-tier container as its third argument, so
	/// it has to be constructed after that container. For example, DdlLoginEvents names
	/// DdlServerSecurityEvents and DdlTableEvents names DdlTableViewEvents.
	/// </summary>
	public static readonly DbContainer DdlLoginEvents;
	public static readonly DbContainer DdlGdrServerEvents;
	public static readonly DbContainer DdlAuthorizationServerEvents;
	public static readonly DbContainer DdlCredentialEvents;
	public static readonly DbContainer DdlServiceMasterKeyEvents;
	/// <summary>
	/// DdlLinkedServerLoginEvents sits under DdlLinkedServerEvents, which is itself under
	/// DdlServerLevelEvents, so objects beneath it are four containers below the root.
	/// </summary>
	public static readonly DbContainer DdlLinkedServerLoginEvents;
	public static readonly DbContainer DdlTableEvents;
	public static readonly DbContainer DdlViewEvents;
	public static readonly DbContainer DdlIndexEvents;
	public static readonly DbContainer DdlStatisticsEvents;
	public static readonly DbContainer DdlCertificateEvents;
	public static readonly DbContainer DdlUserEvents;
	public static readonly DbContainer DdlRoleEvents;
	public static readonly DbContainer DdlApplicationRoleEvents;
	public static readonly DbContainer DdlSchemaEvents;
	public static readonly DbContainer DdlGdrDatabaseEvents;
	public static readonly DbContainer DdlAuthorizationDatabaseEvents;
	public static readonly DbContainer DdlSymmetricKeyEvents;
	public static readonly DbContainer DdlAsymmetricKeyEvents;
	public static readonly DbContainer DdlCryptoSignatureEvents;
	public static readonly DbContainer DdlMasterKeyEvents;
	public static readonly DbContainer DdlMessageTypeEvents;
	public static readonly DbContainer DdlContractEvents;
	public static readonly DbContainer DdlQueueEvents;
	public static readonly DbContainer DdlServiceEvents;
	public static readonly DbContainer DdlRouteEvents;
	public static readonly DbContainer DdlRemoteServiceBindingEvents;
	public static readonly DbContainer DdlPartitionFunctionEvents;
	public static readonly DbContainer DdlPartitionSchemeEvents;
	/// <summary>
	/// DdlResourcePool and DdlWorkloadGroup are containers even though their names lack the Events
	/// suffix. Each sits under DdlResourceGovernorEvents beside the AlterResourceGovernorConfig
	/// object and holds its own create, alter and drop objects.
	/// </summary>
	public static readonly DbContainer DdlResourcePool;
	public static readonly DbContainer DdlWorkloadGroup;
	/// <summary>
	/// These six containers are declared last but attach at three points.
	/// DdlCryptographicProviderEvents, DdlServerAuditEvents and DdlServerAuditSpecificationEvents
	/// go under DdlServerSecurityEvents. DdlDatabaseEncryptionKeyEvents and
	/// DdlDatabaseAuditSpecificationEvents go under DdlDatabaseSecurityEvents.
	/// DdlBrokerPriorityEvents goes under DdlSsbEvents.
	/// </summary>
	public static readonly DbContainer DdlCryptographicProviderEvents;
	public static readonly DbContainer DdlDatabaseEncryptionKeyEvents;
	public static readonly DbContainer DdlBrokerPriorityEvents;
	public static readonly DbContainer DdlServerAuditEvents;
	public static readonly DbContainer DdlServerAuditSpecificationEvents;
	public static readonly DbContainer DdlDatabaseAuditSpecificationEvents;
	/// <summary>
	/// From here every field is a DbObject. None of them is passed as the first argument of
	/// SetChildren, so they are the leaves of the tree, and each is built with a container as its
	/// third argument.
	/// </summary>
	public static readonly DbObject CreateSynonym;
	public static readonly DbObject DropSynonym;
	public static readonly DbObject CreateProcedure;
	public static readonly DbObject AlterProcedure;
	public static readonly DbObject DropProcedure;
	public static readonly DbObject CreateFunction;
	public static readonly DbObject AlterFunction;
	public static readonly DbObject DropFunction;
	public static readonly DbObject CreateTrigger;
	public static readonly DbObject AlterTrigger;
	public static readonly DbObject DropTrigger;
	public static readonly DbObject CreateEventNotification;
	public static readonly DbObject DropEventNotification;
	public static readonly DbObject CreateType;
	public static readonly DbObject DropType;
	public static readonly DbObject CreateAssembly;
	public static readonly DbObject AlterAssembly;
	public static readonly DbObject DropAssembly;
	public static readonly DbObject CreateXmlSchemaCollection;
	public static readonly DbObject AlterXmlSchemaCollection;
	public static readonly DbObject DropXmlSchemaCollection;
	public static readonly DbObject CreateEndpoint;
	public static readonly DbObject AlterEndpoint;
	public static readonly DbObject DropEndpoint;
	public static readonly DbObject CreateDatabase;
	public static readonly DbObject AlterDatabase;
	public static readonly DbObject DropDatabase;
	/// <summary>
	/// AddServerRoleMember and DropServerRoleMember hang directly under DdlServerSecurityEvents,
	/// not under any of its sub-containers.
	/// </summary>
	public static readonly DbObject AddServerRoleMember;
	public static readonly DbObject DropServerRoleMember;
	public static readonly DbObject AlterExtendedProperty;
	public static readonly DbObject AlterFulltextCatalog;
	public static readonly DbObject AlterMessage;
	public static readonly DbObject AlterPlanGuide;
	public static readonly DbObject AlterRemoteServer;
	/// <summary>
	/// BindDefault and BindRule belong to DdlDefaultEvents and DdlRuleEvents respectively. Each of
	/// those containers ends up with four objects: bind, create, drop and unbind.
	/// </summary>
	public static readonly DbObject BindDefault;
	public static readonly DbObject BindRule;
	public static readonly DbObject CreateDefault;
	public static readonly DbObject CreateExtendedProcedure;
	public static readonly DbObject CreateExtendedProperty;
	public static readonly DbObject CreateFulltextCatalog;
	public static readonly DbObject CreateLinkedServer;
	public static readonly DbObject CreateMessage;
	public static readonly DbObject CreatePlanGuide;
	public static readonly DbObject CreateRule;
	public static readonly DbObject CreateRemoteServer;
	public static readonly DbObject DropDefault;
	public static readonly DbObject DropExtendedProcedure;
	public static readonly DbObject DropExtendedProperty;
	public static readonly DbObject DropFulltextCatalog;
	public static readonly DbObject DropMessage;
	public static readonly DbObject DropPlanGuide;
	public static readonly DbObject DropRule;
	public static readonly DbObject DropRemoteServer;
	public static readonly DbObject UnbindDefault;
	public static readonly DbObject UnbindRule;
	public static readonly DbObject DropLinkedServer;
	public static readonly DbObject AlterLinkedServer;
	public static readonly DbObject CreateEventSession;
	public static readonly DbObject AlterEventSession;
	public static readonly DbObject DropEventSession;
	/// <summary>
	/// AlterResourceGovernorConfig hangs directly under DdlResourceGovernorEvents, next to the pool
	/// and workload group containers rather than inside them.
	/// </summary>
	public static readonly DbObject AlterResourceGovernorConfig;
	public static readonly DbObject CreateFulltextStoplist;
	public static readonly DbObject AlterFulltextStoplist;
	public static readonly DbObject DropFulltextStoplist;
	public static readonly DbObject CreateSearchPropertyList;
	public static readonly DbObject AlterSearchPropertyList;
	public static readonly DbObject DropSearchPropertyList;
	/// <summary>
	/// CreateServerRole, AlterServerRole and DropServerRole carry Sql2012Start, while their
	/// container, DdlServerSecurityEvents, carries Sql2008Start. An object's tag can therefore be
	/// later than its container's.
	/// </summary>
	public static readonly DbObject CreateServerRole;
	public static readonly DbObject AlterServerRole;
	public static readonly DbObject DropServerRole;
	public static readonly DbObject CreateSequence;
	public static readonly DbObject AlterSequence;
	public static readonly DbObject DropSequence;
	/// <summary>
	/// Table, index, statistics and view objects have the lowest object numbers, 21 to 43, yet they
	/// are declared and built after objects numbered in the hundreds. Neither field order nor
	/// construction order depends on these numbers.
	/// </summary>
	public static readonly DbObject CreateTable;
	public static readonly DbObject AlterTable;
	public static readonly DbObject DropTable;
	public static readonly DbObject CreateIndex;
	public static readonly DbObject AlterIndex;
	public static readonly DbObject DropIndex;
	public static readonly DbObject CreateStatistics;
	public static readonly DbObject UpdateStatistics;
	public static readonly DbObject DropStatistics;
	public static readonly DbObject CreateView;
	public static readonly DbObject AlterView;
	public static readonly DbObject DropView;
	/// <summary>
	/// User, role, application role and schema objects reach DdlDatabaseSecurityEvents through
	/// their own containers. The login objects just below reach DdlServerSecurityEvents instead, so
	/// they lie on the other level branch.
	/// </summary>
	public static readonly DbObject CreateUser;
	public static readonly DbObject AlterUser;
	public static readonly DbObject DropUser;
	public static readonly DbObject CreateRole;
	public static readonly DbObject AlterRole;
	public static readonly DbObject DropRole;
	public static readonly DbObject CreateApplicationRole;
	public static readonly DbObject AlterApplicationRole;
	public static readonly DbObject DropApplicationRole;
	public static readonly DbObject CreateSchema;
	public static readonly DbObject AlterSchema;
	public static readonly DbObject DropSchema;
	public static readonly DbObject CreateLogin;
	public static readonly DbObject AlterLogin;
	public static readonly DbObject DropLogin;
	public static readonly DbObject CreateMessageType;
	public static readonly DbObject AlterMessageType;
	public static readonly DbObject DropMessageType;
	public static readonly DbObject CreateContract;
	public static readonly DbObject DropContract;
	public static readonly DbObject CreateQueue;
	public static readonly DbObject AlterQueue;
	public static readonly DbObject DropQueue;
	public static readonly DbObject CreateService;
	public static readonly DbObject AlterService;
	public static readonly DbObject DropService;
	public static readonly DbObject CreateRoute;
	public static readonly DbObject AlterRoute;
	public static readonly DbObject DropRoute;
	/// <summary>
	/// Grant, deny and revoke come in two sets. The server set, numbered 167 to 169, sits under
	/// DdlGdrServerEvents, and the database set, numbered 170 to 172, sits under
	/// DdlGdrDatabaseEvents.
	/// </summary>
	public static readonly DbObject GrantServer;
	public static readonly DbObject DenyServer;
	public static readonly DbObject RevokeServer;
	public static readonly DbObject GrantDatabase;
	public static readonly DbObject DenyDatabase;
	public static readonly DbObject RevokeDatabase;
	public static readonly DbObject CreateRemoteServiceBinding;
	public static readonly DbObject AlterRemoteServiceBinding;
	public static readonly DbObject DropRemoteServiceBinding;
	public static readonly DbObject CreatePartitionFunction;
	public static readonly DbObject AlterPartitionFunction;
	public static readonly DbObject DropPartitionFunction;
	public static readonly DbObject CreatePartitionScheme;
	public static readonly DbObject AlterPartitionScheme;
	public static readonly DbObject DropPartitionScheme;
	public static readonly DbObject CreateCertificate;
	public static readonly DbObject AlterCertificate;
	public static readonly DbObject DropCertificate;
	/// <summary>
	/// AlterAuthorizationServer and AlterAuthorizationDatabase are each the single object of their
	/// container, so their SetChildren calls store one-element arrays.
	/// </summary>
	public static readonly DbObject AlterAuthorizationServer;
	public static readonly DbObject AlterAuthorizationDatabase;
	/// <summary>
	/// CreateXmlIndex, AlterFulltextIndex, CreateFulltextIndex, DropFulltextIndex and, further
	/// down, CreateSpatialIndex join the create, alter and drop index objects under DdlIndexEvents.
	/// That gives the container eight objects.
	/// </summary>
	public static readonly DbObject CreateXmlIndex;
	public static readonly DbObject AddRoleMember;
	public static readonly DbObject DropRoleMember;
	public static readonly DbObject AlterFulltextIndex;
	public static readonly DbObject CreateFulltextIndex;
	public static readonly DbObject CreateLinkedServerLogin;
	public static readonly DbObject DropFulltextIndex;
	public static readonly DbObject DropLinkedServerLogin;
	public static readonly DbObject CreateSymmetricKey;
	public static readonly DbObject AlterSymmetricKey;
	public static readonly DbObject DropSymmetricKey;
	public static readonly DbObject CreateAsymmetricKey;
	public static readonly DbObject AlterAsymmetricKey;
	public static readonly DbObject DropAsymmetricKey;
	public static readonly DbObject AlterServiceMasterKey;
	public static readonly DbObject CreateMasterKey;
	public static readonly DbObject AlterMasterKey;
	public static readonly DbObject DropMasterKey;
	/// <summary>
	/// The four signature objects share DdlCryptoSignatureEvents. Unlike most groups, they pair add
	/// with drop rather than create, alter and drop.
	/// </summary>
	public static readonly DbObject AddSignatureSchemaObject;
	public static readonly DbObject DropSignatureSchemaObject;
	public static readonly DbObject AddSignature;
	public static readonly DbObject DropSignature;
	public static readonly DbObject CreateCredential;
	public static readonly DbObject AlterCredential;
	public static readonly DbObject DropCredential;
	/// <summary>
	/// Resource pool and workload group objects sit under DdlResourcePool or DdlWorkloadGroup,
	/// which are themselves under DdlResourceGovernorEvents. That places these objects two
	/// containers below DdlServerLevelEvents.
	/// </summary>
	public static readonly DbObject CreateResourcePool;
	public static readonly DbObject AlterResourcePool;
	public static readonly DbObject DropResourcePool;
	public static readonly DbObject CreateWorkloadGroup;
	public static readonly DbObject AlterWorkloadGroup;
	public static readonly DbObject DropWorkloadGroup;
	public static readonly DbObject CreateSpatialIndex;
	public static readonly DbObject CreateCryptographicProvider;
	public static readonly DbObject AlterCryptographicProvider;
	public static readonly DbObject DropCryptographicProvider;
	public static readonly DbObject CreateDatabaseEncryptionKey;
	public static readonly DbObject AlterDatabaseEncryptionKey;
	public static readonly DbObject DropDatabaseEncryptionKey;
	public static readonly DbObject CreateBrokerPriority;
	public static readonly DbObject AlterBrokerPriority;
	public static readonly DbObject DropBrokerPriority;
	/// <summary>
	/// The server audit and server audit specification objects fall under sub-containers of
	/// DdlServerSecurityEvents. The database audit specification objects fall under a sub-container
	/// of DdlDatabaseSecurityEvents.
	/// </summary>
	public static readonly DbObject CreateServerAudit;
	public static readonly DbObject AlterServerAudit;
	public static readonly DbObject DropServerAudit;
	public static readonly DbObject CreateServerAuditSpecification;
	public static readonly DbObject AlterServerAuditSpecification;
	public static readonly DbObject DropServerAuditSpecification;
	public static readonly DbObject CreateDatabaseAuditSpecification;
	public static readonly DbObject AlterDatabaseAuditSpecification;
	public static readonly DbObject DropDatabaseAuditSpecification;

	/// <summary>
	/// Runs once, before the first use of any member, as the runtime does for static constructors.
	/// If any DbContainer or DbObject constructor here throws, the type initializer fails and every
	/// later access to this class throws TypeInitializationException. One bad argument therefore
	/// disables the whole catalog.
	/// </summary>
	static EventTypeCatalog()
	{
		// First phase: constructor calls only. Each call passes a number, the name in upper case
		// with underscores, the enclosing entry or null, and a SqlServerVersions member. These
		// three pass null and Sql2000Start.
		Insert = new DbContainer(1, "INSERT", null, SqlServerVersions.Sql2000Start);
		Update = new DbContainer(2, "UPDATE", null, SqlServerVersions.Sql2000Start);
		Delete = new DbContainer(3, "DELETE", null, SqlServerVersions.Sql2000Start);
		// Null third argument, and no SetChildren call below mentions this field, so it stays
		// detached from DdlEvents.
		AlterServerConfiguration = new DbContainer(296, "ALTER_SERVER_CONFIGURATION", null, SqlServerVersions.Sql2008Start);
		// The root must be assigned before any line passes DdlEvents as an argument. A static
		// readonly field read before its assignment in this constructor is still null. Moving this
		// line down would therefore hand null to the next two constructors without any compile
		// error.
		DdlEvents = new DbContainer(10001, "DDL_EVENTS", null, SqlServerVersions.Sql2008Start);
		// The two level containers come right after the root because every deeper container passes
		// one of them, directly or through another container, as its third argument.
		DdlServerLevelEvents = new DbContainer(10002, "DDL_SERVER_LEVEL_EVENTS", DdlEvents, SqlServerVersions.Sql2008Start);
		DdlDatabaseLevelEvents = new DbContainer(10016, "DDL_DATABASE_LEVEL_EVENTS", DdlEvents, SqlServerVersions.Sql2008Start);
		// Apart from Insert, Update, Delete and AlterServerConfiguration, containers take numbers
		// from 10001 to 10070 and objects take numbers from 21 to 305. As written, no two entries
		// share a number. Each container from here to DdlRemoteServerEvents passes
		// DdlServerLevelEvents.
		DdlEndpointEvents = new DbContainer(10003, "DDL_ENDPOINT_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlDatabaseEvents = new DbContainer(10004, "DDL_DATABASE_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlServerSecurityEvents = new DbContainer(10005, "DDL_SERVER_SECURITY_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlExtendedProcedureEvents = new DbContainer(10011, "DDL_EXTENDED_PROCEDURE_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlLinkedServerEvents = new DbContainer(10012, "DDL_LINKED_SERVER_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlMessageEvents = new DbContainer(10014, "DDL_MESSAGE_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlRemoteServerEvents = new DbContainer(10015, "DDL_REMOTE_SERVER_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		// Each container from here to DdlRuleEvents passes DdlDatabaseLevelEvents, which was
		// assigned a few lines above.
		DdlTableViewEvents = new DbContainer(10017, "DDL_TABLE_VIEW_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlSynonymEvents = new DbContainer(10022, "DDL_SYNONYM_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlFunctionEvents = new DbContainer(10023, "DDL_FUNCTION_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlProcedureEvents = new DbContainer(10024, "DDL_PROCEDURE_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlTriggerEvents = new DbContainer(10025, "DDL_TRIGGER_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlEventNotificationEvents = new DbContainer(10026, "DDL_EVENT_NOTIFICATION_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlAssemblyEvents = new DbContainer(10027, "DDL_ASSEMBLY_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlTypeEvents = new DbContainer(10028, "DDL_TYPE_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlDatabaseSecurityEvents = new DbContainer(10029, "DDL_DATABASE_SECURITY_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		// DdlSsbEvents must exist before the message type, contract, queue, service, route, remote
		// service binding and broker priority containers built further down, because all of them
		// pass it.
		DdlSsbEvents = new DbContainer(10041, "DDL_SSB_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlXmlSchemaCollectionEvents = new DbContainer(10048, "DDL_XML_SCHEMA_COLLECTION_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlPartitionEvents = new DbContainer(10049, "DDL_PARTITION_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlDefaultEvents = new DbContainer(10052, "DDL_DEFAULT_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlExtendedPropertyEvents = new DbContainer(10053, "DDL_EXTENDED_PROPERTY_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlFulltextCatalogEvents = new DbContainer(10054, "DDL_FULLTEXT_CATALOG_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlPlanGuideEvents = new DbContainer(10055, "DDL_PLAN_GUIDE_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		DdlRuleEvents = new DbContainer(10056, "DDL_RULE_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		// Although they are placed among database-level containers and numbered 10057 and 10058
		// between database-level ones, these two pass DdlServerLevelEvents.
		DdlEventSessionEvents = new DbContainer(10057, "DDL_EVENT_SESSION_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlResourceGovernorEvents = new DbContainer(10058, "DDL_RESOURCE_GOVERNOR_EVENTS", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		DdlFulltextStoplistEvents = new DbContainer(10067, "DDL_FULLTEXT_STOPLIST_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		// Sql2012Start here and on the matching objects. Every other container built in this
		// constructor uses Sql2008Start, except Insert, Update and Delete.
		DdlSearchPropertyListEvents = new DbContainer(10069, "DDL_SEARCH_PROPERTY_LIST_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2012Start);
		DdlSequenceEvents = new DbContainer(10070, "DDL_SEQUENCE_EVENTS", DdlDatabaseLevelEvents, SqlServerVersions.Sql2012Start);
		// AlterInstance and Rename are DbObject values given a level container as their third
		// argument. They are built here among the containers, but since nothing names them as a
		// parent they could be built anywhere after their container.
		AlterInstance = new DbObject(214, "ALTER_INSTANCE", DdlServerLevelEvents, SqlServerVersions.Sql2008Start);
		Rename = new DbObject(241, "RENAME", DdlDatabaseLevelEvents, SqlServerVersions.Sql2008Start);
		// Third tier. These are built after DdlServerSecurityEvents, DdlLinkedServerEvents,
		// DdlTableViewEvents, DdlDatabaseSecurityEvents, DdlSsbEvents, DdlPartitionEvents and
		// DdlResourceGovernorEvents, which they pass as third arguments. Example path:
		// DdlLoginEvents, then DdlServerSecurityEvents, then DdlServerLevelEvents, then DdlEvents.
		DdlLoginEvents = new DbContainer(10006, "DDL_LOGIN_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlGdrServerEvents = new DbContainer(10007, "DDL_GDR_SERVER_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlAuthorizationServerEvents = new DbContainer(10008, "DDL_AUTHORIZATION_SERVER_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlCredentialEvents = new DbContainer(10009, "DDL_CREDENTIAL_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlServiceMasterKeyEvents = new DbContainer(10010, "DDL_SERVICE_MASTER_KEY_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		// Passes DdlLinkedServerEvents, which was built above with DdlServerLevelEvents. That
		// gives a chain of three containers above this one.
		DdlLinkedServerLoginEvents = new DbContainer(10013, "DDL_LINKED_SERVER_LOGIN_EVENTS", DdlLinkedServerEvents, SqlServerVersions.Sql2008Start);
		// The table, view, index and statistics containers all pass DdlTableViewEvents. As a
		// result, DdlTableViewEvents gets four container children and no objects of its own.
		DdlTableEvents = new DbContainer(10018, "DDL_TABLE_EVENTS", DdlTableViewEvents, SqlServerVersions.Sql2008Start);
		DdlViewEvents = new DbContainer(10019, "DDL_VIEW_EVENTS", DdlTableViewEvents, SqlServerVersions.Sql2008Start);
		DdlIndexEvents = new DbContainer(10020, "DDL_INDEX_EVENTS", DdlTableViewEvents, SqlServerVersions.Sql2008Start);
		DdlStatisticsEvents = new DbContainer(10021, "DDL_STATISTICS_EVENTS", DdlTableViewEvents, SqlServerVersions.Sql2008Start);
		// Thirteen containers end up under DdlDatabaseSecurityEvents. Eleven are built in this
		// run; DdlDatabaseEncryptionKeyEvents and DdlDatabaseAuditSpecificationEvents are built
		// further down with the same third argument.
		DdlCertificateEvents = new DbContainer(10030, "DDL_CERTIFICATE_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlUserEvents = new DbContainer(10031, "DDL_USER_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlRoleEvents = new DbContainer(10032, "DDL_ROLE_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlApplicationRoleEvents = new DbContainer(10033, "DDL_APPLICATION_ROLE_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlSchemaEvents = new DbContainer(10034, "DDL_SCHEMA_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlGdrDatabaseEvents = new DbContainer(10035, "DDL_GDR_DATABASE_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlAuthorizationDatabaseEvents = new DbContainer(10036, "DDL_AUTHORIZATION_DATABASE_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlSymmetricKeyEvents = new DbContainer(10037, "DDL_SYMMETRIC_KEY_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlAsymmetricKeyEvents = new DbContainer(10038, "DDL_ASYMMETRIC_KEY_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlCryptoSignatureEvents = new DbContainer(10039, "DDL_CRYPTO_SIGNATURE_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlMasterKeyEvents = new DbContainer(10040, "DDL_MASTER_KEY_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		// Six containers pass DdlSsbEvents here. DdlBrokerPriorityEvents, the seventh, is built
		// later with the same third argument.
		DdlMessageTypeEvents = new DbContainer(10042, "DDL_MESSAGE_TYPE_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		DdlContractEvents = new DbContainer(10043, "DDL_CONTRACT_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		DdlQueueEvents = new DbContainer(10044, "DDL_QUEUE_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		DdlServiceEvents = new DbContainer(10045, "DDL_SERVICE_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		DdlRouteEvents = new DbContainer(10046, "DDL_ROUTE_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		DdlRemoteServiceBindingEvents = new DbContainer(10047, "DDL_REMOTE_SERVICE_BINDING_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		// These two containers are the only children of DdlPartitionEvents, which therefore holds
		// no objects directly.
		DdlPartitionFunctionEvents = new DbContainer(10050, "DDL_PARTITION_FUNCTION_EVENTS", DdlPartitionEvents, SqlServerVersions.Sql2008Start);
		DdlPartitionSchemeEvents = new DbContainer(10051, "DDL_PARTITION_SCHEME_EVENTS", DdlPartitionEvents, SqlServerVersions.Sql2008Start);
		// These are built after DdlResourceGovernorEvents, which they pass. Together with
		// AlterResourceGovernorConfig they form that container's three children.
		DdlResourcePool = new DbContainer(10059, "DDL_RESOURCE_POOL", DdlResourceGovernorEvents, SqlServerVersions.Sql2008Start);
		DdlWorkloadGroup = new DbContainer(10060, "DDL_WORKLOAD_GROUP", DdlResourceGovernorEvents, SqlServerVersions.Sql2008Start);
		// Numbers 10061 to 10066 go to containers under three different parents. In each parent's
		// SetChildren list they appear after the containers built earlier, matching this
		// construction order.
		DdlCryptographicProviderEvents = new DbContainer(10061, "DDL_CRYPTOGRAPHIC_PROVIDER_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlDatabaseEncryptionKeyEvents = new DbContainer(10062, "DDL_DATABASE_ENCRYPTION_KEY_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlBrokerPriorityEvents = new DbContainer(10063, "DDL_BROKER_PRIORITY_EVENTS", DdlSsbEvents, SqlServerVersions.Sql2008Start);
		DdlServerAuditEvents = new DbContainer(10064, "DDL_SERVER_AUDIT_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlServerAuditSpecificationEvents = new DbContainer(10065, "DDL_SERVER_AUDIT_SPECIFICATION_EVENTS", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DdlDatabaseAuditSpecificationEvents = new DbContainer(10066, "DDL_DATABASE_AUDIT_SPECIFICATION_EVENTS", DdlDatabaseSecurityEvents, SqlServerVersions.Sql2008Start);
		// Second part of the first phase: objects. By now every container field is assigned, so
		// each third argument below is non-null. Order among the objects themselves does not
		// matter, because no object is passed as another entry's third argument.
		CreateSynonym = new DbObject(34, "CREATE_SYNONYM", DdlSynonymEvents, SqlServerVersions.Sql2008Start);
		DropSynonym = new DbObject(36, "DROP_SYNONYM", DdlSynonymEvents, SqlServerVersions.Sql2008Start);
		CreateProcedure = new DbObject(51, "CREATE_PROCEDURE", DdlProcedureEvents, SqlServerVersions.Sql2008Start);
		AlterProcedure = new DbObject(52, "ALTER_PROCEDURE", DdlProcedureEvents, SqlServerVersions.Sql2008Start);
		DropProcedure = new DbObject(53, "DROP_PROCEDURE", DdlProcedureEvents, SqlServerVersions.Sql2008Start);
		CreateFunction = new DbObject(61, "CREATE_FUNCTION", DdlFunctionEvents, SqlServerVersions.Sql2008Start);
		AlterFunction = new DbObject(62, "ALTER_FUNCTION", DdlFunctionEvents, SqlServerVersions.Sql2008Start);
		DropFunction = new DbObject(63, "DROP_FUNCTION", DdlFunctionEvents, SqlServerVersions.Sql2008Start);
		CreateTrigger = new DbObject(71, "CREATE_TRIGGER", DdlTriggerEvents, SqlServerVersions.Sql2008Start);
		AlterTrigger = new DbObject(72, "ALTER_TRIGGER", DdlTriggerEvents, SqlServerVersions.Sql2008Start);
		DropTrigger = new DbObject(73, "DROP_TRIGGER", DdlTriggerEvents, SqlServerVersions.Sql2008Start);
		CreateEventNotification = new DbObject(74, "CREATE_EVENT_NOTIFICATION", DdlEventNotificationEvents, SqlServerVersions.Sql2008Start);
		// Numbers within a group need not be consecutive. CreateEventNotification is 74,
		// DropEventNotification is 76, and no entry in this catalog uses 75.
		DropEventNotification = new DbObject(76, "DROP_EVENT_NOTIFICATION", DdlEventNotificationEvents, SqlServerVersions.Sql2008Start);
		CreateType = new DbObject(91, "CREATE_TYPE", DdlTypeEvents, SqlServerVersions.Sql2008Start);
		DropType = new DbObject(93, "DROP_TYPE", DdlTypeEvents, SqlServerVersions.Sql2008Start);
		CreateAssembly = new DbObject(101, "CREATE_ASSEMBLY", DdlAssemblyEvents, SqlServerVersions.Sql2008Start);
		AlterAssembly = new DbObject(102, "ALTER_ASSEMBLY", DdlAssemblyEvents, SqlServerVersions.Sql2008Start);
		DropAssembly = new DbObject(103, "DROP_ASSEMBLY", DdlAssemblyEvents, SqlServerVersions.Sql2008Start);
		CreateXmlSchemaCollection = new DbObject(177, "CREATE_XML_SCHEMA_COLLECTION", DdlXmlSchemaCollectionEvents, SqlServerVersions.Sql2008Start);
		AlterXmlSchemaCollection = new DbObject(178, "ALTER_XML_SCHEMA_COLLECTION", DdlXmlSchemaCollectionEvents, SqlServerVersions.Sql2008Start);
		DropXmlSchemaCollection = new DbObject(179, "DROP_XML_SCHEMA_COLLECTION", DdlXmlSchemaCollectionEvents, SqlServerVersions.Sql2008Start);
		CreateEndpoint = new DbObject(181, "CREATE_ENDPOINT", DdlEndpointEvents, SqlServerVersions.Sql2008Start);
		AlterEndpoint = new DbObject(182, "ALTER_ENDPOINT", DdlEndpointEvents, SqlServerVersions.Sql2008Start);
		DropEndpoint = new DbObject(183, "DROP_ENDPOINT", DdlEndpointEvents, SqlServerVersions.Sql2008Start);
		// The database create, alter and drop objects sit under DdlDatabaseEvents, a server-level
		// container, not under DdlDatabaseLevelEvents.
		CreateDatabase = new DbObject(201, "CREATE_DATABASE", DdlDatabaseEvents, SqlServerVersions.Sql2008Start);
		AlterDatabase = new DbObject(202, "ALTER_DATABASE", DdlDatabaseEvents, SqlServerVersions.Sql2008Start);
		DropDatabase = new DbObject(203, "DROP_DATABASE", DdlDatabaseEvents, SqlServerVersions.Sql2008Start);
		// These two pass DdlServerSecurityEvents itself rather than one of its sub-containers.
		AddServerRoleMember = new DbObject(209, "ADD_SERVER_ROLE_MEMBER", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		DropServerRoleMember = new DbObject(210, "DROP_SERVER_ROLE_MEMBER", DdlServerSecurityEvents, SqlServerVersions.Sql2008Start);
		AlterExtendedProperty = new DbObject(211, "ALTER_EXTENDED_PROPERTY", DdlExtendedPropertyEvents, SqlServerVersions.Sql2008Start);
		AlterFulltextCatalog = new DbObject(212, "ALTER_FULLTEXT_CATALOG", DdlFulltextCatalogEvents, SqlServerVersions.Sql2008Start);
		AlterMessage = new DbObject(215, "ALTER_MESSAGE", DdlMessageEvents, SqlServerVersions.Sql2008Start);
		AlterPlanGuide = new DbObject(216, "ALTER_PLAN_GUIDE", DdlPlanGuideEvents, SqlServerVersions.Sql2008Start);
		AlterRemoteServer = new DbObject(217, "ALTER_REMOTE_SERVER", DdlRemoteServerEvents, SqlServerVersions.Sql2008Start);
		// Default and rule objects interleave here by number. By third argument, they split into
		// DdlDefaultEvents (bind, create, drop, unbind) and DdlRuleEvents (the same four).
		BindDefault = new DbObject(218, "BIND_DEFAULT", DdlDefaultEvents, SqlServerVersions.Sql2008Start);
		BindRule = new DbObject(219, "BIND_RULE", DdlRuleEvents, SqlServerVersions.Sql2008Start);
		CreateDefault = new DbObject(220, "CREATE_DEFAULT", DdlDefaultEvents, SqlServerVersions.Sql2008Start);
		CreateExtendedProcedure = new DbObject(221, "CREATE_EXTENDED_PROCEDURE", DdlExtendedProcedureEvents, SqlServerVersions.Sql2008Start);
		CreateExtendedProperty = new DbObject(222, "CREATE_EXTENDED_PROPERTY", DdlExtendedPropertyEvents, SqlServerVersions.Sql2008Start);
		CreateFulltextCatalog = new DbObject(223, "CREATE_FULLTEXT_CATALOG", DdlFulltextCatalogEvents, SqlServerVersions.Sql2008Start);
		CreateLinkedServer = new DbObject(225, "CREATE_LINKED_SERVER", DdlLinkedServerEvents, SqlServerVersions.Sql2008Start);
		CreateMessage = new DbObject(227, "CREATE_MESSAGE", DdlMessageEvents, SqlServerVersions.Sql2008Start);
		CreatePlanGuide = new DbObject(228, "CREATE_PLAN_GUIDE", DdlPlanGuideEvents, SqlServerVersions.Sql2008Start);
		CreateRule = new DbObject(229, "CREATE_RULE", DdlRuleEvents, SqlServerVersions.Sql2008Start);
		CreateRemoteServer = new DbObject(230, "CREATE_REMOTE_SERVER", DdlRemoteServerEvents, SqlServerVersions.Sql2008Start);
		DropDefault = new DbObject(231, "DROP_DEFAULT", DdlDefaultEvents, SqlServerVersions.Sql2008Start);
		DropExtendedProcedure = new DbObject(232, "DROP_EXTENDED_PROCEDURE", DdlExtendedProcedureEvents, SqlServerVersions.Sql2008Start);
		DropExtendedProperty = new DbObject(233, "DROP_EXTENDED_PROPERTY", DdlExtendedPropertyEvents, SqlServerVersions.Sql2008Start);
		DropFulltextCatalog = new DbObject(234, "DROP_FULLTEXT_CATALOG", DdlFulltextCatalogEvents, SqlServerVersions.Sql2008Start);
		DropMessage = new DbObject(237, "DROP_MESSAGE", DdlMessageEvents, SqlServerVersions.Sql2008Start);
		DropPlanGuide = new DbObject(238, "DROP_PLAN_GUIDE", DdlPlanGuideEvents, SqlServerVersions.Sql2008Start);
		DropRule = new DbObject(239, "DROP_RULE", DdlRuleEvents, SqlServerVersions.Sql2008Start);
		DropRemoteServer = new DbObject(240, "DROP_REMOTE_SERVER", DdlRemoteServerEvents, SqlServerVersions.Sql2008Start);
		UnbindDefault = new DbObject(242, "UNBIND_DEFAULT", DdlDefaultEvents, SqlServerVersions.Sql2008Start);
		UnbindRule = new DbObject(243, "UNBIND_RULE", DdlRuleEvents, SqlServerVersions.Sql2008Start);
		// DropLinkedServer and AlterLinkedServer have the numbers 262 and 263, far from
		// CreateLinkedServer at 225, yet all three pass DdlLinkedServerEvents.
		DropLinkedServer = new DbObject(262, "DROP_LINKED_SERVER", DdlLinkedServerEvents, SqlServerVersions.Sql2008Start);
		AlterLinkedServer = new DbObject(263, "ALTER_LINKED_SERVER", DdlLinkedServerEvents, SqlServerVersions.Sql2008Start);
		CreateEventSession = new DbObject(264, "CREATE_EVENT_SESSION", DdlEventSessionEvents, SqlServerVersions.Sql2008Start);
		AlterEventSession = new DbObject(265, "ALTER_EVENT_SESSION", DdlEventSessionEvents, SqlServerVersions.Sql2008Start);
		DropEventSession = new DbObject(266, "DROP_EVENT_SESSION", DdlEventSessionEvents, SqlServerVersions.Sql2008Start);
		// Passes DdlResourceGovernorEvents directly. The pool and workload group objects further
		// down pass its sub-containers instead.
		AlterResourceGovernorConfig = new DbObject(273, "ALTER_RESOURCE_GOVERNOR_CONFIG", DdlResourceGovernorEvents, SqlServerVersions.Sql2008Start);
		CreateFulltextStoplist = new DbObject(293, "CREATE_FULLTEXT_STOPLIST", DdlFulltextStoplistEvents, SqlServerVersions.Sql2008Start);
		AlterFulltextStoplist = new DbObject(294, "ALTER_FULLTEXT_STOPLIST", DdlFulltextStoplistEvents, SqlServerVersions.Sql2008Start);
		DropFulltextStoplist = new DbObject(295, "DROP_FULLTEXT_STOPLIST", DdlFulltextStoplistEvents, SqlServerVersions.Sql2008Start);
		// The nine objects built from here to DropSequence all use Sql2012Start. The three server
		// role objects among them do so under a container tagged Sql2008Start.
		CreateSearchPropertyList = new DbObject(297, "CREATE_SEARCH_PROPERTY_LIST", DdlSearchPropertyListEvents, SqlServerVersions.Sql2012Start);
		AlterSearchPropertyList = new DbObject(298, "ALTER_SEARCH_PROPERTY_LIST", DdlSearchPropertyListEvents, SqlServerVersions.Sql2012Start);
		DropSearchPropertyList = new DbObject(299, "DROP_SEARCH_PROPERTY_LIST", DdlSearchPropertyListEvents, SqlServerVersions.Sql2012Start);
		CreateServerRole = new DbObject(300, "CREATE_SERVER_ROLE", DdlServerSecurityEvents, SqlServerVersions.Sql2012Start);
		AlterServerRole = new DbObject(301, "ALTER_SERVER_ROLE", DdlServerSecurityEvents, SqlServerVersions.Sql2012Start);
		DropServerRole = new DbObject(302, "DROP_SERVER_ROLE", DdlServerSecurityEvents, SqlServerVersions.Sql2012Start);
		CreateSequence = new DbObject(303, "CREATE_SEQUENCE", DdlSequenceEvents, SqlServerVersions.Sql2012Start);
		AlterSequence = new DbObject(304, "ALTER_SEQUENCE", DdlSequenceEvents, SqlServerVersions.Sql2012Start);
		DropSequence = new DbObject(305, "DROP_SEQUENCE", DdlSequenceEvents, SqlServerVersions.Sql2012Start);
		// Construction order follows neither the numbers nor the tree: these objects, numbered 21
		// to 43, come after objects numbered up to 305.
		CreateTable = new DbObject(21, "CREATE_TABLE", DdlTableEvents, SqlServerVersions.Sql2008Start);
		AlterTable = new DbObject(22, "ALTER_TABLE", DdlTableEvents, SqlServerVersions.Sql2008Start);
		DropTable = new DbObject(23, "DROP_TABLE", DdlTableEvents, SqlServerVersions.Sql2008Start);
		CreateIndex = new DbObject(24, "CREATE_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		AlterIndex = new DbObject(25, "ALTER_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		DropIndex = new DbObject(26, "DROP_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		CreateStatistics = new DbObject(27, "CREATE_STATISTICS", DdlStatisticsEvents, SqlServerVersions.Sql2008Start);
		UpdateStatistics = new DbObject(28, "UPDATE_STATISTICS", DdlStatisticsEvents, SqlServerVersions.Sql2008Start);
		DropStatistics = new DbObject(29, "DROP_STATISTICS", DdlStatisticsEvents, SqlServerVersions.Sql2008Start);
		CreateView = new DbObject(41, "CREATE_VIEW", DdlViewEvents, SqlServerVersions.Sql2008Start);
		AlterView = new DbObject(42, "ALTER_VIEW", DdlViewEvents, SqlServerVersions.Sql2008Start);
		DropView = new DbObject(43, "DROP_VIEW", DdlViewEvents, SqlServerVersions.Sql2008Start);
		// Worked path: CreateUser passes DdlUserEvents, which passes DdlDatabaseSecurityEvents,
		// which passes DdlDatabaseLevelEvents, which passes DdlEvents. That places four containers
		// above the object.
		CreateUser = new DbObject(131, "CREATE_USER", DdlUserEvents, SqlServerVersions.Sql2008Start);
		AlterUser = new DbObject(132, "ALTER_USER", DdlUserEvents, SqlServerVersions.Sql2008Start);
		DropUser = new DbObject(133, "DROP_USER", DdlUserEvents, SqlServerVersions.Sql2008Start);
		CreateRole = new DbObject(134, "CREATE_ROLE", DdlRoleEvents, SqlServerVersions.Sql2008Start);
		AlterRole = new DbObject(135, "ALTER_ROLE", DdlRoleEvents, SqlServerVersions.Sql2008Start);
		DropRole = new DbObject(136, "DROP_ROLE", DdlRoleEvents, SqlServerVersions.Sql2008Start);
		CreateApplicationRole = new DbObject(137, "CREATE_APPLICATION_ROLE", DdlApplicationRoleEvents, SqlServerVersions.Sql2008Start);
		AlterApplicationRole = new DbObject(138, "ALTER_APPLICATION_ROLE", DdlApplicationRoleEvents, SqlServerVersions.Sql2008Start);
		DropApplicationRole = new DbObject(139, "DROP_APPLICATION_ROLE", DdlApplicationRoleEvents, SqlServerVersions.Sql2008Start);
		CreateSchema = new DbObject(141, "CREATE_SCHEMA", DdlSchemaEvents, SqlServerVersions.Sql2008Start);
		AlterSchema = new DbObject(142, "ALTER_SCHEMA", DdlSchemaEvents, SqlServerVersions.Sql2008Start);
		DropSchema = new DbObject(143, "DROP_SCHEMA", DdlSchemaEvents, SqlServerVersions.Sql2008Start);
		// Login objects pass DdlLoginEvents, which sits under DdlServerSecurityEvents. They
		// therefore land on the server-level branch, while user objects land on the database-level
		// branch.
		CreateLogin = new DbObject(144, "CREATE_LOGIN", DdlLoginEvents, SqlServerVersions.Sql2008Start);
		AlterLogin = new DbObject(145, "ALTER_LOGIN", DdlLoginEvents, SqlServerVersions.Sql2008Start);
		DropLogin = new DbObject(146, "DROP_LOGIN", DdlLoginEvents, SqlServerVersions.Sql2008Start);
		// Each object from here to DropRoute passes one of the containers built under
		// DdlSsbEvents, never DdlSsbEvents itself.
		CreateMessageType = new DbObject(151, "CREATE_MESSAGE_TYPE", DdlMessageTypeEvents, SqlServerVersions.Sql2008Start);
		AlterMessageType = new DbObject(152, "ALTER_MESSAGE_TYPE", DdlMessageTypeEvents, SqlServerVersions.Sql2008Start);
		DropMessageType = new DbObject(153, "DROP_MESSAGE_TYPE", DdlMessageTypeEvents, SqlServerVersions.Sql2008Start);
		CreateContract = new DbObject(154, "CREATE_CONTRACT", DdlContractEvents, SqlServerVersions.Sql2008Start);
		DropContract = new DbObject(156, "DROP_CONTRACT", DdlContractEvents, SqlServerVersions.Sql2008Start);
		CreateQueue = new DbObject(157, "CREATE_QUEUE", DdlQueueEvents, SqlServerVersions.Sql2008Start);
		AlterQueue = new DbObject(158, "ALTER_QUEUE", DdlQueueEvents, SqlServerVersions.Sql2008Start);
		DropQueue = new DbObject(159, "DROP_QUEUE", DdlQueueEvents, SqlServerVersions.Sql2008Start);
		CreateService = new DbObject(161, "CREATE_SERVICE", DdlServiceEvents, SqlServerVersions.Sql2008Start);
		AlterService = new DbObject(162, "ALTER_SERVICE", DdlServiceEvents, SqlServerVersions.Sql2008Start);
		DropService = new DbObject(163, "DROP_SERVICE", DdlServiceEvents, SqlServerVersions.Sql2008Start);
		CreateRoute = new DbObject(164, "CREATE_ROUTE", DdlRouteEvents, SqlServerVersions.Sql2008Start);
		AlterRoute = new DbObject(165, "ALTER_ROUTE", DdlRouteEvents, SqlServerVersions.Sql2008Start);
		DropRoute = new DbObject(166, "DROP_ROUTE", DdlRouteEvents, SqlServerVersions.Sql2008Start);
		// The server set passes DdlGdrServerEvents and the database set passes
		// DdlGdrDatabaseEvents. Their containers sit under different level branches.
		GrantServer = new DbObject(167, "GRANT_SERVER", DdlGdrServerEvents, SqlServerVersions.Sql2008Start);
		DenyServer = new DbObject(168, "DENY_SERVER", DdlGdrServerEvents, SqlServerVersions.Sql2008Start);
		RevokeServer = new DbObject(169, "REVOKE_SERVER", DdlGdrServerEvents, SqlServerVersions.Sql2008Start);
		GrantDatabase = new DbObject(170, "GRANT_DATABASE", DdlGdrDatabaseEvents, SqlServerVersions.Sql2008Start);
		DenyDatabase = new DbObject(171, "DENY_DATABASE", DdlGdrDatabaseEvents, SqlServerVersions.Sql2008Start);
		RevokeDatabase = new DbObject(172, "REVOKE_DATABASE", DdlGdrDatabaseEvents, SqlServerVersions.Sql2008Start);
		CreateRemoteServiceBinding = new DbObject(174, "CREATE_REMOTE_SERVICE_BINDING", DdlRemoteServiceBindingEvents, SqlServerVersions.Sql2008Start);
		AlterRemoteServiceBinding = new DbObject(175, "ALTER_REMOTE_SERVICE_BINDING", DdlRemoteServiceBindingEvents, SqlServerVersions.Sql2008Start);
		DropRemoteServiceBinding = new DbObject(176, "DROP_REMOTE_SERVICE_BINDING", DdlRemoteServiceBindingEvents, SqlServerVersions.Sql2008Start);
		// Partition objects pass DdlPartitionFunctionEvents or DdlPartitionSchemeEvents, two tiers
		// below DdlDatabaseLevelEvents.
		CreatePartitionFunction = new DbObject(191, "CREATE_PARTITION_FUNCTION", DdlPartitionFunctionEvents, SqlServerVersions.Sql2008Start);
		AlterPartitionFunction = new DbObject(192, "ALTER_PARTITION_FUNCTION", DdlPartitionFunctionEvents, SqlServerVersions.Sql2008Start);
		DropPartitionFunction = new DbObject(193, "DROP_PARTITION_FUNCTION", DdlPartitionFunctionEvents, SqlServerVersions.Sql2008Start);
		CreatePartitionScheme = new DbObject(194, "CREATE_PARTITION_SCHEME", DdlPartitionSchemeEvents, SqlServerVersions.Sql2008Start);
		AlterPartitionScheme = new DbObject(195, "ALTER_PARTITION_SCHEME", DdlPartitionSchemeEvents, SqlServerVersions.Sql2008Start);
		DropPartitionScheme = new DbObject(196, "DROP_PARTITION_SCHEME", DdlPartitionSchemeEvents, SqlServerVersions.Sql2008Start);
		CreateCertificate = new DbObject(197, "CREATE_CERTIFICATE", DdlCertificateEvents, SqlServerVersions.Sql2008Start);
		AlterCertificate = new DbObject(198, "ALTER_CERTIFICATE", DdlCertificateEvents, SqlServerVersions.Sql2008Start);
		DropCertificate = new DbObject(199, "DROP_CERTIFICATE", DdlCertificateEvents, SqlServerVersions.Sql2008Start);
		// Each of these two objects is the only child of its container.
		AlterAuthorizationServer = new DbObject(204, "ALTER_AUTHORIZATION_SERVER", DdlAuthorizationServerEvents, SqlServerVersions.Sql2008Start);
		AlterAuthorizationDatabase = new DbObject(205, "ALTER_AUTHORIZATION_DATABASE", DdlAuthorizationDatabaseEvents, SqlServerVersions.Sql2008Start);
		// These extra index objects are scattered through the numbers 206, 213, 224, 235 and 274,
		// but all of them pass DdlIndexEvents.
		CreateXmlIndex = new DbObject(206, "CREATE_XML_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		AddRoleMember = new DbObject(207, "ADD_ROLE_MEMBER", DdlRoleEvents, SqlServerVersions.Sql2008Start);
		DropRoleMember = new DbObject(208, "DROP_ROLE_MEMBER", DdlRoleEvents, SqlServerVersions.Sql2008Start);
		AlterFulltextIndex = new DbObject(213, "ALTER_FULLTEXT_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		CreateFulltextIndex = new DbObject(224, "CREATE_FULLTEXT_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		// The linked server login objects sit four containers below the root, under
		// DdlLinkedServerLoginEvents.
		CreateLinkedServerLogin = new DbObject(226, "CREATE_LINKED_SERVER_LOGIN", DdlLinkedServerLoginEvents, SqlServerVersions.Sql2008Start);
		DropFulltextIndex = new DbObject(235, "DROP_FULLTEXT_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		DropLinkedServerLogin = new DbObject(236, "DROP_LINKED_SERVER_LOGIN", DdlLinkedServerLoginEvents, SqlServerVersions.Sql2008Start);
		CreateSymmetricKey = new DbObject(244, "CREATE_SYMMETRIC_KEY", DdlSymmetricKeyEvents, SqlServerVersions.Sql2008Start);
		AlterSymmetricKey = new DbObject(245, "ALTER_SYMMETRIC_KEY", DdlSymmetricKeyEvents, SqlServerVersions.Sql2008Start);
		DropSymmetricKey = new DbObject(246, "DROP_SYMMETRIC_KEY", DdlSymmetricKeyEvents, SqlServerVersions.Sql2008Start);
		CreateAsymmetricKey = new DbObject(247, "CREATE_ASYMMETRIC_KEY", DdlAsymmetricKeyEvents, SqlServerVersions.Sql2008Start);
		AlterAsymmetricKey = new DbObject(248, "ALTER_ASYMMETRIC_KEY", DdlAsymmetricKeyEvents, SqlServerVersions.Sql2008Start);
		DropAsymmetricKey = new DbObject(249, "DROP_ASYMMETRIC_KEY", DdlAsymmetricKeyEvents, SqlServerVersions.Sql2008Start);
		// AlterServiceMasterKey is the only object that passes DdlServiceMasterKeyEvents.
		AlterServiceMasterKey = new DbObject(251, "ALTER_SERVICE_MASTER_KEY", DdlServiceMasterKeyEvents, SqlServerVersions.Sql2008Start);
		CreateMasterKey = new DbObject(252, "CREATE_MASTER_KEY", DdlMasterKeyEvents, SqlServerVersions.Sql2008Start);
		AlterMasterKey = new DbObject(253, "ALTER_MASTER_KEY", DdlMasterKeyEvents, SqlServerVersions.Sql2008Start);
		DropMasterKey = new DbObject(254, "DROP_MASTER_KEY", DdlMasterKeyEvents, SqlServerVersions.Sql2008Start);
		// All four pass DdlCryptoSignatureEvents, whose third argument is
		// DdlDatabaseSecurityEvents.
		AddSignatureSchemaObject = new DbObject(255, "ADD_SIGNATURE_SCHEMA_OBJECT", DdlCryptoSignatureEvents, SqlServerVersions.Sql2008Start);
		DropSignatureSchemaObject = new DbObject(256, "DROP_SIGNATURE_SCHEMA_OBJECT", DdlCryptoSignatureEvents, SqlServerVersions.Sql2008Start);
		AddSignature = new DbObject(257, "ADD_SIGNATURE", DdlCryptoSignatureEvents, SqlServerVersions.Sql2008Start);
		DropSignature = new DbObject(258, "DROP_SIGNATURE", DdlCryptoSignatureEvents, SqlServerVersions.Sql2008Start);
		CreateCredential = new DbObject(259, "CREATE_CREDENTIAL", DdlCredentialEvents, SqlServerVersions.Sql2008Start);
		AlterCredential = new DbObject(260, "ALTER_CREDENTIAL", DdlCredentialEvents, SqlServerVersions.Sql2008Start);
		DropCredential = new DbObject(261, "DROP_CREDENTIAL", DdlCredentialEvents, SqlServerVersions.Sql2008Start);
		// Pool and workload group objects pass the sub-containers DdlResourcePool and
		// DdlWorkloadGroup, not DdlResourceGovernorEvents.
		CreateResourcePool = new DbObject(267, "CREATE_RESOURCE_POOL", DdlResourcePool, SqlServerVersions.Sql2008Start);
		AlterResourcePool = new DbObject(268, "ALTER_RESOURCE_POOL", DdlResourcePool, SqlServerVersions.Sql2008Start);
		DropResourcePool = new DbObject(269, "DROP_RESOURCE_POOL", DdlResourcePool, SqlServerVersions.Sql2008Start);
		CreateWorkloadGroup = new DbObject(270, "CREATE_WORKLOAD_GROUP", DdlWorkloadGroup, SqlServerVersions.Sql2008Start);
		AlterWorkloadGroup = new DbObject(271, "ALTER_WORKLOAD_GROUP", DdlWorkloadGroup, SqlServerVersions.Sql2008Start);
		DropWorkloadGroup = new DbObject(272, "DROP_WORKLOAD_GROUP", DdlWorkloadGroup, SqlServerVersions.Sql2008Start);
		CreateSpatialIndex = new DbObject(274, "CREATE_SPATIAL_INDEX", DdlIndexEvents, SqlServerVersions.Sql2008Start);
		// Cryptographic provider objects pass a container that sits under DdlServerSecurityEvents,
		// beside the login and credential containers.
		CreateCryptographicProvider = new DbObject(275, "CREATE_CRYPTOGRAPHIC_PROVIDER", DdlCryptographicProviderEvents, SqlServerVersions.Sql2008Start);
		AlterCryptographicProvider = new DbObject(276, "ALTER_CRYPTOGRAPHIC_PROVIDER", DdlCryptographicProviderEvents, SqlServerVersions.Sql2008Start);
		DropCryptographicProvider = new DbObject(277, "DROP_CRYPTOGRAPHIC_PROVIDER", DdlCryptographicProviderEvents, SqlServerVersions.Sql2008Start);
		CreateDatabaseEncryptionKey = new DbObject(278, "CREATE_DATABASE_ENCRYPTION_KEY", DdlDatabaseEncryptionKeyEvents, SqlServerVersions.Sql2008Start);
		AlterDatabaseEncryptionKey = new DbObject(279, "ALTER_DATABASE_ENCRYPTION_KEY", DdlDatabaseEncryptionKeyEvents, SqlServerVersions.Sql2008Start);
		DropDatabaseEncryptionKey = new DbObject(280, "DROP_DATABASE_ENCRYPTION_KEY", DdlDatabaseEncryptionKeyEvents, SqlServerVersions.Sql2008Start);
		CreateBrokerPriority = new DbObject(281, "CREATE_BROKER_PRIORITY", DdlBrokerPriorityEvents, SqlServerVersions.Sql2008Start);
		AlterBrokerPriority = new DbObject(282, "ALTER_BROKER_PRIORITY", DdlBrokerPriorityEvents, SqlServerVersions.Sql2008Start);
		DropBrokerPriority = new DbObject(283, "DROP_BROKER_PRIORITY", DdlBrokerPriorityEvents, SqlServerVersions.Sql2008Start);
		// The server audit and server audit specification objects pass containers under
		// DdlServerSecurityEvents.
		CreateServerAudit = new DbObject(284, "CREATE_SERVER_AUDIT", DdlServerAuditEvents, SqlServerVersions.Sql2008Start);
		AlterServerAudit = new DbObject(285, "ALTER_SERVER_AUDIT", DdlServerAuditEvents, SqlServerVersions.Sql2008Start);
		DropServerAudit = new DbObject(286, "DROP_SERVER_AUDIT", DdlServerAuditEvents, SqlServerVersions.Sql2008Start);
		CreateServerAuditSpecification = new DbObject(287, "CREATE_SERVER_AUDIT_SPECIFICATION", DdlServerAuditSpecificationEvents, SqlServerVersions.Sql2008Start);
		AlterServerAuditSpecification = new DbObject(288, "ALTER_SERVER_AUDIT_SPECIFICATION", DdlServerAuditSpecificationEvents, SqlServerVersions.Sql2008Start);
		DropServerAuditSpecification = new DbObject(289, "DROP_SERVER_AUDIT_SPECIFICATION", DdlServerAuditSpecificationEvents, SqlServerVersions.Sql2008Start);
		// The database audit specification objects pass a container under
		// DdlDatabaseSecurityEvents. These are the last constructor calls before the SetChildren
		// phase.
		CreateDatabaseAuditSpecification = new DbObject(290, "CREATE_DATABASE_AUDIT_SPECIFICATION", DdlDatabaseAuditSpecificationEvents, SqlServerVersions.Sql2008Start);
		AlterDatabaseAuditSpecification = new DbObject(291, "ALTER_DATABASE_AUDIT_SPECIFICATION", DdlDatabaseAuditSpecificationEvents, SqlServerVersions.Sql2008Start);
		DropDatabaseAuditSpecification = new DbObject(292, "DROP_DATABASE_AUDIT_SPECIFICATION", DdlDatabaseAuditSpecificationEvents, SqlServerVersions.Sql2008Start);

		// Second phase: SetChildren calls. They must follow every constructor call, because each
		// params array captures the field values at call time, and a field not yet assigned would
		// be stored as null. Each container is the first argument exactly once here, so no call
		// overwrites another.
		SetChildren(DdlEvents, DdlServerLevelEvents, DdlDatabaseLevelEvents);
		// Ten children, objects and containers mixed, with AlterInstance first. The stored array
		// keeps the order written here.
		SetChildren(DdlServerLevelEvents, AlterInstance, DdlEndpointEvents, DdlDatabaseEvents, DdlServerSecurityEvents, DdlExtendedProcedureEvents, DdlLinkedServerEvents, DdlMessageEvents, DdlRemoteServerEvents, DdlEventSessionEvents, DdlResourceGovernorEvents);
		// Twenty-one children: Rename followed by twenty containers, ending with the two
		// Sql2012Start containers.
		SetChildren(DdlDatabaseLevelEvents, Rename, DdlTableViewEvents, DdlSynonymEvents, DdlFunctionEvents, DdlProcedureEvents, DdlTriggerEvents, DdlEventNotificationEvents, DdlAssemblyEvents, DdlTypeEvents, DdlDatabaseSecurityEvents, DdlSsbEvents, DdlXmlSchemaCollectionEvents, DdlPartitionEvents, DdlDefaultEvents, DdlExtendedPropertyEvents, DdlFulltextCatalogEvents, DdlPlanGuideEvents, DdlRuleEvents, DdlFulltextStoplistEvents, DdlSearchPropertyListEvents, DdlSequenceEvents);
		SetChildren(DdlEndpointEvents, CreateEndpoint, AlterEndpoint, DropEndpoint);
		SetChildren(DdlDatabaseEvents, CreateDatabase, AlterDatabase, DropDatabase);
		// Thirteen items: two leading objects, eight containers, and the three Sql2012Start server
		// role objects at the end.
		SetChildren(DdlServerSecurityEvents, AddServerRoleMember, DropServerRoleMember, DdlLoginEvents, DdlGdrServerEvents, DdlAuthorizationServerEvents, DdlCredentialEvents, DdlServiceMasterKeyEvents, DdlCryptographicProviderEvents, DdlServerAuditEvents, DdlServerAuditSpecificationEvents, CreateServerRole, AlterServerRole, DropServerRole);
		SetChildren(DdlExtendedProcedureEvents, CreateExtendedProcedure, DropExtendedProcedure);
		// DdlLinkedServerEvents holds three objects and the DdlLinkedServerLoginEvents container,
		// which is filled by its own call further down.
		SetChildren(DdlLinkedServerEvents, CreateLinkedServer, DropLinkedServer, AlterLinkedServer, DdlLinkedServerLoginEvents);
		SetChildren(DdlMessageEvents, AlterMessage, CreateMessage, DropMessage);
		SetChildren(DdlRemoteServerEvents, AlterRemoteServer, CreateRemoteServer, DropRemoteServer);
		// Four containers and no objects. Each of those four gets its own SetChildren call further
		// down.
		SetChildren(DdlTableViewEvents, DdlTableEvents, DdlViewEvents, DdlIndexEvents, DdlStatisticsEvents);
		SetChildren(DdlSynonymEvents, CreateSynonym, DropSynonym);
		SetChildren(DdlFunctionEvents, CreateFunction, AlterFunction, DropFunction);
		SetChildren(DdlProcedureEvents, CreateProcedure, AlterProcedure, DropProcedure);
		SetChildren(DdlTriggerEvents, CreateTrigger, AlterTrigger, DropTrigger);
		SetChildren(DdlEventNotificationEvents, CreateEventNotification, DropEventNotification);
		SetChildren(DdlAssemblyEvents, CreateAssembly, AlterAssembly, DropAssembly);
		SetChildren(DdlTypeEvents, CreateType, DropType);
		// Thirteen containers and no objects, in the order they were built above.
		SetChildren(DdlDatabaseSecurityEvents, DdlCertificateEvents, DdlUserEvents, DdlRoleEvents, DdlApplicationRoleEvents, DdlSchemaEvents, DdlGdrDatabaseEvents, DdlAuthorizationDatabaseEvents, DdlSymmetricKeyEvents, DdlAsymmetricKeyEvents, DdlCryptoSignatureEvents, DdlMasterKeyEvents, DdlDatabaseEncryptionKeyEvents, DdlDatabaseAuditSpecificationEvents);
		// Seven containers, with DdlBrokerPriorityEvents last.
		SetChildren(DdlSsbEvents, DdlMessageTypeEvents, DdlContractEvents, DdlQueueEvents, DdlServiceEvents, DdlRouteEvents, DdlRemoteServiceBindingEvents, DdlBrokerPriorityEvents);
		SetChildren(DdlXmlSchemaCollectionEvents, CreateXmlSchemaCollection, AlterXmlSchemaCollection, DropXmlSchemaCollection);
		SetChildren(DdlPartitionEvents, DdlPartitionFunctionEvents, DdlPartitionSchemeEvents);
		// Four objects: bind, create, drop and unbind.
		SetChildren(DdlDefaultEvents, BindDefault, CreateDefault, DropDefault, UnbindDefault);
		SetChildren(DdlExtendedPropertyEvents, AlterExtendedProperty, CreateExtendedProperty, DropExtendedProperty);
		SetChildren(DdlFulltextCatalogEvents, AlterFulltextCatalog, CreateFulltextCatalog, DropFulltextCatalog);
		SetChildren(DdlPlanGuideEvents, AlterPlanGuide, CreatePlanGuide, DropPlanGuide);
		SetChildren(DdlRuleEvents, BindRule, CreateRule, DropRule, UnbindRule);
		SetChildren(DdlEventSessionEvents, CreateEventSession, AlterEventSession, DropEventSession);
		// One object followed by two containers, each of which is filled further down.
		SetChildren(DdlResourceGovernorEvents, AlterResourceGovernorConfig, DdlResourcePool, DdlWorkloadGroup);
		SetChildren(DdlFulltextStoplistEvents, CreateFulltextStoplist, AlterFulltextStoplist, DropFulltextStoplist);
		SetChildren(DdlSearchPropertyListEvents, CreateSearchPropertyList, AlterSearchPropertyList, DropSearchPropertyList);
		SetChildren(DdlSequenceEvents, CreateSequence, AlterSequence, DropSequence);
		// From here the calls fill third-tier and deeper containers. The order of the calls does
		// not matter, because each call only stores an array into one container.
		SetChildren(DdlLoginEvents, CreateLogin, AlterLogin, DropLogin);
		SetChildren(DdlGdrServerEvents, GrantServer, DenyServer, RevokeServer);
		// A single item still goes through the params expansion, so the container receives a
		// one-element array.
		SetChildren(DdlAuthorizationServerEvents, AlterAuthorizationServer);
		SetChildren(DdlCredentialEvents, CreateCredential, AlterCredential, DropCredential);
		SetChildren(DdlServiceMasterKeyEvents, AlterServiceMasterKey);
		SetChildren(DdlLinkedServerLoginEvents, CreateLinkedServerLogin, DropLinkedServerLogin);
		SetChildren(DdlTableEvents, CreateTable, AlterTable, DropTable);
		SetChildren(DdlViewEvents, CreateView, AlterView, DropView);
		// Eight objects, the largest object-only list in the catalog.
		SetChildren(DdlIndexEvents, CreateIndex, AlterIndex, DropIndex, CreateXmlIndex, AlterFulltextIndex, CreateFulltextIndex, DropFulltextIndex, CreateSpatialIndex);
		SetChildren(DdlStatisticsEvents, CreateStatistics, UpdateStatistics, DropStatistics);
		SetChildren(DdlCertificateEvents, CreateCertificate, AlterCertificate, DropCertificate);
		SetChildren(DdlUserEvents, CreateUser, AlterUser, DropUser);
		// Five objects: create, alter and drop plus the two member objects.
		SetChildren(DdlRoleEvents, CreateRole, AlterRole, DropRole, AddRoleMember, DropRoleMember);
		SetChildren(DdlApplicationRoleEvents, CreateApplicationRole, AlterApplicationRole, DropApplicationRole);
		SetChildren(DdlSchemaEvents, CreateSchema, AlterSchema, DropSchema);
		SetChildren(DdlGdrDatabaseEvents, GrantDatabase, DenyDatabase, RevokeDatabase);
		SetChildren(DdlAuthorizationDatabaseEvents, AlterAuthorizationDatabase);
		SetChildren(DdlSymmetricKeyEvents, CreateSymmetricKey, AlterSymmetricKey, DropSymmetricKey);
		SetChildren(DdlAsymmetricKeyEvents, CreateAsymmetricKey, AlterAsymmetricKey, DropAsymmetricKey);
		// Four objects pairing add and drop for two kinds of signature.
		SetChildren(DdlCryptoSignatureEvents, AddSignatureSchemaObject, DropSignatureSchemaObject, AddSignature, DropSignature);
		SetChildren(DdlMasterKeyEvents, CreateMasterKey, AlterMasterKey, DropMasterKey);
		SetChildren(DdlMessageTypeEvents, CreateMessageType, AlterMessageType, DropMessageType);
		SetChildren(DdlContractEvents, CreateContract, DropContract);
		SetChildren(DdlQueueEvents, CreateQueue, AlterQueue, DropQueue);
		SetChildren(DdlServiceEvents, CreateService, AlterService, DropService);
		SetChildren(DdlRouteEvents, CreateRoute, AlterRoute, DropRoute);
		SetChildren(DdlRemoteServiceBindingEvents, CreateRemoteServiceBinding, AlterRemoteServiceBinding, DropRemoteServiceBinding);
		SetChildren(DdlPartitionFunctionEvents, CreatePartitionFunction, AlterPartitionFunction, DropPartitionFunction);
		SetChildren(DdlPartitionSchemeEvents, CreatePartitionScheme, AlterPartitionScheme, DropPartitionScheme);
		// Fills the two resource governor sub-containers, completing a chain of four containers
		// above each of these objects.
		SetChildren(DdlResourcePool, CreateResourcePool, AlterResourcePool, DropResourcePool);
		SetChildren(DdlWorkloadGroup, CreateWorkloadGroup, AlterWorkloadGroup, DropWorkloadGroup);
		SetChildren(DdlCryptographicProviderEvents, CreateCryptographicProvider, AlterCryptographicProvider, DropCryptographicProvider);
		SetChildren(DdlDatabaseEncryptionKeyEvents, CreateDatabaseEncryptionKey, AlterDatabaseEncryptionKey, DropDatabaseEncryptionKey);
		SetChildren(DdlBrokerPriorityEvents, CreateBrokerPriority, AlterBrokerPriority, DropBrokerPriority);
		SetChildren(DdlServerAuditEvents, CreateServerAudit, AlterServerAudit, DropServerAudit);
		SetChildren(DdlServerAuditSpecificationEvents, CreateServerAuditSpecification, AlterServerAuditSpecification, DropServerAuditSpecification);
		// Last call. After it, Insert, Update, Delete and AlterServerConfiguration have had no
		// SetChildren call, so their children field keeps whatever the DbContainer constructor
		// left there.
		SetChildren(DdlDatabaseAuditSpecificationEvents, CreateDatabaseAuditSpecification, AlterDatabaseAuditSpecification, DropDatabaseAuditSpecification);
	}

	/// <summary>
	/// Within this class, this is the only place the children field is assigned. The calls above
	/// pass DbContainer values among the items, so those values are accepted wherever DbObject is
	/// expected.
	/// </summary>
	private static void SetChildren(DbContainer container, params DbObject[] items)
	{
		// Stores the array reference itself, not a copy. In the expanded params form each call
		// builds a fresh array, so no two containers share one. An empty call would store an empty
		// array, and an explicitly passed array would be stored as is, so later writes to it would
		// show through the container.
		container.children = items;
	}
}
