/// <summary>
/// Carries no options; Unload accepts it but reads nothing from it.
/// </summary>
public sealed class UnloadParams
{
}
