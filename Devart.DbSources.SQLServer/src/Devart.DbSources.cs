/// <summary>
/// Accepts every assembly it is given.
/// </summary>
internal static class AssemblyFilter {
	
	internal static bool Accept(System.Reflection.Assembly assembly) {
		return true;
	}
}
