/*
 * Turns schema-compare actions on principals, permissions, synonyms, table options and check
 * constraints into T-SQL text. Each ScriptAction subclass wraps the one entity passed to its base
 * constructor and reports a Kind and a Category. It appends its statement to an IScriptOutput in
 * WriteScript, using the ScriptContext for identifier quoting, qualified names, newlines,
 * indentation and the server version and edition. SqlFormatter holds the shared literal builders:
 * hex binary literals, ASCII or N-prefixed string literals, ON/OFF, column type names and the
 * securable keywords that the permission and ownership actions write before '::'. The three
 * permission actions share PermissionScript.Write and differ only in their verb.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Devart.SchemaCompare.SQLServer.Actions;

/// <summary>
/// Stateless helpers whose only field is the hex digit table, so any action can call them without
/// setup.
/// </summary>
internal static class SqlFormatter {
	/// <summary>
	/// Converts the whole array through the range overload with offset 0.
	/// </summary>
	internal static string ToHexString(byte[] bytes)
	{
		return ToHexString(bytes, 0, bytes.Length);
	}

	/// <summary>
	/// Builds an uppercase 0x-prefixed literal with two digits per byte, high nibble first, so
	/// {0x1F, 0xA0} gives 0x1FA0. offset and count are not range-checked, so a range past the end
	/// of the array throws IndexOutOfRangeException from the indexer.
	/// </summary>
	internal static string ToHexString(byte[] bytes, int offset, int count)
	{
		if (bytes == null)
		{
			throw new ArgumentNullException("bytes");
		}
		// An empty range yields the bare prefix 0x rather than an empty string.
		if (count == 0)
		{
			return "0x";
		}
		// The capacity is exact: two prefix characters plus two per byte.
		StringBuilder stringBuilder = new StringBuilder("0x", 2 + count * 2);
		for (int i = 0; i < count; i++)
		{
			byte b = bytes[offset + i];
			// b >> 4 picks the high nibble and b & 0xF the low one, and each indexes HexDigits, so
			// 0xA0 gives 'A' then '0'.
			stringBuilder.Append(HexDigits[b >> 4 & 0xF]).Append(HexDigits[b & 0xF]);
		}
		return stringBuilder.ToString();
	}

	internal static string ToOnOff(bool value)
	{
		return (value ? "ON" : "OFF");
	}

	/// <summary>
	/// Makes a T-SQL string literal. Any character above U+007F switches to the N prefix so the
	/// text stays Unicode: 'café' becomes N'café', while 'abc' stays 'abc'. value must not be null,
	/// because its Length is read first.
	/// </summary>
	internal static string QuoteString(string value)
	{
		bool flag = true;
		int num = 0;
		// The loop stops at the first non-ASCII character once flag turns false, so later
		// characters are not checked.
		while (num < value.Length && flag)
		{
			if (value[num] > '\u007f')
			{
				flag = false;
			}
			num++;
		}
		// Embedded quotes are doubled, so O'Neil becomes 'O''Neil'. The IndexOf test only skips
		// Replace when there is nothing to replace.
		if (value.IndexOf('\'') >= 0)
		{
			value = value.Replace("'", "''");
		}
		return (flag ? "'" : "N'") + value + "'";
	}

	/// <summary>
	/// Wraps a statement for dynamic execution with the N prefix always present and inner quotes
	/// doubled, so SELECT 'a' becomes EXEC sp_executesql N'SELECT ''a'''.
	/// </summary>
	internal static string ToExecSql(string sql)
	{
		if (sql.IndexOf('\'') >= 0)
		{
			sql = sql.Replace("'", "''");
		}
		return "EXEC sp_executesql N'" + sql + "'";
	}

	/// <summary>
	/// Maps an entity type name to the securable class written before '::' in GRANT, DENY, REVOKE
	/// and ALTER AUTHORIZATION. Five object kinds share OBJECT and three type kinds share TYPE. Any
	/// other name, null included, falls to default and throws NotSupportedException.
	/// </summary>
	internal static string GetObjectTypeKeyword(string entityType)
	{
		string text = entityType;
		switch (text)
		{
			case "Database":
				return "DATABASE";
			case "DatabaseRole":
				return "ROLE";
			case "Schema":
				return "SCHEMA";
			case "CLRType":
			case "PrimitiveType":
			case "TableType":
				return "TYPE";
			case "XmlSchemaCollection":
				return "XML SCHEMA COLLECTION";
			case "Table":
			case "View":
			case "Function":
			case "Procedure":
			case "Synonym":
				return "OBJECT";
			default:
				throw new NotSupportedException("Unknown type of entity " + entityType);
		}
	}

	/// <summary>
	/// Builds column type text from the data type plus whichever of precision, scale and length
	/// that type needs; the other arguments are ignored. Any data type without a case throws
	/// NotSupportedException.
	/// </summary>
	internal static string GetSqlTypeName(SqlDataType dataType, int precision, int scale, long length)
	{
		switch (dataType)
		{
			case SqlDataType.Bit:
				return "BIT";
			case SqlDataType.BigInt:
				return "BIGINT";
			case SqlDataType.Binary:
				return "BINARY(" + length + ")";
			case SqlDataType.Char:
				return "CHAR(" + length + ")";
			case SqlDataType.Date:
				return "DATE";
			case SqlDataType.DateTime:
				return "DATETIME";
			case SqlDataType.DateTime2:
				return "DATETIME2(" + scale + ")";
			case SqlDataType.DateTimeOffset:
				return "DATETIMEOFFSET(" + scale + ")";
			case SqlDataType.Decimal:
				return "DECIMAL(" + precision + "," + scale + ")";
			case SqlDataType.Image:
				return "IMAGE";
			case SqlDataType.Integer:
				return "INT";
			case SqlDataType.Money:
				return "MONEY";
			case SqlDataType.NChar:
				// Length is halved for NCHAR and NVARCHAR, so 100 gives NCHAR(50), while CHAR(100)
				// and BINARY(100) keep the value unchanged.
				return "NCHAR(" + length / 2 + ")";
			case SqlDataType.NText:
				return "NTEXT";
			case SqlDataType.Numeric:
				return "NUMERIC(" + precision + "," + scale + ")";
			case SqlDataType.NVarChar:
				// 2147483647 (Int32.MaxValue) marks MAX. It is tested before halving, because
				// halving it would print NVARCHAR(1073741823).
				if (length == 2147483647L)
				{
					return "NVARCHAR(MAX)";
				}
				return "NVARCHAR(" + length / 2 + ")";
			case SqlDataType.Float:
				return "FLOAT";
			case SqlDataType.Real:
				return "REAL";
			case SqlDataType.SmallDateTime:
				return "SMALLDATETIME";
			case SqlDataType.SmallInt:
				return "SMALLINT";
			case SqlDataType.SmallMoney:
				return "SMALLMONEY";
			case SqlDataType.Text:
				return "TEXT";
			case SqlDataType.Time:
				return "TIME(" + scale + ")";
			case SqlDataType.TinyInt:
				return "TINYINT";
			case SqlDataType.UniqueIdentifier:
				return "UNIQUEIDENTIFIER";
			case SqlDataType.VarBinary:
				// Same MAX marker as NVARCHAR. VARBINARY and VARCHAR lengths are printed without
				// halving, so 8000 gives VARCHAR(8000).
				if (length == 2147483647L)
				{
					return "VARBINARY(MAX)";
				}
				return "VARBINARY(" + length + ")";
			case SqlDataType.VarChar:
				if (length == 2147483647L)
				{
					return "VARCHAR(MAX)";
				}
				return "VARCHAR(" + length + ")";
			case SqlDataType.Variant:
				return "SQL_VARIANT";
			case SqlDataType.SysName:
				return "SYSNAME";
			case SqlDataType.RowVersion:
				return "ROWVERSION";
			case SqlDataType.XML:
				return "XML";
			case SqlDataType.HierarchyID:
				return "HIERARCHYID";
			case SqlDataType.Geometry:
				return "GEOMETRY";
			case SqlDataType.Geography:
				return "GEOGRAPHY";
			default:
				throw new NotSupportedException("Specified data type is not supported '" + dataType.ToString() + "'.");
		}
	}

	/// <summary>
	/// Writes SET statements for the given session options through a new SetOptions action.
	/// BatchLength is sampled before and after writing, so EndBatch runs only when SetOptions
	/// actually appended something, and no empty batch is closed.
	/// </summary>
	internal static void ExecuteScript(IScriptOutput output, ScriptContext context, params SessionOption[] options)
	{
		SetOptions setOptions = new SetOptions();
		((List<SessionOption>)setOptions.Options).AddRange(options);
		int batchLength = output.BatchLength;
		setOptions.WriteScript(output, context);
		if (output.BatchLength != batchLength)
		{
			output.EndBatch();
		}
	}

	/// <summary>
	/// Indexed by nibble value 0 to 15. The uppercase letters make ToHexString emit A to F.
	/// </summary>
	private static string HexDigits = "0123456789ABCDEF";
}

/// <summary>
/// Writes GRANT, DENY or REVOKE for one permission. Database permissions have no ON clause; a
/// permission granted WITH GRANT OPTION keeps it.
/// </summary>
internal static class PermissionScript
{
	/// <summary>
	/// Appends the verb, the permission name, an optional ON class::qualified-name part and then
	/// the grantee, for example REVOKE ALTER ON SCHEMA::&lt;name&gt; FROM &lt;grantee&gt;.
	/// objectTypeKeyword comes from SqlFormatter.GetObjectTypeKeyword and is compared with DATABASE
	/// to decide whether the ON part is dropped.
	/// </summary>
	internal static void Write(IScriptOutput output, ScriptContext context, Permission permission, string objectTypeKeyword, string verb)
	{
		output.Append(verb).Append(" ").Append(permission.Name);
		if (objectTypeKeyword != "DATABASE")
			output.Append(" ON ").Append(objectTypeKeyword).Append("::").Append(context.QualifiedName(permission.Entity));
		// Only REVOKE takes FROM; GRANT and DENY take TO. The grantee goes through
		// QuoteIdentifier, while the permission name is appended as is.
		output.Append(verb == "REVOKE" ? " FROM " : " TO ").Append(context.QuoteIdentifier(permission.Grantee.Name));
		if (permission.State == ConstraintCode.WriteObject)
			output.Append(" WITH GRANT OPTION");
	}
}
/// <summary>
/// Adds the wrapped principal, the entity given to the base constructor, to a database role that is
/// kept separately and exposed through Role.
/// </summary>
internal sealed class AddRoleMemberAction : ScriptAction
{
	private DatabaseRole role;

	internal AddRoleMemberAction(IPrincipal member, DatabaseRole role)
		: base(member)
	{
		this.role = role;
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Master; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal DatabaseRole Role
	{
		get { return role; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// Both names go through QuoteString rather than QuoteIdentifier, so they are passed to
		// sp_addrolemember as string literal arguments, role first and member second. A non-ASCII
		// name gets the N prefix.
		output.Append("EXEC sp_addrolemember ").Append(SqlFormatter.QuoteString(role.Name)).Append(", ").Append(SqlFormatter.QuoteString(Entity.Name));
	}
}
internal sealed class AlterAuthorizationAction : ScriptAction
{
	private IPrincipal owner;

	private string objectTypeKeyword;

	internal AlterAuthorizationAction(SqlObjectBase entity, IPrincipal owner)
		: base(entity)
	{
		this.owner = owner;
		// The keyword is resolved at construction, so an entity type that GetObjectTypeKeyword
		// does not know throws NotSupportedException when the action is created, not when the
		// script is written.
		objectTypeKeyword = SqlFormatter.GetObjectTypeKeyword(entity.EntityType);
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Server; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override bool IsDeferred
	{
		get { return true; }
	}

	internal IPrincipal Owner
	{
		get { return owner; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// Unlike PermissionScript, this writes the class::name form for every keyword, DATABASE
		// included, and then TO and the quoted owner name.
		output.Append("ALTER AUTHORIZATION ON ").Append(objectTypeKeyword).Append("::").Append(context.QualifiedName(Entity));
		output.Append(" TO ").Append(context.QuoteIdentifier(owner.Name));
	}
}
internal sealed class DisableLoginAction : ScriptAction
{
	internal DisableLoginAction(Login login)
		: base(login)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Rollback; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Both; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// The login name comes from QualifiedName, not QuoteIdentifier, as in EnableLoginAction
		// and CreateLoginAction.
		output.Append("ALTER LOGIN ").Append(context.QualifiedName(Entity)).Append(" DISABLE");
	}
}
internal sealed class EnableLoginAction : ScriptAction
{
	internal EnableLoginAction(Login login)
		: base(login)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Commit; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Both; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		output.Append("ALTER LOGIN ").Append(context.QualifiedName(Entity)).Append(" ENABLE");
	}
}
internal sealed class CreateApplicationRoleAction : ScriptAction
{
	internal CreateApplicationRoleAction(ApplicationRole role)
		: base(role)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Schema; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	/// <summary>
	/// The application role password cannot be read back, so a fixed placeholder password is
	/// written, as for logins.
	/// </summary>
	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// The cast holds because the constructor accepts only an ApplicationRole.
		ApplicationRole role = (ApplicationRole)Entity;
		output.Append("CREATE APPLICATION ROLE ").Append(context.QuoteIdentifier(role.Name));
		output.Append(" WITH PASSWORD = ").Append(SqlFormatter.QuoteString("p@ssw0rd"));
		// DEFAULT_SCHEMA is added only when that part was loaded; otherwise the statement ends
		// after the password.
		if (role.IsPartAvailable("DefaultSchema"))
			output.Append(", DEFAULT_SCHEMA = ").Append(context.QuoteIdentifier(role.DefaultSchema));
	}
}
internal sealed class CreateRoleAction : ScriptAction
{
	/// <summary>
	/// Optional ownership action. When it is set, its principal becomes the AUTHORIZATION clause;
	/// while it stays null, the role is created without one.
	/// </summary>
	private AlterAuthorizationAction owner;

	internal CreateRoleAction(DatabaseRole role)
		: base(role)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Data; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override bool IsDeferred
	{
		get { return true; }
	}

	internal AlterAuthorizationAction Owner
	{
		get { return owner; }
		set { owner = value; }
	}

	/// <summary>
	/// Yields CREATE ROLE &lt;role&gt;, or CREATE ROLE &lt;role&gt; AUTHORIZATION &lt;owner&gt;
	/// with the owner name read through the AlterAuthorizationAction's Owner.
	/// </summary>
	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		output.Append("CREATE ROLE ").Append(context.QuoteIdentifier(Entity.Name));
		if (owner != null)
			output.Append(" AUTHORIZATION ").Append(context.QuoteIdentifier(owner.Owner.Name));
	}
}
internal sealed class CreateLoginAction : ScriptAction
{
	private bool ifNotExists;

	private bool editionBranch;

	private bool includeSid;

	private bool includePassword;

	internal CreateLoginAction(Login login)
		: base(login)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Go; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal bool IfNotExists
	{
		get { return ifNotExists; }
		set { ifNotExists = value; }
	}

	internal bool EditionBranch
	{
		get { return editionBranch; }
		set { editionBranch = value; }
	}

	internal void SetIncludeSid(bool value)
	{
		includeSid = value;
	}

	internal void SetIncludePassword(bool value)
	{
		includePassword = value;
	}

	/// <summary>
	/// With IfNotExists the statement runs only when no server principal has the login's name.
	/// </summary>
	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		Login login = (Login)Entity;
		// The statement is built before anything is appended, so an ActionException for an
		// unsupported Azure login leaves the output untouched.
		string statement = BuildCreateLogin(login, context, context.ServerVersion.Version, context.ServerVersion.Edition);
		if (ifNotExists)
			output.Append("IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = ").Append(SqlFormatter.QuoteString(login.Name)).Append(")").Append(context.NewLine);
		output.Append(statement);
	}

	/// <summary>
	/// Chooses clauses by edition first and then by LoginType. Azure takes only a password. The
	/// ObjectCodeLetters.SystemTable type takes a password plus an optional SID and settings.
	/// UserTable and GroupObject give FROM WINDOWS, while CheckConstraint and KeyConstraint give
	/// FROM CERTIFICATE and FROM ASYMMETRIC KEY. Any other LoginType yields only CREATE LOGIN and
	/// the name.
	/// </summary>
	private string BuildCreateLogin(Login login, ScriptContext context, Version version, SqlServerEditions edition)
	{
		StringBuilder stringBuilder = new StringBuilder();
		if (edition == SqlServerEditions.Azure && login.LoginType != ObjectCodeLetters.SystemTable)
		{
			throw new ActionException(this, "SQL Azure has no support for logins other than 'SQL Server Login'.");
		}
		stringBuilder.Append("CREATE LOGIN ").Append(context.QualifiedName(login));
		if (edition == SqlServerEditions.Azure)
		{
			// On Azure a loaded plain password is used, or else the placeholder. No hash, SID,
			// MUST_CHANGE or other option follows.
			string text = ((((DbEntity)login).IsPartAvailable("Password") ? login.Password : "p@ssw0rd"));
			stringBuilder.Append(" WITH PASSWORD = ").Append(SqlFormatter.QuoteString(text));
		}
		else if (login.LoginType == ObjectCodeLetters.SystemTable)
		{
			// A stored hash takes precedence over a plain password and is written as a hex literal
			// followed by HASHED.
			if (((DbEntity)login).IsPartAvailable("PasswordHash"))
			{
				stringBuilder.Append(" WITH PASSWORD = ").Append(SqlFormatter.ToHexString(login.PasswordHash)).Append(" HASHED");
			}
			else
			{
				// flag stays true only when the placeholder is used, and then MUST_CHANGE follows.
				// A real password from the Password part gets no MUST_CHANGE.
				bool flag = true;
				string value = "p@ssw0rd";
				if (((DbEntity)login).IsPartAvailable("Password"))
				{
					value = login.Password;
					flag = false;
				}
				stringBuilder.Append(" WITH PASSWORD = ").Append(SqlFormatter.QuoteString(value));
				if (flag)
				{
					stringBuilder.Append(" MUST_CHANGE");
				}
			}
			if (((DbEntity)login).IsPartAvailable("SID"))
			{
				// A SID longer than 16 bytes is cut to its last 16, so a 28-byte SID is written
				// from offset 12 for 16 bytes; a SID of 16 bytes or fewer is written whole. Each
				// option from here on starts with a comma because the WITH is already open after
				// the password.
				if (edition != SqlServerEditions.Azure && login.Sid.Length > 16)
				{
					stringBuilder.Append(", SID = ").Append(SqlFormatter.ToHexString(login.Sid, login.Sid.Length - 16, 16));
				}
				else
				{
					stringBuilder.Append(", SID = ").Append(SqlFormatter.ToHexString(login.Sid));
				}
			}
			if (((DbEntity)login).IsPartAvailable("DefaultDatabase"))
			{
				stringBuilder.Append(", DEFAULT_DATABASE = ").Append(context.QuoteIdentifier(login.DefaultDatabase));
			}
			if (((DbEntity)login).IsPartAvailable("DefaultLanguage"))
			{
				stringBuilder.Append(", DEFAULT_LANGUAGE = ").Append(context.QuoteIdentifier(login.DefaultLanguage));
			}
			if (((DbEntity)login).IsPartAvailable("CheckExpiration"))
			{
				stringBuilder.Append(", CHECK_EXPIRATION = ").Append(SqlFormatter.ToOnOff(login.CheckExpiration));
			}
			if (((DbEntity)login).IsPartAvailable("CheckPolicy"))
			{
				stringBuilder.Append(", CHECK_POLICY = ").Append(SqlFormatter.ToOnOff(login.CheckPolicy));
			}
			if (((DbEntity)login).IsPartAvailable("Credential"))
			{
				stringBuilder.Append(", CREDENTIAL = ").Append(context.QuoteIdentifier(login.Credential));
			}
		}
		else if (login.LoginType == ObjectCodeLetters.UserTable || login.LoginType == ObjectCodeLetters.GroupObject)
		{
			stringBuilder.Append(" FROM WINDOWS");
			// flag2 records whether WITH DEFAULT_DATABASE was written, so DEFAULT_LANGUAGE is
			// either joined with a comma or opens its own WITH. With neither part loaded, the
			// statement ends at FROM WINDOWS.
			bool flag2 = false;
			if (flag2 = ((DbEntity)login).IsPartAvailable("DefaultDatabase"))
			{
				stringBuilder.Append(" WITH DEFAULT_DATABASE = ").Append(context.QuoteIdentifier(login.DefaultDatabase));
			}
			if (((DbEntity)login).IsPartAvailable("DefaultLanguage"))
			{
				if (flag2)
				{
					stringBuilder.Append(",");
				}
				else
				{
					stringBuilder.Append(" WITH");
				}
				stringBuilder.Append(" DEFAULT_LANGUAGE = ").Append(context.QuoteIdentifier(login.DefaultLanguage));
			}
		}
		else if (login.LoginType == ObjectCodeLetters.CheckConstraint)
		{
			stringBuilder.Append(" FROM CERTIFICATE ").Append(context.QuoteIdentifier(login.Certificate));
		}
		else if (login.LoginType == ObjectCodeLetters.KeyConstraint)
		{
			stringBuilder.Append(" FROM ASYMMETRIC KEY ").Append(context.QuoteIdentifier(login.AsymmetricKey));
		}
		return stringBuilder.ToString();
	}
}
internal sealed class CreateUserAction : ScriptAction
{
	internal CreateUserAction(DatabaseUser user)
		: base(user)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Transaction; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	/// <summary>
	/// A user mapped to a login is created FOR LOGIN; a SQL user without a login is created
	/// WITHOUT LOGIN.
	/// </summary>
	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		DatabaseUser user = (DatabaseUser)Entity;
		output.Append("CREATE USER ").Append(context.QuoteIdentifier(user.Name));
		// The branches are checked in the order LoginRef, Certificate, AsymmetricKey, and only the
		// first available one is written. WITHOUT LOGIN is used only when none is loaded and
		// UserType is ObjectTypeCode.SystemTable; any other user gets no clause.
		if (user.IsPartAvailable("LoginRef"))
			output.Append(" FOR LOGIN ").Append(context.QuoteIdentifier(user.LoginRef.Name));
		else if (user.IsPartAvailable("Certificate"))
			output.Append(" FOR CERTIFICATE ").Append(context.QuoteIdentifier(user.Certificate));
		else if (user.IsPartAvailable("AsymmetricKey"))
			output.Append(" FOR ASYMMETRIC KEY ").Append(context.QuoteIdentifier(user.AsymmetricKey));
		else if (user.UserType == ObjectTypeCode.SystemTable)
			output.Append(" WITHOUT LOGIN");
		// DEFAULT_SCHEMA is appended independently of the branch above, so it can follow FOR
		// LOGIN, WITHOUT LOGIN or the bare name.
		if (user.IsPartAvailable("DefaultSchema"))
			output.Append(" WITH DEFAULT_SCHEMA = ").Append(context.QuoteIdentifier(user.DefaultSchema));
	}
}
internal sealed class DenyPermissionAction : ScriptAction
{
	private string objectTypeKeyword;

	internal DenyPermissionAction(Permission permission)
		: base(permission)
	{
		// As in AlterAuthorizationAction, the securable keyword is fixed from the permission's
		// entity at construction, so an unknown entity type throws there.
		objectTypeKeyword = SqlFormatter.GetObjectTypeKeyword(permission.Entity.EntityType);
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Bom; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		PermissionScript.Write(output, context, (Permission)Entity, objectTypeKeyword, "DENY");
	}
}
internal sealed class GrantPermissionAction : ScriptAction
{
	private string objectTypeKeyword;

	internal GrantPermissionAction(Permission permission)
		: base(permission)
	{
		// Same construction-time keyword lookup as DenyPermissionAction; only the verb passed to
		// PermissionScript differs.
		objectTypeKeyword = SqlFormatter.GetObjectTypeKeyword(permission.Entity.EntityType);
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Dbo; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		PermissionScript.Write(output, context, (Permission)Entity, objectTypeKeyword, "GRANT");
	}
}
internal sealed class RevokePermissionAction : ScriptAction
{
	private string objectTypeKeyword;

	internal RevokePermissionAction(Permission permission)
		: base(permission)
	{
		objectTypeKeyword = SqlFormatter.GetObjectTypeKeyword(permission.Entity.EntityType);
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Preamble; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// REVOKE makes PermissionScript write FROM instead of TO.
		PermissionScript.Write(output, context, (Permission)Entity, objectTypeKeyword, "REVOKE");
	}
}
internal sealed class CreateSynonymAction : ScriptAction
{
	internal CreateSynonymAction(Synonym synonym)
		: base(synonym)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Marker; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		Synonym synonym = (Synonym)Entity;
		// EntityName is appended verbatim after FOR, without QualifiedName or QuoteIdentifier, so
		// it must already be valid T-SQL name text.
		output.Append("CREATE SYNONYM ").Append(context.QualifiedName(synonym)).Append(" FOR ").Append(synonym.EntityName);
	}
}
internal sealed class SetTableOptionAction : ScriptAction
{
	private string optionName;

	private string optionValue;

	internal SetTableOptionAction(SqlTable table, string optionName, string optionValue)
		: base(table)
	{
		// Both strings are required, and null or empty throws ArgumentNullException. optionValue
		// is checked first, so when both are missing the exception names optionValue.
		if (string.IsNullOrEmpty(optionValue))
		{
			throw new ArgumentNullException("optionValue");
		}
		if (string.IsNullOrEmpty(optionName))
		{
			throw new ArgumentNullException("optionName");
		}
		this.optionName = optionName;
		this.optionValue = optionValue;
	}

	internal override bool IsDeferred
	{
		get { return true; }
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Abort; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Both; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// The table's qualified name is passed as a string literal, so QuoteString doubles any
		// quote in it. The result reads EXEC sp_tableoption '<table>', '<option>', '<value>'.
		output.Append("EXEC sp_tableoption ").Append(SqlFormatter.QuoteString(context.QualifiedName(Entity)));
		output.Append(", ").Append(SqlFormatter.QuoteString(optionName)).Append(", ").Append(SqlFormatter.QuoteString(optionValue));
	}
}
internal sealed class CheckConstraintScript : ScriptAction
{
	internal CheckConstraintScript(CheckConstraintEntity constraint)
		: base(constraint)
	{
	}

	internal override ActionKind Kind
	{
		get { return ActionKind.Terminator; }
	}

	internal override PairSide Category
	{
		get { return PairSide.Source; }
	}

	internal override bool IsDeferred
	{
		get { return true; }
	}

	internal override void WriteScript(IScriptOutput output, ScriptContext context)
	{
		// The constraint is added to the entity's Parent table, with ADD placed on the next line
		// after the context indentation.
		output.Append("ALTER TABLE ").Append(context.QualifiedName(Entity.Parent)).Append(context.NewLine);
		output.Append(context.Indentation).Append("ADD ");
		// WriteConstraint is internal and separate, so the clause after ADD can also be written on
		// its own without the ALTER TABLE line.
		WriteConstraint(output, context);
	}

	internal void WriteConstraint(IScriptOutput output, ScriptContext context)
	{
		// Azure output never gets NOT FOR REPLICATION, whatever IsNotForReplication says.
		bool isAzure = context.ServerVersion.Edition == SqlServerEditions.Azure;
		CheckConstraintEntity checkConstraint = (CheckConstraintEntity)Entity;
		// The CONSTRAINT name clause is written only when IsSystemNamed is false; otherwise the check is
		// emitted without a name.
		if (!checkConstraint.IsSystemNamed)
		{
			output.Append("CONSTRAINT ");
			output.Append(context.QuoteIdentifier(((DbEntity)checkConstraint).Name));
			output.Append(" ");
		}
		output.Append("CHECK ");
		if (!isAzure && checkConstraint.IsNotForReplication)
		{
			output.Append(" NOT FOR REPLICATION");
		}
		// The expression text is appended verbatim after CHECK.
		output.Append(checkConstraint.Expression);
	}
}
