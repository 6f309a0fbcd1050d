/*
 * Pairs two Login objects under a LoginMapping owner and adds no child mappings. Syncing adds a
 * create action for the source login that includes its SID and password. When the source login is
 * not enabled, a disable action is added as well.
 */
using System.Collections.Generic;
using Devart.Compare;
using Devart.SchemaCompare.SQLServer;

/// <summary>
/// Pairs two Login objects and scripts the source login.
/// </summary>
public sealed class LoginPair : EntityPair<Login>, ISyncPair
{
  internal LoginPair(LoginMapping owner, Login source, Login target)
    : base((IMapping) owner, source, target)
  {
  }

  internal LoginPair(LoginMapping owner, LoginPair pair)
    : base((IMapping) owner, (EntityPair<Login>) pair)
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
    CreateLoginAction script = new CreateLoginAction(base.Source);
    script.SetIncludeSid(true);
    script.SetIncludePassword(true);
    actions.Add((ScriptAction) script);
    // The disable action is added after the create action, so it always follows the login's
    // creation in the list.
    if (base.Source.IsEnabled)
      return;
    actions.Add(new DisableLoginAction(base.Source));
  }
}
