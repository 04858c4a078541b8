/*
 * Observable record of one tutorial step's id and completion flag. Each setter notifies under the
 * property's name only on a real change, so setting Completed to true twice raises a single
 * notification.
 */
using System;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
  public class TutorialStep : DynamicObservableObject<TutorialStep>
  {
    private String _id = String.Empty;
    private bool _completed = false;

    public TutorialStep()
    {
    }

    [UpdateProperty()]
    public string Id
    {
      get { return _id; }
      set
      {
        if (_id != value)
        {
          _id = value;
          OnNotifyChange("Id");
        }
      }
    }

    [UpdateProperty()]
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

    /// <summary>
    /// For example, id "intro" when completed gives "[TutorialStep: Id=intro, Completed=True]".
    /// </summary>
    public override string ToString()
    {
      return string.Format("[TutorialStep: Id={0}, Completed={1}]",
                           Id,
                           Completed);
    }
  }
}
