/*
 * Writes a T-SQL batch that sets the session language from a numeric lcid. It looks up the
 * matching alias in the system language table and skips SET LANGUAGE when no row matches.
 */
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer.Actions;

public sealed class SetLanguage : ScriptAction
{
  private const string setLanguageCommandText = "DECLARE @lang sysname\r\nSELECT TOP 1 @lang = Alias FROM master.dbo.syslanguages WHERE lcid = {0}\r\nIF @lang IS NOT NULL SET LANGUAGE @lang";
  private const string setLanguageCommandText2005 = "DECLARE @lang sysname\r\nSELECT TOP(1) @lang = Alias FROM sys.syslanguages WHERE lcid = {0}\r\nIF @lang IS NOT NULL SET LANGUAGE @lang";
  private int lcid = -1;

  internal SetLanguage(int lcid)
    : base((IDbEntity) null)
  {
    this.lcid = lcid;
  }

  internal override ActionKind Kind
  {
    get
    {
      return ActionKind.None;
    }
  }

  internal override PairSide Category
  {
    get
    {
      return PairSide.None;
    }
  }

  internal override void WriteScript(IScriptOutput output, ScriptContext context)
  {
    string str;
    // SQL Server 2005 or later reads sys.syslanguages with TOP(1). Older versions read
    // master.dbo.syslanguages with TOP 1. In both cases the lcid is formatted into the query.
    if (SqlServerVersions.IsSql2005OrLater(context.ServerVersion.Version))
      str = string.Format(setLanguageCommandText2005, (object) this.lcid);
    else
      str = string.Format(setLanguageCommandText, (object) this.lcid);
    output.Append(str);
  }
}
