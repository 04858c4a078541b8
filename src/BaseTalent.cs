/*
 * Applies player talents to game values in two ways. For tower and magic stat talents,
 * ApplayTalent writes a percentage bonus straight into the damage-over-time abilities of every
 * shooter card resource. That happens when BindToProfileTalents runs and again whenever a talent's
 * Level changes. lastTalentLevels records the level last applied per talent key, so an unchanged
 * level is not applied a second time. Every other use is read on demand: the query methods and the
 * ModFloatType overloads scan the current profile's talents with Level above zero and return their
 * modifiers or a parameter adjusted by them.
 */
using com.fenbenix.td.model;
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.resource;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;

public class BaseTalent
{
    /// <summary>
    /// Created lazily by Instance on first read; the constructor is protected, so outside code goes
    /// through Instance.
    /// </summary>
    static BaseTalent _instance = null;
    /// <summary>
    /// Level last written into shooter abilities, keyed by talent key. Stays null until the first
    /// BindToProfileTalents call, which seeds every key with 0.
    /// </summary>
    Dictionary<string, int> lastTalentLevels = null;

    protected BaseTalent() { }

    public static BaseTalent Instance
    {
        get
        {
            if (_instance == null)
                _instance = new BaseTalent();
            return _instance;
        }
    }

    /// <summary>
    /// Subscribes to each talent's PropertiesChanged and then applies the current levels. Because
    /// every record starts at 0, any talent already above level 0 counts as changed on the first
    /// call. On later calls the existing records are kept, so only talents whose level moved since
    /// they were last applied change the abilities.
    /// </summary>
    public void BindToProfileTalents(Profile profile) {
        if (lastTalentLevels == null) {
            lastTalentLevels = new Dictionary<string, int>(profile.Talents.Count);
            foreach (Talent talent in profile.Talents.Values) {
                lastTalentLevels.Add(talent.Key, 0);
                talent.PropertiesChanged += this.Talent_PropertiesChanged;
            }
        } else {
            // Это возможно только при использовании BindToProfileTalents нескольких Profile
            foreach (Talent talent in profile.Talents.Values) {
                talent.PropertiesChanged += this.Talent_PropertiesChanged;
            }
        }

        ApplayTalents(profile);
    }

    /// <summary>
    /// Reacts only when Level is among the changed properties and the talent raises all tower or
    /// all magic stats. The record is updated after applying, so a repeated event with the same
    /// level changes nothing.
    /// </summary>
    void Talent_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e) {
        if (e.Contains("Level")) {
            Talent talent = sender as Talent;
            if (talent.TalentSL.type == TalentsNameTypes.IncreaseAllTowerStat || talent.TalentSL.type == TalentsNameTypes.IncreaseAllMagicStat) {
                if (lastTalentLevels[talent.Key] != talent.Level) {
                    ApplayTalent(talent, true);
                    lastTalentLevels[talent.Key] = talent.Level;
                }
            }
        }
    }

    /// <summary>
    /// A talent whose level matches its record still goes through ApplayTalent with changed false,
    /// which only fills missing defaultAbilities entries and leaves healthReal alone. Example: at
    /// first bind a talent at level 1 differs from the seeded 0, so its bonus is added and 1 is
    /// recorded; a talent at level 0 matches, so only snapshots are taken.
    /// </summary>
    void ApplayTalents(Profile profile) {
        foreach (KeyValuePair<string, Talent> pair in profile.Talents) {
            if (lastTalentLevels[pair.Key] != pair.Value.Level) {
                ApplayTalent(pair.Value, true);
                lastTalentLevels[pair.Key] = pair.Value.Level;
            } else {
                ApplayTalent(pair.Value, false);
            }
        }
    }

    /// <summary>
    /// Called once per talent, across every card resource. The bonus is a percentage of the
    /// snapshot in defaultAbilities, not of the current value, so adding and then removing it
    /// returns to the start. For example, a base of 40 with talent abilities summing to 25 gives 40
    /// + 10 = 50, and going back gives 50 - 10 = 40.
    /// </summary>
    void ApplayTalent(Talent talent, bool changed) {
        // Every card resource is visited. Only shooter settings with a non-empty abilities array
        // are examined, and each non-null ability is tested against both talent cases below.
        foreach (KeyValuePair<Cards, CardResource> cardResourcePair in ResourceManager.Instance.CardResources) {
            AbilitySL ability = null;
            CardResource card = cardResourcePair.Value;
            if (card.ShooterSL != null && card.ShooterSL.setting != null)
                if (card.ShooterSL.setting.abilities != null && card.ShooterSL.setting.abilities.Length > 0) {
                    SettingSL shooterSettings = card.ShooterSL.setting;
                    for (int index = 0; index < shooterSettings.abilities.Length; ++index) {
                        ability = shooterSettings.abilities[index];
                        if (ability != null) {
                            // Tower case: the card must be a Tower, the ability a Dot, and the
                            // talent one that raises all tower stats.
                            if (card.CardSL.category == CardCategories.Tower && ability.settings.abilityType == AbilityTypes.Dot && talent.TalentSL.type == TalentsNameTypes.IncreaseAllTowerStat) {
                                AbilitySL[] talentPlayerAbility = talent.TalentSL.description[0].talentAbilities;//Бонус к башне
                                float allRealBonus = 0;

                                // The bonus is the sum of healthReal over the first description's
                                // talent abilities, read as a percentage. A null or empty list
                                // leaves the ability untouched and takes no snapshot.
                                if (talentPlayerAbility != null && talentPlayerAbility.Length > 0) {
                                    // Level 1 adds the bonus and any other level subtracts it.
                                    // Example: a snapshot of 80 with talent abilities of 5 and 5
                                    // gives a bonus of 10, so level 1 turns 80 into 88, and a
                                    // later change away from level 1 turns 88 back into 80.
                                    if (talent.Level == 1) {
                                        for (int i = 0; i < talentPlayerAbility.Length; i++) {
                                            allRealBonus += talentPlayerAbility[i].settings.healthReal;
                                        }

                                        // The snapshot is taken before the first boost, so it
                                        // holds the unboosted value. Each ability on this
                                        // shooter keeps its own entry.
                                        if (card.ShooterSL.setting.defaultAbilities == null) {
                                            card.ShooterSL.setting.defaultAbilities = new AbilitySL[shooterSettings.abilities.Length];
                                        }
                                        if (card.ShooterSL.setting.defaultAbilities[index] == null) {
                                            card.ShooterSL.setting.defaultAbilities[index] = new AbilitySL();
                                            card.ShooterSL.setting.defaultAbilities[index].settings.healthReal = card.ShooterSL.setting.abilities[index].settings.healthReal;
                                        }

                                        if(changed) ability.settings.healthReal = ability.settings.healthReal + (float)((card.ShooterSL.setting.defaultAbilities[index].settings.healthReal / 100f ) * allRealBonus);
                                    } else {
                                        for (int i = 0; i < talentPlayerAbility.Length; i++) {
                                            allRealBonus += talentPlayerAbility[i].settings.healthReal;
                                        }

                                        if (card.ShooterSL.setting.defaultAbilities == null) {
                                            card.ShooterSL.setting.defaultAbilities = new AbilitySL[shooterSettings.abilities.Length];
                                        }
                                        if (card.ShooterSL.setting.defaultAbilities[index] == null) {
                                            card.ShooterSL.setting.defaultAbilities[index] = new AbilitySL();
                                            card.ShooterSL.setting.defaultAbilities[index].settings.healthReal = card.ShooterSL.setting.abilities[index].settings.healthReal;
                                        }

                                        // With changed false the snapshot is still ensured above,
                                        // but healthReal stays as it is.
                                        if (changed) ability.settings.healthReal = ability.settings.healthReal - (float)((card.ShooterSL.setting.defaultAbilities[index].settings.healthReal / 100f) * allRealBonus);
                                    }
                                }
                            }

                            // Magic case: the same steps for Magic cards, Dot abilities and
                            // talents that raise all magic stats. This is a separate if from the
                            // tower case, so both checks run for every ability.
                            if (card.CardSL.category == CardCategories.Magic && ability.settings.abilityType == AbilityTypes.Dot && talent.TalentSL.type == TalentsNameTypes.IncreaseAllMagicStat) {
                                AbilitySL[] talentPlayerAbility = talent.TalentSL.description[0].talentAbilities;//Бонус к магии
                                float allRealBonus = 0;

                                if (talentPlayerAbility != null && talentPlayerAbility.Length > 0) {
                                    if (talent.Level == 1) {
                                        for (int i = 0; i < talentPlayerAbility.Length; i++) {
                                            allRealBonus += talentPlayerAbility[i].settings.healthReal;
                                        }

                                        if (card.ShooterSL.setting.defaultAbilities == null) {
                                            card.ShooterSL.setting.defaultAbilities = new AbilitySL[shooterSettings.abilities.Length];
                                        }
                                        if (card.ShooterSL.setting.defaultAbilities[index] == null) {
                                            card.ShooterSL.setting.defaultAbilities[index] = new AbilitySL();
                                            card.ShooterSL.setting.defaultAbilities[index].settings.healthReal = card.ShooterSL.setting.abilities[index].settings.healthReal;
                                        }

                                        if (changed) ability.settings.healthReal = ability.settings.healthReal + (float)((card.ShooterSL.setting.defaultAbilities[index].settings.healthReal / 100f) * allRealBonus);
                                    } else {
                                        for (int i = 0; i < talentPlayerAbility.Length; i++) {
                                            allRealBonus += talentPlayerAbility[i].settings.healthReal;
                                        }

                                        if (card.ShooterSL.setting.defaultAbilities == null) {
                                            card.ShooterSL.setting.defaultAbilities = new AbilitySL[shooterSettings.abilities.Length];
                                        }
                                        if (card.ShooterSL.setting.defaultAbilities[index] == null) {
                                            card.ShooterSL.setting.defaultAbilities[index] = new AbilitySL();
                                            card.ShooterSL.setting.defaultAbilities[index].settings.healthReal = card.ShooterSL.setting.abilities[index].settings.healthReal;
                                        }

                                        if (changed) ability.settings.healthReal = ability.settings.healthReal - (float)((card.ShooterSL.setting.defaultAbilities[index].settings.healthReal / 100f) * allRealBonus);
                                    }
                                }
                            }
                        }
                        
                    }
                }


        }
    }

    /// <summary>
    /// Returns the first field of description num's modifier, taken from the first talent of the
    /// given type with Level above zero in the dictionary's enumeration order. Returns the default
    /// value when no talent matches. num must be a valid description index.
    /// </summary>
    public ModifierField GetStaticModField(TalentsNameTypes staticTalentType, int num = 0) {
        return ProfileManager.Instance.Profile.Talents.Values//сюда входят сильные
                                                            .Where(t => t.TalentSL.type == staticTalentType && t.Level > 0)
                                                            .Select(t => t.TalentSL.description[num].modifier.fields[0]) //Выбрать модификатор
                                                            .FirstOrDefault();
    }

    /// <summary>
    /// Collects the first description's modifier from every talent of the given type with Level
    /// above zero. Returns an empty array when none match.
    /// </summary>
    public ModifierSL[] GetMultiTalentsModifirrSL(TalentsNameTypes staticTalentType) {
        return ProfileManager.Instance.Profile.Talents.Values//сюда входят сильные
                                                            .Where(t => t.TalentSL.type == staticTalentType && t.Level > 0)
                                                            .Select(t => t.TalentSL.description[0].modifier) //Выбрать модификатор
                                                            .ToArray();
    }

    /// <summary>
    /// Like GetStaticModField, but returns the whole modifier of description num instead of its
    /// first field.
    /// </summary>
    public ModifierSL GetTalentModifierSL(TalentsNameTypes staticTalentType, int num = 0) {
        return ProfileManager.Instance.Profile.Talents.Values//сюда входят сильные
                                                            .Where(t => t.TalentSL.type == staticTalentType && t.Level > 0)
                                                            .Select(t => t.TalentSL.description[num].modifier) //Выбрать модификатор
                                                            .FirstOrDefault();
    }

    public ModifierSL[] getAllModificationTalentByEntity(GameEntity ge) {
        ModifierSL[] ret = new ModifierSL[0];

        bool have_modification = true;
        if (!have_modification) {
            return ret;
        }
        return null;
    }

    /// <summary>
    /// Keeps talents above level 0 whose gameEntityTypes contains entityType. It then flattens the
    /// modifiers of all their descriptions, not just the first, into one array.
    /// </summary>
    public ModifierSL[] GetAllModificationTalentByEntityByName(string entityType, string entityName = null) {
       return ProfileManager.Instance.Profile.Talents.Values
                                                     .Where(t => t.Level > 0 && t.TalentSL.gameEntityTypes != null && t.TalentSL.gameEntityTypes.Contains(entityType))
                                                     .SelectMany(t => t.TalentSL.description)
                                                     .Select(desc => desc.modifier)
                                                     .ToArray();
    }

    /// <summary>
    /// For each talent of the given type above level 0, takes the first talent ability of every
    /// description, so each description needs at least one.
    /// </summary>
    public AbilitySL[] GetAllModificationTalentByAbility(TalentsNameTypes talentType) {
        return ProfileManager.Instance.Profile.Talents.Values//сюда входят сильные
                                                            .Where(t => t.Level > 0 && t.TalentSL.type == talentType)
                                                            .SelectMany(t => t.TalentSL.description)
                                                            .Select(desc => desc.talentAbilities[0])
                                                            .ToArray();
    }

    /// <summary>
    /// Folds each matching talent into param one after another, so the percentage steps compound.
    /// Example: param 200 with two matching discount talents of 10 gives 200 - 20 = 180, then 180 -
    /// 18 = 162. A type that no branch lists returns param unchanged.
    /// </summary>
    public float ModFloatType(float param, TalentsNameTypes staticTalentType, int num = 0) {
        
        foreach (var talent in ProfileManager.Instance.Profile.Talents.Values) {//сюда входят сильные
            if (talent.TalentSL.type == staticTalentType && talent.Level > 0) {
                // These two types read description num; the groups below always read the first
                // description.
                if (staticTalentType == TalentsNameTypes.DecreaseCardAndTowerSellPenalty || staticTalentType == TalentsNameTypes.DecreaseFuseAndEvolveCost) {
                    param -= (param / 100) * talent.TalentSL.description[num].modifier.fields[0].modValue;
                    continue;
                }
                if (staticTalentType == TalentsNameTypes.DecreaseTowerSoldPenalty ||
                    staticTalentType == TalentsNameTypes.DecreaseFuseCost ||
                    staticTalentType == TalentsNameTypes.DecreaseEvolveCost || staticTalentType == TalentsNameTypes.DecreaseCardSellPenalty) {
                    param -= (param / 100) * talent.TalentSL.description[0].modifier.fields[0].modValue;
                    continue;
                }
                if (staticTalentType == TalentsNameTypes.IncreaseExpBonus ||
                    staticTalentType == TalentsNameTypes.IncreaseSilverBonus ||
                    staticTalentType == TalentsNameTypes.DecreaseMagicCooldown ||
                    staticTalentType == TalentsNameTypes.DecreaseTowerPrice) {
                    param += (param / 100) * talent.TalentSL.description[0].modifier.fields[0].modValue;
                    continue;
                }
                if (staticTalentType == TalentsNameTypes.ChangeCardLimit) {
                    // Flat step: modValue is added as it is, not as a percentage.
                    param += talent.TalentSL.description[0].modifier.fields[0].modValue;
                    continue;
                }
                if (staticTalentType == TalentsNameTypes.IncreaseNextWaveBonusMoney ||
                    staticTalentType == TalentsNameTypes.IncreaseNextWaveBonusAndPrimeSpeed) {
                    // A real value replaces param outright, so with several matching talents the
                    // last one enumerated wins. A percent value is added on top of param, and any
                    // other value type leaves param as it is.
                    if (talent.TalentSL.description[num].modifier.fields[0].valueType.type == ModifierValueTypes.isRealValue) {
                        //параметры соответствуют времени и абсолютным значениям
                        param = talent.TalentSL.description[num].modifier.fields[0].modValue;
                    }
                    else if (talent.TalentSL.description[num].modifier.fields[0].valueType.type == ModifierValueTypes.isPercent) {
                        //параметры соответствуют целым и дробнам числам типа float
                        param += (param / 100) * talent.TalentSL.description[num].modifier.fields[0].modValue;
                    }
                    continue;
                }

            }
        }
        

        return param;
    }

    /// <summary>
    /// Unlike the overload above, this one sums the modValues of all matching talents first and
    /// applies them once, so they add up rather than compound. Example: param 100 with fields of 10
    /// and 15 for the requested field type gives 100 + 25 = 125. Only the two all-stat talent types
    /// contribute, each through the first field of its first description; any other type returns
    /// param unchanged.
    /// </summary>
    public float ModFloatType(float param, TalentsNameTypes staticTalentType, ModifierFieldTypes mft) {

        float modifier = 0;
        foreach (var talent in ProfileManager.Instance.Profile.Talents.Values) {
            if (talent.Level > 0 && talent.TalentSL.type == staticTalentType) {

                if (staticTalentType == TalentsNameTypes.IncreaseAllTowerStat || staticTalentType == TalentsNameTypes.IncreaseAllMagicStat) {
                    if (talent.TalentSL.description[0].modifier.fields[0].modType == mft) {
                        modifier += talent.TalentSL.description[0].modifier.fields[0].modValue;
                    }
                }
            }
        }
        param += (param / 100) * modifier;
        return param;
    }

    /// <summary>
    /// Same additive scheme as the overload above. It reads healthReal of the first description's
    /// first talent ability when that ability's type equals at.
    /// </summary>
    public float AbilityFloatType(float param, TalentsNameTypes staticTalentType, AbilityTypes at) {
        float modifier = 0;
        foreach (var talent in ProfileManager.Instance.Profile.Talents.Values) {
            if (talent.Level > 0 && talent.TalentSL.type == staticTalentType) {
                if (staticTalentType == TalentsNameTypes.IncreaseAllTowerStat || staticTalentType == TalentsNameTypes.IncreaseAllMagicStat) {
                    if (talent.TalentSL.description[0].talentAbilities[0].settings.abilityType == at) {
                        modifier += talent.TalentSL.description[0].talentAbilities[0].settings.healthReal;
                    }
                }
            }
        }
        param += (param / 100) * modifier;
        return param;
    }
}
