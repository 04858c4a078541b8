/*
 * A game entity that holds one applied enchant and checks whether an enchant, or an enchant type,
 * may be applied.
 */
using com.fenbenix.td.entities;
using com.fenbenix.td.core;

namespace com.fenbenix.td.entities.enchants
{
	public interface IEnchantable : IGameEntity
	{
		BaseEnchantEntity appliedEnchant { get; set; }


		bool AbleToApplyEnchantWithType(Cards enchantType);
		bool AbleToApplyEnchant(BaseEnchantEntity enchant);

	}
}
