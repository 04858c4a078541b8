/*
 * Profile achievement record whose setters raise a change notification only when the value
 * actually differs, and whose Params object is built lazily from the record itself.
 */
using System;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
  /// <summary>
  /// Observable achievement entry of the profile, keyed by Key; Params is built on first read.
  /// </summary>
  public class Achieve : DynamicObservableObject<Achieve>
  {
    /// <summary>
    /// Starts empty rather than null, so Key reads as empty until assigned.
    /// </summary>
    private string _key = String.Empty;
    private int _progress;
    private bool _completed;
    private long _lastModify;
    private AchieveParams _params;

    public Achieve()
    {
    }

    [UpdateProperty]
    public string Key
    {
      get { return _key; }
      set
      {
        if (_key != value)
        {
          _key = value;
          // Dropping the cached Params makes the next read build a new one for the new key.
          _params = null;
          OnNotifyChange("Key");
        }
      }
    }

    [UpdateProperty]
    public int Progress
    {
      get { return _progress; }
      set
      {
        if (_progress != value)
        {
          _progress = value;
          OnNotifyChange("Progress");
        }
      }
    }

    [UpdateProperty]
    public bool Completed
    {
      get { return _completed; }
      set
      {
        if (_completed != value)
        {
          _completed = value;
          OnNotifyChange("Completed");
        }
      }
    }

    [UpdateProperty]
    public long LastModify
    {
      get { return _lastModify; }
      set
      {
        if (_lastModify != value)
        {
          _lastModify = value;
          OnNotifyChange("LastModify");
        }
      }
    }

    public AchieveParams Params
    {
      // Built on first read and reused until Key changes; the record passes itself in.
      get { return _params ?? (_params = new AchieveParams(this)); }
    }
  }
}
