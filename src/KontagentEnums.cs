/// <summary>
/// Names sent to analytics through ToString().
/// </summary>
public enum ECurrency
{
	Silver,
	Stars
}

public enum ECategory
{
	Upgrade,
	TalentsUnlock,
	Talents
}

public enum ESource
{
	GeneralShop,
	PersonalShop
}

public enum EKontagentType
{
	purchase
}
