/*
 * A list of ButtonProperty objects backed by an ArrayList, with strongly typed members and the
 * non-generic IList contract. The typed members check for null and pass the call to the inner
 * list. The explicit IList members check that the argument is a ButtonProperty and then call the
 * typed ones, so both paths follow the same rules. Lookups by name or tag scan in order and return
 * the first match.
 */
using System;
using System.Collections;


namespace galriTra.Controls
{
  [Serializable]
  public class ButtonPropertiesCollection : IList
  {
    /// <summary>
    /// Every write path shown adds only ButtonProperty values, which is why the casts in the
    /// lookups and the indexer hold.
    /// </summary>
    private ArrayList list;



    public ButtonPropertiesCollection()
    {
      // The capacity of 100 only reserves space; Count starts at 0 and the list grows beyond 100
      // as needed.
      this.list = new ArrayList(100);
    }



    public int Add(ButtonProperty value)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      // Returns the index of the new item, for example 0 for the first Add on an empty collection.
      return this.list.Add(value);
    }


    public void Insert(int index, ButtonProperty value)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      this.list.Insert(index, value);
    }


    public void Remove(ButtonProperty value)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }

      // Removes only the first equal item; an item that is not present is ignored without error.
      this.list.Remove(value);
    }


    public void RemoveAt(int index)
    {
      this.list.RemoveAt(index);
    }


    public bool Contains(ButtonProperty value)
    {
      if (value == null)
      {
        return false;
      }

      return this.list.Contains(value);
    }

    public bool Contains(string Name)
    {
      // An empty name never matches, so the scan is skipped; the loop compares with
      // string.CompareTo, which is culture-sensitive.
      if (Name.CompareTo(string.Empty) == 0)
      {
        return false;
      }

      for (int i = 0; i < this.list.Count; i++)
      {
        ButtonProperty value = (ButtonProperty)this.list[i];

        if (value.Name.CompareTo(Name) == 0)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// A string argument binds to the string overload at compile time, so this overload only
    /// searches by tag for other static types.
    /// </summary>
    public bool Contains(object tag)
    {
      if (tag == null)
      {
        return false;
      }

      for (int i = 0; i < this.list.Count; i++)
      {
        ButtonProperty value = (ButtonProperty)this.list[i];

        // == with an object operand compares references, so an equal but distinct boxed value does
        // not match.
        if (value.Tag == tag)
        {
          return true;
        }
      }

      return false;
    }


    /// <summary>
    /// Returns the first item whose name matches, or null for an empty name or no match.
    /// </summary>
    public ButtonProperty GetByName(string Name)
    {
      if (Name.CompareTo(string.Empty) == 0)
      {
        return null;
      }

      for (int i = 0; i < this.list.Count; i++)
      {
        ButtonProperty value = (ButtonProperty)this.list[i];

        if (value.Name.CompareTo(Name) == 0)
        {
          return value;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the first item whose Tag is the same reference as tag, or null.
    /// </summary>
    public ButtonProperty GetByTag(object tag)
    {
      if (tag == null)
      {
        return null;
      }

      for (int i = 0; i < this.list.Count; i++)
      {
        ButtonProperty value = (ButtonProperty)this.list[i];

        if (value.Tag == tag)
        {
          return value;
        }
      }

      return null;
    }


    public void Clear()
    {
      this.list.Clear();
    }


    public int IndexOf(ButtonProperty value)
    {
      if (value == null)
      {
        return -1;
      }

      return this.list.IndexOf(value);
    }


    public ButtonProperty this[int index]
    {
      get
      {
        // An index outside 0 to Count - 1 throws from the ArrayList.
        return (ButtonProperty)this.list[index];
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException();
        }

        this.list[index] = value;
      }
    }


    public bool IsSynchronized
    {
      get { return this.list.IsSynchronized; }
    }

    public int Count
    {
      get { return this.list.Count; }
    }


    public void CopyTo(Array array, int index)
    {
      this.list.CopyTo(array, index);
    }

    public object SyncRoot
    {
      get { return this.list.SyncRoot; }
    }


    public IEnumerator GetEnumerator()
    {
      return this.list.GetEnumerator();
    }

    public bool IsReadOnly
    {
      get { return false; }
    }


    #region IList Members


    /// <summary>
    /// Both accessors go through the typed indexer, so its null check also applies here.
    /// </summary>
    object IList.this[int index]
    {
      get
      {
        return this[index];
      }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException();
        }
        else if (!(value is ButtonProperty))
        {
          throw new ArgumentException();
        }

        this[index] = (ButtonProperty)value;
      }
    }

    void IList.Insert(int index, object value)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }
      else if (!(value is ButtonProperty))
      {
        throw new ArgumentException();
      }

      this.Insert(index, (ButtonProperty)value);
    }

    void IList.Remove(object value)
    {
      if (value == null)
      {
        throw new ArgumentNullException();
      }
      else if (!(value is ButtonProperty))
      {
        throw new ArgumentException();
      }

      this.Remove((ButtonProperty)value);
    }

    /// <summary>
    /// A non-ButtonProperty argument throws here, while the public Contains(object tag) treats it
    /// as a tag to search for.
    /// </summary>
    bool IList.Contains(object value)
    {
      if (value == null)
      {
        return false;
      }
      else if (!(value is ButtonProperty))
      {
        throw new ArgumentException();
      }

      return this.Contains((ButtonProperty)value);
    }

    int IList.IndexOf(object value)
    {
      if (value == null)
      {
        return -1;
      }
      else if (!(value is ButtonProperty))
      {
        throw new ArgumentException();
      }

      return this.IndexOf((ButtonProperty)value);
    }

    int IList.Add(object value)
    {
      // A null value fails the is-test, so null throws ArgumentException here rather than the
      // ArgumentNullException thrown by the other members.
      if (!(value is ButtonProperty))
      {
        throw new ArgumentException();
      }

      return this.Add((ButtonProperty)value);
    }

    /// <summary>
    /// With IsReadOnly also false, callers may add, insert and remove items.
    /// </summary>
    public bool IsFixedSize
    {
      get { return false; }
    }


    #endregion
  }
}
