/*
 * Observable name and counter pair. Each setter raises a change notification named after its
 * property, and only when the assigned value differs from the stored one, so repeating the same
 * count raises nothing.
 */
using System;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
  public class TriggerCounter : DynamicObservableObject<TriggerCounter>
  {
    private String m_name = String.Empty;
    private int m_counter = 0;

    public TriggerCounter()
    {
    }

    [ UpdateProperty() ]
    public string Name
    {
      get { return m_name; }
      set
      {
        if ( m_name != value )
        {
          m_name = value;
          OnNotifyChange( "Name" );
        }
      }
    }

    [ UpdateProperty() ]
    public int Counter
    {
      get { return m_counter; }
      set
      {
        if ( m_counter != value )
        {
          m_counter = value;
          OnNotifyChange( "Counter" );
        }
      }
    }
  }
}
