namespace Devart.DataCompare.SQLServer
{
	using System;

	/// <summary>
	/// Represents a method to handle errors that occur while a SqlScriptConsumer executes a step.
	/// </summary>
	internal delegate void SqlScriptConsumeErrorHandler(SqlScriptConsumer consumer, Exception error, SqlDataSyncStep step, bool canContinue);
}
