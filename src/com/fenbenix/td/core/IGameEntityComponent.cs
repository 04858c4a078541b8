/*
 * Contract for a component attached to an owning entity under a name, with a flag tracking
 * registration, a call to unregister and a reset.
 */
using com.fenbenix.td.entities;

namespace com.fenbenix.td.core
{
    public interface IGameEntityComponent
    {
        IGameEntity Owner { get; set; }
        string Name { get; set; }
        bool IsRegistered { get; set; }
        
        void Register(IGameEntity owner, string name);
        void Unregister();
        void Reset();

    }
}
