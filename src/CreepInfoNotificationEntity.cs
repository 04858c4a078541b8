/*
 * Fills a talk notification with details about one creep type. Awake finds the optional wave icon
 * and stat labels under info by name, and initialization picks the creep type. The overridden
 * setters borrow a pooled enemy of that type to read its localized title, description and stats,
 * then release it straight back to the WavesManager pool.
 */
using UnityEngine;

public class CreepInfoNotificationEntity : TalkNotificationEntity
{
	private GameEntitiesSL _enemiesSL;
	private UISprite _creepWaveIcon;
	private UILabel _creepHealthTF;
	private UILabel _creepSpeedTF;
	private UILabel _creepCostTF;

	private string enemyType;
	
	public CreepInfoNotificationEntity()
	{
	}

	public override void Awake()
	{
		base.Awake();
		_enemiesSL = ResourceManager.Instance.Creeps;

		Transform tmpTransform = SearchForGameObject(info.transform, "CreepWaveIcon");
		if (null != tmpTransform)
			_creepWaveIcon = tmpTransform.GetComponent<UISprite>();

		tmpTransform = SearchForGameObject(info.transform, "CreepHealthTF");
		if (null != tmpTransform)
			_creepHealthTF = tmpTransform.GetComponent<UILabel>();

		tmpTransform = SearchForGameObject(info.transform, "CreepSpeedTF");
		if (null != tmpTransform)
			_creepSpeedTF = tmpTransform.GetComponent<UILabel>();

		tmpTransform = SearchForGameObject(info.transform, "CreepCostTF");
		if (null != tmpTransform)
			_creepCostTF = tmpTransform.GetComponent<UILabel>();
	}

	///<summary>
	///	Инициализация
	///</summary>
	override public void InitializeWithNotificationSL(NotificationSL settings)
	{
		if (settings == null) return;
		_setting = (TalkSL)settings;

		// Falls back to "n_small_creep" only when entityType is null; an empty string is kept, and
		// the text and name lookups then skip the enemy.
		enemyType = settings.entityType == null ? "n_small_creep" : settings.entityType;

		base.InitializeWithNotificationSL(settings);
	}

	protected override void SetCharacterIcon(string icon)
	{
		// Without a WavesManager the character icon is hidden; otherwise the wave icon takes the
		// creep's defaultIcon from the Creeps settings, and the character icon sprite is named
		// after the creep type itself.
		if (null == WavesManager.Instance)
			_characterIcon.enabled = false;
		else
		{
			if (null != _creepWaveIcon)
			{
				_creepWaveIcon.enabled = true;
				_creepWaveIcon.spriteName = _enemiesSL.GetEntityWithName(enemyType).defaultIcon;
			}

			_characterIcon.enabled = true;
			_characterIcon.spriteName = enemyType;
		}
	}

	protected override void SetText(string text)
	{
		base.SetText(text);

		if (WavesManager.Instance != null && !string.IsNullOrEmpty(enemyType))
		{
			// The pool is searched for an enemy whose creepType matches; it is used only to read
			// its entitySL and is handed back with ReleaseObject.
			var enemy = WavesManager.Instance.EnemyPool.GetFreeObject(delegate(BaseEnemyEntity e) {
				return e.creepType == enemyType;
			}, enemyType);

			if (null != enemy)
			{
				// The description text only decides whether the base text is replaced; the shown
				// text comes from descriptionLocKey through Localization.
				if (null != _text && !string.IsNullOrEmpty(enemy.entitySL.description))
					_text.text = Localization.instance.Get(enemy.entitySL.descriptionLocKey);

				WavesManager.Instance.EnemyPool.ReleaseObject(enemy);
			}
		}
	}

	protected override void SetIcon(string icon)
	{
	}

	protected override void SetCharacterName(string text)
	{
		if (!string.IsNullOrEmpty(enemyType))
		{
			var enemy = WavesManager.Instance.EnemyPool.GetFreeObject(delegate(BaseEnemyEntity e) {
				return e.creepType == enemyType;
			}, enemyType);

			if (null != enemy)
			{
				if (!string.IsNullOrEmpty(enemy.entitySL.title))
					_characterName.text = Localization.instance.Get(enemy.entitySL.titleLocKey);

				if (null != _creepHealthTF && enemy.entitySL.setting != null && enemy.entitySL.setting.modifier != null)
				{
					// Health is rounded to an integer for display, so a modifier value of 120.6
					// shows as 121.
					float val = enemy.entitySL.setting.modifier.GetValueByType(com.fenbenix.td.core.ModifierFieldTypes.Health);
					_creepHealthTF.text = Mathf.RoundToInt(val).ToString();
				}

				if (null != _creepSpeedTF && enemy.entitySL.properties != null && !string.IsNullOrEmpty(enemy.entitySL.properties.speed))
					_creepSpeedTF.text = Localization.instance.Get(enemy.entitySL.properties.speed);

				if (null != _creepCostTF)
					_creepCostTF.text = enemy.modifierComponent.currentModifier.GetFieldByType(com.fenbenix.td.core.ModifierFieldTypes.Gold).modValue.ToString();

				WavesManager.Instance.EnemyPool.ReleaseObject(enemy);
			}
		}
	}
}
