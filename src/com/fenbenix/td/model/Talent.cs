/*
 * Holds one talent's key, level and status as an observable object. Each setter stores the value
 * and raises a change notification only when it differs from the current one. TalentSL resolves
 * the talent's definition by key.
 */
using com.fenbenix.td.talents;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using UnityEngine;
using System;
using Random = UnityEngine.Random;

namespace com.fenbenix.td.model
{
  public class Talent : DynamicObservableObject<Talent>
  {
    private string _key = String.Empty;
    private SecureInt32 _level = SecureInt32.Zero;
    private int _status = 0;

    private TalentSL _talentSL = null;

    public Talent()
    {
    }

    [UpdateProperty()]
    public string Key
    {
      get { return _key; }
      set
      {
        if (_key != value)
        {
          _key = value;
          OnNotifyChange("Key");
        }
      }
    }

    [UpdateProperty()]
    public int Level
    {
      get { return _level.Value; }
      set
      {
        if (_level.Value != value)
        {
          // The level is held in a SecureInt32, which is replaced by a new instance on each change
          // rather than altered.
          _level = new SecureInt32(value);
          OnNotifyChange("Level");
        }
      }
    }

    [UpdateProperty()]
    public int Status
    {
      get { return _status; }
      set
      {
        if (_status != value)
        {
          _status = value;
          OnNotifyChange("Status");
        }
      }
    }

    public override string ToString()
    {
      return string.Format("[Talent: Key={0}, Level={1}, Status={2}]",
                           Key,
                           Level,
                           Status);
    }

    public TalentSL TalentSL
    {
      get
      {
        // The definition is looked up on the first read with a non-empty Key and then reused;
        // while the lookup returns null, it is retried on every read.
        if (_talentSL == null && !String.IsNullOrEmpty(Key))
        {
          _talentSL = ResourceManager.Instance.Talents.GetTalentWithName(Key);
        }

        return _talentSL;
      }
    }
  }
}
