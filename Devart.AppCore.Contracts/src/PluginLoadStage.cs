/// <summary>
/// Specifies the stage of a plugin life cycle.
/// </summary>
public enum PluginLoadStage
{
  /// <summary>
  /// The numbers follow the life cycle order, except Failed, which can follow any stage.
  /// </summary>
  Discovered = 0,
  Registered = 1,
  Loading = 2,
  Initialized = 3,
  Started = 4,
  Stopping = 5,
  Stopped = 6,
  Unloaded = 7,
  Failed = 8,
}
