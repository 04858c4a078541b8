/*
 * Fallback processor that answers any action with an empty result carrying the action's type; only
 * synchronous Process is supported, and StartProcess throws.
 */
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
  public class DefaultActionProcessor : IActionProcessor
  {
    public DefaultActionProcessor()
    {
    }

    public object Process(ServerAction action)
    {
      var result = new ReturnActionResult();
      result.Type = action.Type;
      return result;
    }

    public ITask StartProcess( ServerAction action )
    {
      throw new System.NotSupportedException();
    }
  }
}
