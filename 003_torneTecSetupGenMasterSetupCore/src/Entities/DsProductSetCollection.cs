/*
 * A list of product sets with a two-level cursor. _index selects the current set, and each set's
 * UiSearchIndex selects a position inside it, running from 1 to UiSearchCount. GetNext and
 * GetPrevious move the inner position and step to the neighbouring set at either end; past the
 * last or first set they wrap around through GetFirst or GetLast, which reset every set's
 * position. Index returns the total UiSearchCount of all sets before the current one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.MasterSetup.Core.Entities
{
  [DataContract(Namespace = "http://torneTec.SetupGen.MasterSetup.Entities")]
  public class DsProductSetCollection : List<DsProductSet>
  {
    private int _index;

    [System.Xml.Serialization.XmlIgnore]
    public int Index
    {
      get
      {
        // Example: with counts 3 and 2 and _index at 1, Index returns 3. The current set's own
        // UiSearchIndex is not added.
        int index = 0;

        for (var i = 0; i < _index; i++)
        {
          index = index + this[i].UiSearchCount;
        }

        return index;
      }
    }

    public DsProductSet GetPrevious()
    {
      if (this[_index].UiSearchIndex == 1)
      {
        _index--;
        if (_index < 0)
        {
          return GetLast();
        }
      }
      else
      {
        this[_index].UiSearchIndex -= 1;
      }

      return this[_index];
    }

    public DsProductSet GetNext()
    {
      if (this[_index].UiSearchIndex >= this[_index].UiSearchCount)
      {
        _index++;
        if (_index >= Count)
        {
          return GetFirst();
        } 
      } 
      else
      {
        this[_index].UiSearchIndex += 1;
      }

      return this[_index];
    }

    /// <summary>
    /// On an empty list this returns null and leaves _index unchanged. GetNext and GetPrevious
    /// index this[_index] directly, so they need at least one set.
    /// </summary>
    public DsProductSet GetFirst()
    {
      if (Count > 0)
      {
        foreach (var ds in this)
        {
          ds.UiSearchIndex = 1;
        }

        _index = 0;
        return this[0];
      }

      return null;
    }

    private DsProductSet GetLast()
    {
      foreach (var ds in this)
      {
        ds.UiSearchIndex = ds.UiSearchCount;
      }

      _index = Count - 1;
      return this[_index];
    }

    /// <summary>
    /// GetFirst sets every position to 1, so the cursor starts at the first position of the first
    /// set.
    /// </summary>
    public DsProductSetCollection(IEnumerable<DsProductSet> details)
    {
      Clear();
      AddRange(details);
      _index = 0;
      GetFirst();
    }

    public DsProductSetCollection()
    {
      Clear();
      _index = 0;
      GetFirst();
    }

    public bool IsSelected(DsProductSet set)
    {
      return this[_index].Equals(set);
    }
  }
}
