/*
 * Pair that appends its script actions to a chain, sharing a tracker and a marker.
 */
using System.Collections.Generic;

namespace Devart.SchemaCompare.SQLServer
{
  internal interface ISyncPair
  {
  	void ApplyTo(IList<ScriptAction> commandChain, ChangeTracker context, EmptyMarker marker);
  }
}
