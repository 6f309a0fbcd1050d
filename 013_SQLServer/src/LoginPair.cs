using System.Collections.Generic;
using Devart.Compare;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two LoginEntity objects and scripts the source login.
/// </summary>
public sealed class LoginPair : EntityPair<LoginEntity>, ISyncPair
{
  internal LoginPair(LoginMapping owner, LoginEntity source, LoginEntity target)
    : base((IMapping) owner, source, target)
  {
  }

  internal LoginPair(LoginMapping owner, LoginPair pair)
    : base((IMapping) owner, (EntityPair<LoginEntity>) pair)
  {
  }

  public LoginMapping GetOwner()
  {
    return (LoginMapping) this.owner;
  }

  internal void SetOwner(LoginMapping mapping)
  {
    this.owner = (IMapping) mapping;
  }

  public override void AddMappings(IList<IMapping> mappings)
  {
  }

  void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker changes, EmptyMarker marker)
  {
    CreateLoginScript script = new CreateLoginScript(base.Source);
    // The script carries the SID and password so the target login matches the source.
    script.SetIncludeSid(true);
    script.SetIncludePassword(true);
    actions.Add((ScriptAction) script);
    // A disabled source also gets a disable action after the create.
    if (base.Source.IsEnabled)
      return;
    actions.Add((ScriptAction) new DisableLoginScript(base.Source));
  }
}
