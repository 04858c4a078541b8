using System;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
  /// <summary>
  /// Named arena counter: drops of a card on a level, or a bit mask of opened stacks.
  /// </summary>
  public class CardDropCounter : DynamicObservableObject<CardDropCounter>
  {
    private string _name = String.Empty;
    private int _counter;

    public CardDropCounter()
    {
    }

    [UpdateProperty]
    public string Name
    {
      get { return _name; }
      set
      {
        if (_name != value)
        {
          _name = value;
          OnNotifyChange("Name");
        }
      }
    }

    [UpdateProperty]
    public int Counter
    {
      get { return _counter; }
      set
      {
        if (_counter != value)
        {
          _counter = value;
          OnNotifyChange("Counter");
        }
      }
    }
  }
}
