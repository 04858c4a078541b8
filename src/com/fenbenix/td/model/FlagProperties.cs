/*
 * Named profile flags, numbered from 0 in declaration order, so inserting a member shifts the
 * value of every later one.
 */
namespace com.fenbenix.td.model
{
	public enum FlagProperties
	{
		NewTalents,
		NewCollection,
		NewShop,
		LevelUp,
		FacebookOffer,
		FirstPlay,
		FirstBuy,
		AlreadyBoughtSomething,
		ShowFacebookOffer,
		Rate,
		UserLikedFacebookPage,
		ShowFacebookLikeOffer,
		ShowFacebookInvite,
		DailyInviteRewarded,
		TegraOffer,
		FacebookLoginByInvite,
		NeedPurcheseRestore,
		LastGameDay,
		AvatarChoosed,
		GlobalChatExpand,
		NotifyMsg,
	}
}
