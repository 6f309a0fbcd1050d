using System;
using Devart.AppCore;

/// <summary>
/// Represents a composite structure for storing values
/// of a dynamic number of a concrete type in a bounded set.
/// </summary>
public sealed class ItemRing : OptionSet
{
    /// <summary>
    /// Represents the name of the VisibleItems property.
    /// </summary>
    public static readonly string VisibleItems =
        "VisibleItems";

    /// <summary>
    /// Represents the base name of item properties.
    /// </summary>
    public static readonly string ItemPrefix = "Item";

    /// <summary>
    /// Slot i is stored as the option named Item{i+1}. Used slots are kept packed from slot 0,
    /// followed only by default (null) slots.
    /// </summary>
    private int maximumItems;

    private object defaultValue;
    private ItemSlot[] items;

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemRing"/> class.
    /// </summary>
    /// <param name="maximumItems">
    /// The maximum number of items this list can contain.
    /// Acceptable values are from 1 through 1000.
    /// </param>
    /// <param name="valueType">The type of the list items.</param>
    /// <param name="optionType">The type of the option entry.</param>
    public ItemRing(int maximumItems, Type valueType, Type optionType)
    {
        if (maximumItems < 1 || maximumItems > 1000)
        {
            throw new ArgumentException("The maximum number of items must fall within range from 1 through 1000.");
        }

        if (valueType == null)
        {
            throw new ArgumentNullException("valueType");
        }

        // Only reference types are allowed, because a null default value is what marks a slot as
        // empty.
        if (!valueType.IsClass)
        {
            throw new ArgumentException(
                "Structure types are not supported yet.", "valueType");
        }

        this.maximumItems = maximumItems;

        this.defaultValue = null;
        this.items = new ItemSlot[maximumItems];

        AddProperty(
            VisibleItems, typeof(int), maximumItems, null);

        for (int i = 0; i < maximumItems; ++i)
        {
            this.items[i] = AddProperty(GetSlotName(i),
                valueType, this.defaultValue, optionType);
        }
    }

    /// <summary>
    /// Clones the structure and returns
    /// an exact copy of this object.
    /// </summary>
    /// <returns>A copy of this object.</returns>
    protected override OptionSet CreateCopy()
    {
        // Creates a fresh, empty ring with the same capacity and types. The item values are not
        // passed here.
        return new ItemRing(this.maximumItems,
            this.items[0].Type, this.items[0].OptionType);
    }

    /// <summary>
    /// Gets a value indicating whether this composite structure is circular.
    /// </summary>
    /// <value>Always returns true.</value>
    protected override bool IsCircular
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets the maximum number of items this list can contain.
    /// </summary>
    /// <value>
    /// The maximum number of items this list can contain.
    /// </value>
    public int Capacity
    {
        get
        {
            return this.maximumItems;
        }
    }

    /// <summary>
    /// Gets or sets the number of visible list items.
    /// </summary>
    /// <value>
    /// The number of visible list items.
    /// Acceptable values are from 1 through the maximum number of items.
    /// </value>
    public int VisibleItemCount
    {
        get
        {
            return GetValue<int>(VisibleItems);
        }
        set
        {
            // The value is clamped, not rejected: with a capacity of 10, setting 0 stores 1 and
            // setting 25 stores 10.
            int newValue = value;
            if (newValue < 1)
            {
                newValue = 1;
            }

            if (newValue > this.maximumItems)
            {
                newValue = this.maximumItems;
            }

            SetValue(VisibleItems, newValue);
        }
    }

    /// <summary>
    /// Gets the number of items in the list, which have non-default values.
    /// </summary>
    /// <value>
    /// The number of items with non-default values.
    /// </value>
    public int ItemCount
    {
        // Counts up to the first empty slot. This is accurate only while used slots stay packed at
        // the front.
        get
        {
            for (int i = 0; i < this.items.Length; ++i)
            {
                // Compares references against the null default, so only a null value counts as
                // empty.
                if (this.items[i].Value == this.defaultValue)
                {
                    return i;
                }
            }

            return this.items.Length;
        }
    }

    /// <summary>
    /// Gets the value of the list item with the specified ordinal number.
    /// </summary>
    /// <param name="ordinal">
    /// The ordinal number of the item was to return.
    /// </param>
    /// <typeparam name="T">
    /// The type of the item was to return.
    /// </typeparam>
    /// <returns>
    /// The value of the list item with the specified ordinal number.
    /// </returns>
    public T GetItem<T>(int ordinal)
    {
        return GetValue<T>(GetSlotName(ordinal));
    }

    /// <summary>
    /// Adds the specified value to the beginning of the list, removing its earlier
    /// occurrences and shifting the other items towards the end.
    /// </summary>
    /// <param name="item">
    /// The value to add to the list.
    /// The type of the item must be equal to the Type property of an item with an ordinal number of 0.
    /// </param>
    /// <exception cref="ArgumentException">
    /// The type of the <i><b>item</b></i> parameter was not equal to
    /// the Type property of an item with an ordinal number of 0.
    /// </exception>
    public void PushItem(object item)
    {
        if (item == null)
        {
            throw new ArgumentNullException("item");
        }

        // Tries a conversion before rejecting the item. On success, item is replaced by the
        // converted value.
        if (item.GetType() != this.items[0].Type &&
            !ConvertOptionValue(this.items[0], item, ref item))
        {
            throw new ArgumentException(string.Format(
                "The items must be of type '{0}' " +
                "and cannot be converted from type '{1}'.",
                this.items[0].Type.FullName,
                item.GetType().FullName),
                "item");
        }

        // Removing existing occurrences first keeps each value in the list only once, with its
        // newest position at the front.
        RemoveItem(item);
        object oldValue = item;
        // Shifts every value back by one slot. The value in the last slot is dropped: with
        // capacity 3 and [A, B, C], pushing D gives [D, A, B].
        for (int i = 0; i < this.items.Length; ++i)
        {
            ItemSlot currentItem = this.items[i];
            object temp = currentItem.Value;
            currentItem.Value = oldValue;
            oldValue = temp;
        }
    }

    /// <summary>
    /// Removes the specified value from the list.
    /// </summary>
    /// <param name="item">
    /// The value to remove from the list.
    /// The type of the item must be equal to the Type property of an item with an ordinal number of 0.
    /// </param>
    /// <returns>
    /// True, if the specified value was removed from the list; otherwise false.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// The type of the <i><b>item</b></i> parameter was not equal to
    /// the Type property of an item with an ordinal number of 0.
    /// </exception>
    public bool RemoveItem(object item)
    {
        if (item == null)
        {
            throw new ArgumentNullException("item");
        }

        if (item.GetType() != this.items[0].Type &&
            !ConvertOptionValue(this.items[0], item, ref item))
        {
            throw new ArgumentException(string.Format(
                "The items must be of type '{0}' " +
                "and cannot be converted from type '{1}'.",
                this.items[0].Type.FullName,
                item.GetType().FullName),
                "item");
        }

        int counter = 0;
        bool result = false;
        for (int i = 0; i < this.items.Length; ++i)
        {
            // OnBeforeRemoveItem decides whether a stored value matches the item. Matching slots
            // are skipped and the rest are compacted towards the front in order.
            if (this.items[i].Value != this.defaultValue &&
                OnBeforeRemoveItem(this.items[i], this.items[i].Value, item))
            {
                result = true;
                continue;
            }
            this.items[counter].Value = this.items[i].Value;
            counter++;
        }
        // Clears the slots freed by compaction so that the list stays packed.
        for (int i = counter; i < this.maximumItems; ++i)
        {
            this.items[i].Value = this.defaultValue;
        }
        return result;
    }

    /// <summary>
    /// Removes the item at the specified ordinal from the list with the non-circular shifting.
    /// </summary>
    /// <param name="ordinal">
    /// The ordinal number of the item to remove.
    /// </param>
    /// <returns>
    /// True, if the item was removed from the list; otherwise false.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// The <i><b>ordinal</b></i> parameter is less than zero
    /// or greater than or equal to the value of the <see cref="Capacity"/> property.
    /// </exception>
    public bool RemoveAt(int ordinal)
    {
        if (ordinal < 0 || ordinal >= this.maximumItems)
        {
            throw new ArgumentException("Item index is out of range.", "itemIndex");
        }

        ItemSlot currentItem = this.items[ordinal];
        // An empty slot at or past the end of the list has nothing to remove.
        if (currentItem.Value == this.defaultValue)
        {
            return false;
        }
        // Moves each later value forward one slot and empties the last slot: [A, B, C] with
        // RemoveAt(0) gives [B, C, null].
        for (int i = ordinal; i < this.items.Length; ++i)
        {
            ItemSlot item = this.items[i];
            object itemValue = this.defaultValue;
            if (i + 1 < this.items.Length)
            {
                itemValue = this.items[i + 1].Value;
            }
            item.Value = itemValue;
        }
        return true;
    }

    /// <summary>
    /// Clears the list.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < this.items.Length; ++i)
        {
            this.items[i].Value = this.defaultValue;
        }
    }

    /// <summary>
    /// Gets the property name of the list item with the specified index.
    /// </summary>
    /// <param name="index">
    /// The zero-relative index of an item.
    /// </param>
    /// <returns>
    /// The property name of the list item with the specified index.
    /// </returns>
    public static string GetSlotName(int index)
    {
        // Names are 1-based, so index 0 maps to "Item1".
        return ItemPrefix + (index + 1);
    }
}
