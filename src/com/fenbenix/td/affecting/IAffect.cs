/*
 * Contract for an effect a source entity applies to a target entity, plus a check of whether it is
 * ready to deactivate.
 */
using com.fenbenix.td.entities;

namespace com.fenbenix.td.affecting
{
    public interface IAffect
    {
        void ApplyToEntityBy(IAffectable destinationEntity, IGameEntity sourceEntity);
        bool CheckAffectReadyToDeactive();
    }
}
