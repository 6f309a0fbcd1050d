using System;

/// <summary>
/// Specifies how a command is processed.
/// </summary>
[Flags]
public enum CommandFlags
{
  /// <summary>
  /// Values combine bitwise; for example, Hidden | Disabled is 3.
  /// </summary>
  None = 0,
  Hidden = 1,
  Disabled = 2,
  Checked = 4,
}
