/// <summary>
/// Tells why a plugin failed to load; passed to PluginLoadFailed handlers.
/// </summary>
public enum PluginLoadFailureReason
{
  PluginNotRegistered = 0,
  PluginIsDisabled = 1,
  PluginManagerIsDisposed = 2,
  LoadingCancelled = 3,
  AssemblyLoadFail = 4,
  TypeNotFound = 5,
  InstanceCreationFail = 6,
  InterfaceNotImplemented = 7,
  InterfaceFail = 8,
}
