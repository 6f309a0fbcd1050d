/*
 * Records a place in an action list, with an offset and a progress value.
 */
using System.Collections.Generic;

internal class ScriptPosition
{
    public IList<ScriptAction> Actions;
    public ScriptAction CurrentAction;
    public long Offset;
    public float Progress;
}
