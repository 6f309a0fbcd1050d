/// <summary>
/// Declares no members; PermissionPair's ApplyTo takes one as its last parameter.
/// </summary>
internal sealed class EmptyMarker
{
}
