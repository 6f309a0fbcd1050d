/// <summary>
/// Wraps a byte array as a key with a lazily cached hash, byte-wise equality and an ordering; the
/// constructor keeps the caller's array reference.
/// </summary>
public sealed class ByteKey
{
	private byte[] bytes;

	private int hashCode;

	/// <summary>
	/// Set after the first hash. The array contents must not change afterwards, or the cached value
	/// no longer matches them.
	/// </summary>
	private bool hashComputed;

	public ByteKey(byte[] bytes)
	{
		this.bytes = bytes;
	}

	public override unsafe int GetHashCode()
	{
		if (!this.hashComputed)
		{
			fixed (byte* ptr = this.bytes)
			{
				this.hashCode = HashHelper.ComputeHash(ptr, this.bytes.Length);
			}
			this.hashComputed = true;
		}
		return this.hashCode;
	}

	public int CompareTo(ByteKey other)
	{
		return ByteKey.Compare(this, other);
	}

	/// <summary>
	/// Empty arrays sort before non-empty ones, but when one key is a prefix of the other the
	/// longer sorts first: {1,2} against {1,2,3} returns 1.
	/// </summary>
	public static int Compare(ByteKey left, ByteKey right)
	{
		byte[] array = left.bytes;
		byte[] array2 = right.bytes;
		if (array.Length == 0)
		{
			if (array2.Length != 0)
			{
				return -1;
			}
			return 0;
		}
		else
		{
			if (array2.Length == 0)
			{
				return 1;
			}
			int num = ((array.Length >= array2.Length) ? array2.Length : array.Length);
			for (int i = 0; i < num; i++)
			{
				if (array[i] < array2[i])
				{
					return -1;
				}
				if (array[i] > array2[i])
				{
					return 1;
				}
			}
			if (array.Length != array2.Length)
			{
				if (array.Length > array2.Length)
				{
					return -1;
				}
				return 1;
			}
			return 0;
		}
	}

	public override bool Equals(object obj)
	{
		ByteKey other = (ByteKey)obj;
		byte[] array = this.bytes;
		byte[] array2 = other.bytes;
		if (array.Length != array2.Length)
		{
			return false;
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != array2[i])
			{
				return false;
			}
		}
		return true;
	}
}
