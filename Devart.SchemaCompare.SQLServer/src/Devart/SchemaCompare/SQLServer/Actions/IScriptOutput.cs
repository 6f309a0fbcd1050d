/*
 * Script sink contract: fluent appending, batch bracketing, offset tracking, and the current batch
 * and statement lengths.
 */
namespace Devart.SchemaCompare.SQLServer.Actions
{
  internal interface IScriptOutput
  {
    IScriptOutput Append(string s);
    IScriptOutput AppendChars(char[] chars, int index, int count);

    void BeginBatch();
    void EndBatch();

    void SetOffset(long offset);

    int BatchLength { get; }
    int StatementLength { get; }
  }

}
