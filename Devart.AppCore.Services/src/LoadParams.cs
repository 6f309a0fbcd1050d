/*
 * Options for Load: IgnoreCache rebuilds from manifests without saving; ForceMerge rebuilds and
 * rewrites the cache.
 */
using Devart.AppCore.Contracts;

public sealed class LoadParams
{
   public bool ForceMerge;
   public bool IgnoreCache;
}
