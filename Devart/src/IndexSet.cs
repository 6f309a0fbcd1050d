using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Represents a mutable set of indexes within a fixed capacity, stored as a sorted list of ranges.
/// </summary>
[DefaultMember("Item")]
public sealed class IndexSet : IEnumerable<long>, ICloneable
{
  /// <summary>
  /// Incremented on every change that alters the contents so that a live enumerator can detect
  /// modification. Copy leaves the new set at zero.
  /// </summary>
  int version;
  long capacity;
  long count;
  /// <summary>
  /// Flat list of inclusive bounds: even slot is a range start, odd slot its end. Ranges are sorted
  /// and disjoint, e.g. {2,3,7} is stored as [2,3,7,7].
  /// </summary>
  List<long> ranges;

  /// <summary>
  /// Creates a new instance of the IndexSet class.
  /// </summary>
  /// <param name="capacity">The capacity of the set. This is also the maximum size of the set.</param>
  /// <param name="full"><b>true</b> to create a set where all bits are set to 1 (<b>true</b>); <b>false</b> to create an empty set.</param>
  public IndexSet(long capacity, bool full)
  {
    // Zero is allowed and gives a set that can hold no index.
    if (capacity < 0)
      throw new ArgumentException("Capacity must be greater than or equal to zero.");

    this.capacity = capacity;
    ranges = new List<long>();
    if (full)
      SetAll(true);
  }

  /// <summary>
  /// Returns the capacity of this IndexSet.
  /// [Get accessor doc]Returns the capacity of this IndexSet, which is the total number of bits it represents.[/Get accessor doc]
  /// </summary>
  public long Capacity
  {
    get { return capacity; }
  }

  /// <summary>
  /// Returns the cardinality of this IndexSet.
  /// [Get accessor doc]Returns the number of bits that are stored in this IndexSet.[/Get accessor doc]
  /// </summary>
  public long Count
  {
    get { return count; }
  }

  /// <summary>
  /// Returns <b>true</b> if this IndexSet is empty.
  /// </summary>
  public bool IsEmpty
  {
    get { return count == 0; }
  }

  /// <summary>
  /// Removes all bits from this IndexSet if the parameter is set to <b>true</b>; inserts all bits into IndexSet if the parameter is set to <b>false</b>.
  /// </summary>
  /// <param name="value"><b>true</b> to clear the IndexSet; <b>false</b> to set all bits in IndexSet to 1.</param>
  public void AssignInverse(bool value)
  {
    SetAll(!value);
  }

  /// <summary>
  /// Returns <b>true</b> if this IndexSet is neither empty nor full.
  /// </summary>
  public bool IsPartial
  {
    get { return count < capacity && count > 0; }
  }

  /// <summary>
  /// Returns <b>true</b> if all bits of this IndexSet are set.
  /// </summary>
  public bool IsFull
  {
    get { return capacity == count; }
  }

  /// <summary>
  /// Removes all bits from this IndexSet if the parameter is set to <b>false</b>; inserts all bits into IndexSet if the parameter is set to <b>true</b>. 
  /// [nd]
  /// Bits in a new empty IndexSet are set to <b>false</b>. Bits in a new <b>full</b> IndexSet are set to <b>true</b>.
  /// [/nd]
  /// </summary>
  /// <param name="value"><b>true</b> to set all bits in IndexSet to 1; <b>false</b> to clear the IndexSet.</param>
  public void SetAll(bool value)
  {
    if (value)
    {
      if (capacity != count)
      {
        if (count != 0)
          Clear();

        // Add range
        ranges.Add(0);
        ranges.Add(capacity - 1);
        count = capacity;
        version++;
      }
    }
    else
    {
      Clear();
    }
  }

  /// <summary>
  /// Returns <b>true</b> if the specified bit is set; otherwise returns <b>false</b>.
  /// </summary>
  /// <param name="index">The position of the bit in this IndexSet.</param>
  /// <returns>Returns <b>true</b> if the specified bit is set; otherwise returns <b>false</b>.</returns>
  public bool Contains(long index)
  {
    // Valid indexes run from 0 to capacity-1; zero itself is accepted despite the message text.
    if (index < 0 || index > capacity - 1)
      throw new IndexOutOfRangeException("Index must be greater than zero and less than capacity.");

    return FindRange(index) >= 0;
  }

  /// <summary>
  /// Sets/clears the value of the specified bit in this IndexSet.
  /// [nd]
  /// A value of <b>true</b> indicates that the bit has been set; a value of <b>false</b> indicates that the bit has been cleared (not set).
  /// [/nd]
  /// </summary>
  /// <param name="index">The position of the bit in this IndexSet.</param>
  /// <param name="value"><b>true</b> to set the bit, <b>false</b> to clear the bit.</param>
  public void SetIndex(long index, bool value)
  {
    if (index < 0 || index > capacity - 1)
      throw new IndexOutOfRangeException("Index must be greater than zero and less than capacity.");

    if (value)
    {
      // Add
      if (AddRange(index))
      {
        count++;
        version++;
      }
    }
    else
    {
      // Remove
      if (RemoveRange(index))
      {
        count--;
        version++;
      }
    }
  }

  /// <summary>
  /// Removes all bits from this IndexSet.
  /// </summary>
  /// <remarks>
  /// Note that SetAll(false) implicitly calles Clear method.
  /// </remarks>
  public void Clear()
  {
    if (count != 0)
    {
      ranges.Clear();
      count = 0;
      version++;
    }
  }

  /// <summary>
  /// Adds the bit.
  /// </summary>
  /// <param name="index">The index.</param>
  /// <returns><b>true</b> if range is changed; otherwise <b>false</b>.</returns>
  bool AddRange(long index)
  {
    // An exact hit means the index is already a stored bound, so the bit is set.
    int foundIndex = ranges.BinarySearch(index);
    if (foundIndex >= 0)
    {
      // index is already presented in ranges
      return false;
    }

    // The complement of a negative result is the insertion point; an odd point lies strictly
    // inside a range.
    foundIndex = ~foundIndex;
    if (foundIndex == ranges.Count)
    {
      // new range is added to the end of list
      if (ranges.Count > 0)
      {
        int lastIndex = ranges.Count - 1;
        // Extending the last range by one keeps a run like [0,4] plus 5 as [0,5] instead of adding
        // a new pair.
        if (ranges[lastIndex] == index - 1)
        {
          // index and lastIndex bit are adjacent
          ranges[lastIndex] = ranges[lastIndex] + 1;
          return true;
        }
      }

      ranges.Add(index);
      ranges.Add(index);
    }
    else
    {
      if (foundIndex > 0 && foundIndex % 2 == 1)
      {
        // index is inside existing range (2n, 2n+1)
        return false;
      }

      if (index > 0)
      {
        // A set neighbour on the left means the new index joins that range, possibly merging with
        // the next one.
        int r1 = FindRange(index - 1);
        if (r1 >= 0)
        {
          // index is right bound of the range[r1, r1+1]
          ExtendRight(r1);
          return true;
        }
      }

      if (index < capacity - 1)
      {
        int r2 = FindRange(index + 1);
        if (r2 >= 0)
        {
          // index is left bound of the range[r2, r2+1]
          ExtendLeft(r2);
          return true;
        }
      }

      // insert new range
      ranges.Insert(foundIndex, index);
      // Two inserts at the same slot place a one-element range [index,index] in sorted position.
      ranges.Insert(foundIndex, index);
    }

    return true;
  }

  /// <summary>
  /// Removes the specified index.
  /// </summary>
  /// <param name="index">The index.</param>
  /// <returns><b>true</b> if bit is removed; otherwise <b>false</b> if bit is absent.</returns>
  bool RemoveRange(long index)
  {
    int foundIndex = FindRange(index);
    if (foundIndex < 0)
      return false;

    // A single-element range disappears entirely; removing the end first keeps foundIndex valid
    // for the second removal.
    if (ranges[foundIndex] == ranges[foundIndex + 1])
    {
      // remove range(rn, rn+1)
      ranges.RemoveAt(foundIndex + 1);
      ranges.RemoveAt(foundIndex);
    }
    else if (index == ranges[foundIndex])
    {
      // change left bound
      ranges[foundIndex] = ranges[foundIndex] + 1;
    }
    else if (index == ranges[foundIndex + 1])
    {
      // change right bound
      ranges[foundIndex + 1] = ranges[foundIndex + 1] - 1;
    }
    else
    {
      // split range (r(n-1), index-1), (index+1, rn)
      ranges.Insert(foundIndex + 1, index - 1);
      ranges.Insert(foundIndex + 2, index + 1);
    }

    return true;
  }

  /// <summary>
  /// Extends the right bound (+1) of the specified range
  /// </summary>
  /// <param name="rangeIndex">Index of the range.</param>
  void ExtendRight(int rangeIndex)
  {
    long bound = ranges[rangeIndex + 1] + 1;
    int r2 = rangeIndex + 2;
    // If the grown end touches the next range start, e.g. [1,3] and [5,9] after adding 4, the two
    // middle bounds are dropped to form [1,9].
    if (r2 < ranges.Count - 1 && bound == ranges[r2] - 1)
    {
      // Extense range(r2, r2+1) to range(r1, r2+1)
      ranges.RemoveAt(r2);
      ranges.RemoveAt(r2 - 1);
    }
    else
    {
      ranges[rangeIndex + 1] = bound;
    }
  }

  /// <summary>
  /// Extends the left bound (-1) of the specified range
  /// </summary>
  /// <param name="rangeIndex">Index of the range.</param>
  void ExtendLeft(int rangeIndex)
  {
    long bound = ranges[rangeIndex] - 1;
    int r1 = rangeIndex - 1;
    // Mirror of ExtendRight: when the lowered start meets the previous range end the pairs merge.
    if (r1 > 0 && bound == ranges[r1] + 1)
    {
      // Extense range(r1, r1-1) to range(r1-1, r2)
      ranges.RemoveAt(rangeIndex);
      ranges.RemoveAt(r1);
    }
    else
    {
      ranges[rangeIndex] = bound;
    }
  }

  /// <summary>
  /// Finds the range.
  /// </summary>
  /// <param name="index">The index.</param>
  /// <returns>Returns -1 if not found; otherwise index in ranges</returns>
  int FindRange(long index)
  {
    int result = ranges.BinarySearch(index);
    if (result >= 0)
    {
      // Hitting an end bound (odd slot) is moved back to its range's start slot.
      if (result > 0 && result % 2 == 1)
        result--; // (r(n-1), rn)
    }
    else
    {
      result = ~result;
      // An insertion point at an even slot, at 0 or past the end lies between ranges, so the index
      // is absent.
      if (result == ranges.Count || result == 0 || result % 2 == 0)
        result = -1;
      else
        result--; // (rn, r(n+1))
    }

    return result;
  }

  /// <summary>
  /// Inverts all bits in the storage.
  /// </summary>
  public void Invert()
  {
    if (ranges.Count == 0)
    {
      ranges.Add(0);
      ranges.Add(capacity - 1);
    }
    else if (ranges.Count == 2 && ranges[0] == 0 && ranges[1] == capacity - 1)
    {
      ranges.Clear();
    }
    else
    {
      // Walks the ranges rewriting each slot as the gap before it, e.g. [2,3,7,7] with capacity 10
      // becomes [0,1,4,6,8,9].
      long prevRangeR = -1;
      int indexShift = 0;
      for (int i = 0; i < ranges.Count; i += 2)
      {
        long r1 = ranges[i];
        long r2 = ranges[i + 1];
        // A range starting at 0 has no gap before it, so later gaps are written two slots earlier.
        if (i == 0 && r1 == 0)
        {
          indexShift = -2;
        }
        else
        {
          ranges[i + indexShift] = prevRangeR + 1;
          ranges[i + 1 + indexShift] = r1 - 1;
        }
        prevRangeR = r2;
      }

      long last = capacity - 1;
      // The tail gap after the last range is appended, or reuses the two slots freed by the shift.
      if (prevRangeR != last)
      {
        if (indexShift == 0)
        {
          ranges.Add(prevRangeR + 1);
          ranges.Add(last);
        }
        else
        {
          ranges[ranges.Count - 2] = prevRangeR + 1;
          ranges[ranges.Count - 1] = last;
        }
      }
      else if (indexShift != 0)
      {
        // With a leading range at 0 and a trailing range at the end, one pair fewer is needed, so
        // the unused last pair is removed.
        ranges.RemoveRange(ranges.Count - 2, 2);
      }
    }

    // Inverting swaps set and clear bits, so the new count is the complement, e.g. 3 of 10 gives
    // 7.
    count = capacity - count;
    version++;
  }

  /// <summary>
  /// Creates a new IndexSet that is a copy of the current instance.
  /// </summary>
  /// <returns>A new object that is a copy of this instance of IndexSet.</returns>
  public IndexSet Copy()
  {
    IndexSet result = new IndexSet(capacity, false);
    // The copy gets its own list of bounds, so later changes to either set do not affect the
    // other.
    result.ranges.AddRange(ranges);
    result.count = count;
    return result;
  }

  object ICloneable.Clone()
  {
    return Copy();
  }

  /// <summary>
  /// Returns an enumerator which will iterate through the set bits of this IndexSet.
  /// </summary>
  /// <returns>An enumerator which will iterate through the set bits of this IndexSet.</returns>
  public IEnumerator<long> GetEnumerator()
  {
    return new IndexSetEnumerator(this);
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return GetEnumerator();
  }

  /// <summary>
  /// Implements the enumeration functionality.
  /// </summary>
  sealed class IndexSetEnumerator : IEnumerator<long>
  {
    int version;
    IndexSet indexSet;
    long current;
    int i;

    internal IndexSetEnumerator(IndexSet indexSet)
    {
      this.indexSet = indexSet;
      Reset();
    }

    /// <summary>
    /// Releases all resources used by this IndexSetEnumerator.
    /// </summary>
    public void Dispose()
    {
      indexSet = null;
    }

    long IEnumerator<long>.Current
    {
      get { return current; }
    }

    object IEnumerator.Current
    {
      get { return current; }
    }

    /// <summary>
    /// Advances the enumerator to the next bit of the IndexSet.
    /// </summary>
    /// <returns><b>true</b> if the enumerator was successfully advanced to the next bit; <b>false</b> 
    /// if the enumerator has passed the end of the collection.</returns>
    public bool MoveNext()
    {
      // Any change to the set after the enumerator was created or reset stops enumeration.
      if (version != indexSet.version)
        throw new InvalidOperationException("The selection has been changed during enumeration.");

      if (indexSet.ranges.Count == 0)
        return false;

      // The index -1 marks the position before the first element; the first call yields the start
      // of the first range.
      if (i == -1)
      {
        // Fisrt time
        i++;
        current = indexSet.ranges[i];
      }
      else if (current < indexSet.ranges[i + 1])
      {
        current++;
      }
      else
      {
        i += 2;
        if (i >= indexSet.ranges.Count)
          return false;

        current = indexSet.ranges[i];
      }

      return true;
    }

    /// <summary>
    /// Sets the enumerator to its initial position, which is before the first element in the collection.
    /// </summary>
    public void Reset()
    {
      version = indexSet.version;
      // Restarts before the first range and captures the current version as the new baseline.
      i = -1;
      current = -1;
    }
  }
}
