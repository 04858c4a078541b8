namespace com.fenbenix.td.core
{
	/// <summary>
	/// The XmlEnum names must match the attribute values in the XML data exactly, so renaming a
	/// member here does not change what is read from the files.
	/// </summary>
	[System.Serializable]
	public enum ModifierValueTypes
	{
		[System.Xml.Serialization.XmlEnum("isPercent")]
		isPercent,
		[System.Xml.Serialization.XmlEnum("isRealValue")]
		isRealValue,
		[System.Xml.Serialization.XmlEnum("isBitFlag")]
		isBitFlag,
	}

	/// <summary>
	/// The state of the path across the field; NeedToCalculate and Calculating sit between the two
	/// final answers.
	/// </summary>
	public enum PathStatuses
	{
		Valid,
		Invalid,
		NeedToCalculate,
		Calculating,
	}

	/// <summary>
	/// MAX stays last so it can serve as the count of real kinds, since members take default values
	/// from zero upwards.
	/// </summary>
	[System.Serializable]
	public enum ResourceTypes
	{
		Unknown,
		GlobalPreferences,
		GameEntity,
		XML,
		Texture,
		Material,
		Talents,
		Levels,
		Cards,
		Hints,
		Achieves,
		Random,
		RandomGroups,
		RandomLevels,
		Tutorial,
		EncyclopediaStorySL,
		Credits,
		Localization,
		Shop,
		ShopSortSL,
		DefaultProfile,
		DamageTypes,
		ContextOffers,
		FacebookSettings,
		ArenaCards,
		MAX,
	}

	[System.Serializable]
	public enum ShootTypes
	{
		[System.Xml.Serialization.XmlEnum("ByDistance")]
		ByDistance,
		[System.Xml.Serialization.XmlEnum("ByAbility")]
		ByAbility,
	}

	/// <summary>
	/// Values are read from XML as the lowercase strings "build" and "battle", not as the member
	/// names.
	/// </summary>
	[System.Serializable]
	public enum StageType
	{
		/// <summary>
		/// Применятся на этапе строительства
		/// </summary>
		[System.Xml.Serialization.XmlEnum("build")]
		Build,
		/// <summary>
		/// Применятся на этапе сражения
		/// </summary>
		[System.Xml.Serialization.XmlEnum("battle")]
		Battle,
	}

	/// <summary>
	/// Each XmlEnum string must match the talent name in the data; the misspelt
	/// "IncreaseKillBiuldingsBonusMoney" is kept as it stands because that spelling is the
	/// serialized key.
	/// </summary>
	[System.Serializable]
	public enum TalentsNameTypes
	{
		[System.Xml.Serialization.XmlEnum("IncreaseLevelStartMoney")]
		IncreaseLevelStartMoney,
		[System.Xml.Serialization.XmlEnum("DecreaseTowerSoldPenalty")]
		DecreaseTowerSoldPenalty,
		[System.Xml.Serialization.XmlEnum("IncreaseNextWaveBonusMoney")]
		IncreaseNextWaveBonusMoney,
		[System.Xml.Serialization.XmlEnum("IncreaseFlyingUnitsDamage")]
		IncreaseFlyingUnitsDamage,
		[System.Xml.Serialization.XmlEnum("IncreaseInvisibleUnitsDamage")]
		IncreaseInvisibleUnitsDamage,
		[System.Xml.Serialization.XmlEnum("Increase_X_MagicDamage")]
		Increase_X_MagicDamage,
		[System.Xml.Serialization.XmlEnum("Increase_X_Tower_X_Mod")]
		Increase_X_Tower_X_Mod,
		[System.Xml.Serialization.XmlEnum("Upgrade_X_Tower_X_Ability")]
		Upgrade_X_Tower_X_Ability,
		[System.Xml.Serialization.XmlEnum("IncreaseKillBonusMoney")]
		IncreaseKillBonusMoney,
		[System.Xml.Serialization.XmlEnum("DecreaseTowerPrice")]
		DecreaseTowerPrice,
		[System.Xml.Serialization.XmlEnum("IncreaseAllTowerStat")]
		IncreaseAllTowerStat,
		[System.Xml.Serialization.XmlEnum("IncreaseAllMagicStat")]
		IncreaseAllMagicStat,
		[System.Xml.Serialization.XmlEnum("IncreaseExpBonus")]
		IncreaseExpBonus,
		[System.Xml.Serialization.XmlEnum("IncreaseSilverBonus")]
		IncreaseSilverBonus,
		[System.Xml.Serialization.XmlEnum("IncreaseKillBiuldingsBonusMoney")]
		IncreaseKillBiuldingsBonusMoney,
		[System.Xml.Serialization.XmlEnum("IncreasePrimeSpeed")]
		IncreasePrimeSpeed,
		[System.Xml.Serialization.XmlEnum("DecreaseUpgradesCost")]
		DecreaseUpgradesCost,
		[System.Xml.Serialization.XmlEnum("DecreaseMagicCooldown")]
		DecreaseMagicCooldown,
		[System.Xml.Serialization.XmlEnum("Open5TowerSlot")]
		Open5TowerSlot,
		[System.Xml.Serialization.XmlEnum("Open6TowerSlot")]
		Open6TowerSlot,
		[System.Xml.Serialization.XmlEnum("Open7TowerSlot")]
		Open7TowerSlot,
		[System.Xml.Serialization.XmlEnum("Open2MagicSlot")]
		Open2MagicSlot,
		[System.Xml.Serialization.XmlEnum("Open3MagicSlot")]
		Open3MagicSlot,
		[System.Xml.Serialization.XmlEnum("ChangeCardLimit")]
		ChangeCardLimit,
		[System.Xml.Serialization.XmlEnum("DecreaseFuseCost")]
		DecreaseFuseCost,
		[System.Xml.Serialization.XmlEnum("DecreaseEvolveCost")]
		DecreaseEvolveCost,
		[System.Xml.Serialization.XmlEnum("DecreaseCardSellPenalty")]
		DecreaseCardSellPenalty,
		[System.Xml.Serialization.XmlEnum("IncreaseFlyingAndInvisibleUnitsDamage")]
		IncreaseFlyingAndInvisibleUnitsDamage,
		[System.Xml.Serialization.XmlEnum("DecreaseCardAndTowerSellPenalty")]
		DecreaseCardAndTowerSellPenalty,
		[System.Xml.Serialization.XmlEnum("DecreaseFuseAndEvolveCost")]
		DecreaseFuseAndEvolveCost,
		[System.Xml.Serialization.XmlEnum("IncreaseNextWaveBonusAndPrimeSpeed")]
		IncreaseNextWaveBonusAndPrimeSpeed,
		/// <summary>
		/// MAX also carries an XmlEnum name, so data may refer to it like any other talent.
		/// </summary>
		[System.Xml.Serialization.XmlEnum("MAX")]
		MAX,
	}

	/// <summary>
	/// None is zero and therefore the default for an unset talk type; MAX closes the list as a
	/// count.
	/// </summary>
	[System.Serializable]
	public enum TalkTypes
	{
		None,
		/// <summary>
		/// Слова от агресивного героя
		/// </summary>
		Aggresive,
		/// <summary>
		/// Слова от нейтрального героя
		/// </summary>
		Neutral,
		/// <summary>
		/// Слова от позитивного героя
		/// </summary>
		Positive,
		MAX,
	}

	/// <summary>
	/// Префабы, соответствующие различным подвидам тайлов
	/// </summary>
	public enum TilePrefabs
	{
		/// <summary>
		/// 1 на 1 
		/// </summary>
		Standard,
		/// <summary>
		/// 2 на 2
		/// </summary>
		Large,
		/// <summary>
		/// 0.5 на 0.5 
		/// </summary>
		Small,
	}

	/// <summary>
	/// Members have implicit values starting at Unknown = 0, so inserting one in the middle shifts
	/// every later value that may have been stored as a number.
	/// </summary>
	public enum TileTypes
	{
		Unknown,
		Terrain,
		Build,
		/// <summary>
		/// Клетка, через которую проходит путь.
		/// </summary>
		Path,
		Start,
		Finish,
		/// <summary>
		/// Клетка, на которую можно поставить башню, но не блокирует путь.<br>Коллизия не учитывается при расчёте пути.</br>
		/// Предназначена для маркировки занятых клеток.<br>В этих клетках нет баттл-объекта. Единственный смысл - сделать маркировку занятой клетки в канвасе.</br>
		/// </summary>
		Build_Pathable,
		Prime,
		Build_Pathable_Static,
		Random_Totem,
		Random_Rune,
		/// <summary>
		/// Непроходимое препятствие.
		/// </summary>
		Obstacle,
		Random_Rune_Pathable,
		Random_Totem_Build,
		Random_Totem_Obstacle,
		Random_Totem_Portal,
		Random_Start_Portal,
		MAX,
		// Editor colour keys of FieldTileMediator, above MAX so no map tile takes them.
		Tower_earth, Gray, Tower_wood, Tower_fire, Tower_bio, Tower_water, Tower_light, Tower_magma,
		Tower_sand, GateWay, Tower_ice, Tower_metal_ice, Tower_metal_sand,
	}

	/// <summary>
	/// Все доступные события UI Button'а для включения FX'а
	/// </summary>
	[System.Serializable]
	public enum UIFXEvents
	{
		OnEnable,
		OnDisable,
		OnClick,
		OnHover,
		OnAction,
	}
}
