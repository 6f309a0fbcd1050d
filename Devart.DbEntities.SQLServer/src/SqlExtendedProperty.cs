/*
 * Models a SQL Server extended property with a single deferred part, Value, stored in a reference
 * field where null means not loaded. The three overrides handle only the "Value" key and send
 * every other key to the base class.
 */
using System.Diagnostics;

using Devart.DbEntities;

public sealed class SqlExtendedProperty : ServerEntity {
	#region Overrides

	public override string EntityType {
		[System.Diagnostics.DebuggerStepThrough]
		get { return "ExtendedProperty"; }
	}

	/// <summary>
	/// Extended properties are never treated as system objects.
	/// </summary>
	protected internal bool IsSystemObject {
		[System.Diagnostics.DebuggerStepThrough]
		get { return false; }
	}

	#endregion // Overrides

	#region Parts

	#region Value

	/// <summary>
	/// Null means the value is not loaded; OverrideIsPartAvailable tests exactly that.
	/// </summary>
	private ParameterSpec __Value;

	public ParameterSpec Value { 
		[System.Diagnostics.DebuggerStepThrough]
		get { return this.GetPartValue<ParameterSpec>(__Value, "Value"); }
	}

	/// <summary>
	/// Passing null returns Value to the not-loaded state.
	/// </summary>
	internal void SetValue(ParameterSpec value) {
		__Value = value;
	}

	#endregion // Value

	#endregion // Parts

	#region Deferred Loading

	protected internal override bool OverrideIsPartSupported(string partName) {
		switch(partName) {
			case "Value":
				return true;
			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal override bool OverrideIsPartAvailable(string partName) {
		switch(partName) {
			case "Value":
				return __Value != null;
			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	/// <summary>
	/// This returns the field as it stands, so it gives null if Value has not been set.
	/// </summary>
	protected internal override object OverrideGetPart(string partName) {
		switch(partName) {
			case "Value":
				return __Value;
			default:
				return base.OverrideGetPart(partName);
		}
	}

	#endregion // Deferred Loading
}
