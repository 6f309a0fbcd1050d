/// <summary>
/// Ordered levels whose integer values rise from 1 for Low to 3 for High.
/// </summary>
public enum Level : int {
    Low = 1,
    Medium = 2,
    High = 3,
}
