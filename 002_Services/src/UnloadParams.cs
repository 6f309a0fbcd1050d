public sealed class UnloadParams
{
}
