/*
 * Drives an on-screen gamepad hint bar in which each known button has a row (label plus icon)
 * wired in the inspector and indexed by button in Awake. Callers build a button-to-text map,
 * either from one of the static screen presets or by converting a ControllerButtons map through
 * ConverConfig. They pass that map to SetInfo, which shows only the listed rows, hides labels
 * whose text is empty and relayouts the table. The table orders its children through SortTable,
 * which follows the key order of the map last given to SetInfo, so SetInfo must run before the
 * table sorts. ChangeInfo edits one label in place, and Hide turns the whole bar off.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamePadHelpController : MonoBehaviour
{
	/// <summary>
	/// Layout container whose children are the button rows; SetInfo and Hide switch it on and off,
	/// and the reposition paths relayout it.
	/// </summary>
	public UITable _table;

	/// <summary>
	/// Centring helper for the row set; SetInfo only raises its repositionNow flag, while
	/// ChangeInfo and Reposition call Recenter directly.
	/// </summary>
	public UI_CenterChildren _sortedTable;

	public GameObject _background;

	/// <summary>
	/// One row per button, all assigned in the inspector. Awake stores each of them in buttonList,
	/// and SetInfo dereferences every entry, so none may be left unassigned.
	/// </summary>
	public GamePadTableItem A;

	public GamePadTableItem B;

	public GamePadTableItem Y;

	public GamePadTableItem X;

	public GamePadTableItem START;

	public GamePadTableItem BACK;

	public GamePadTableItem D_PAD_LEFT;

	public GamePadTableItem D_PAD_RIGHT;

	public GamePadTableItem D_PAD_UP;

	public GamePadTableItem D_PAD_DOWN;

	public GamePadTableItem D_PAD_DOWN_UP;

	public GamePadTableItem BUMPER_LEFT;

	public GamePadTableItem BUMPER_RIGHT;

	public GamePadTableItem LEFT_STICK;

	public GamePadTableItem RIGHT_STICK;

	public GamePadTableItem STICK_LEFT_RIGHT;

	public GamePadTableItem SOUND_BUTTON;

	public GamePadTableItem HOME_BUTTON;

	public GamePadTableItem LEFT_TRIGER;

	public GamePadTableItem RIGHT_TRIGER;

	/// <summary>
	/// Set to false by Hide; no other method in this class writes it.
	/// </summary>
	public bool isShowing;

	/// <summary>
	/// Maps each GamePadButtons value to its row. It is filled once in Awake, so lookups made
	/// before Awake find nothing.
	/// </summary>
	public Dictionary<GamePadButtons, GamePadTableItem> buttonList = new Dictionary<GamePadButtons, GamePadTableItem>();

	/// <summary>
	/// The map passed to the latest SetInfo, kept by reference rather than copied. SortTable reads
	/// its key order, so a caller that mutates that dictionary afterwards changes the next sort.
	/// </summary>
	private Dictionary<GamePadButtons, string> _currentConfig;

	/// <summary>
	/// The map that was shown before the latest SetInfo, or null on the first call and right after
	/// Hide. Because Hide leaves _currentConfig in place, the first SetInfo after Hide sets this to
	/// the map shown before hiding.
	/// </summary>
	public Dictionary<GamePadButtons, string> _prevConfig;

	/// <summary>
	/// Static lookup from ControllerButtons to GamePadButtons, built on the first ConverConfig call
	/// and shared by all instances.
	/// </summary>
	private static Dictionary<ControllerButtons, GamePadButtons> _convertDict;

	/// <summary>
	/// Registers the twenty rows. Dictionary.Add throws on a repeated key, so each GamePadButtons
	/// value may appear only once in this list.
	/// </summary>
	public void Awake()
	{
		buttonList.Add(GamePadButtons.A, A);
		buttonList.Add(GamePadButtons.B, B);
		buttonList.Add(GamePadButtons.Y, Y);
		buttonList.Add(GamePadButtons.X, X);
		buttonList.Add(GamePadButtons.START, START);
		buttonList.Add(GamePadButtons.BACK, BACK);
		buttonList.Add(GamePadButtons.DPAD_LEFT, D_PAD_LEFT);
		buttonList.Add(GamePadButtons.DPAD_RIGHT, D_PAD_RIGHT);
		buttonList.Add(GamePadButtons.DPAD_UP, D_PAD_UP);
		buttonList.Add(GamePadButtons.DPAD_DOWN, D_PAD_DOWN);
		buttonList.Add(GamePadButtons.DPAD_UP_DOWN, D_PAD_DOWN_UP);
		buttonList.Add(GamePadButtons.BUMPER_LEFT, BUMPER_LEFT);
		buttonList.Add(GamePadButtons.BUMPER_RIGHT, BUMPER_RIGHT);
		buttonList.Add(GamePadButtons.LEFT_STICK, LEFT_STICK);
		buttonList.Add(GamePadButtons.RIGHT_STICK, RIGHT_STICK);
		buttonList.Add(GamePadButtons.SOUND_BUTTON, SOUND_BUTTON);
		buttonList.Add(GamePadButtons.HOME_BUTTON, HOME_BUTTON);
		buttonList.Add(GamePadButtons.STICK_LEFT_RIGHT, STICK_LEFT_RIGHT);
		buttonList.Add(GamePadButtons.LEFT_TRIGER, LEFT_TRIGER);
		buttonList.Add(GamePadButtons.RIGHT_TRIGER, RIGHT_TRIGER);
		// Installs SortTable as the table's sortTable delegate, so row order follows the current
		// config rather than anything the list held before.
		_table.sortTable = SortTable;
	}

	/// <summary>
	/// Discards whatever the list held and refills that same list with the transforms of the rows
	/// named by _currentConfig, in that dictionary's enumeration order. Rows not in the config are
	/// left out. It throws if SetInfo has not run yet (null config) or if the config names a button
	/// that has no row.
	/// </summary>
	private List<Transform> SortTable(List<Transform> list)
	{
		list.Clear();
		foreach (GamePadButtons key in _currentConfig.Keys)
		{
			list.Add(buttonList[key].transform);
		}
		return list;
	}

	/// <summary>
	/// Converts a ControllerButtons map into a GamePadButtons map. Only the twelve buttons in
	/// _convertDict carry over, and any other key is dropped without error. The lookup is
	/// one-to-one, so the indexer assignment never overwrites an entry. The config must not be
	/// null.
	/// </summary>
	public static Dictionary<GamePadButtons, string> ConverConfig(Dictionary<ControllerButtons, string> config)
	{
		if (_convertDict == null)
		{
			_convertDict = new Dictionary<ControllerButtons, GamePadButtons>();
			_convertDict.Add(ControllerButtons.BUTA, GamePadButtons.A);
			_convertDict.Add(ControllerButtons.BUTB, GamePadButtons.B);
			_convertDict.Add(ControllerButtons.BUTY, GamePadButtons.Y);
			_convertDict.Add(ControllerButtons.BUTX, GamePadButtons.X);
			_convertDict.Add(ControllerButtons.PAUSE, GamePadButtons.START);
			_convertDict.Add(ControllerButtons.BACK, GamePadButtons.BACK);
			_convertDict.Add(ControllerButtons.LEFT, GamePadButtons.DPAD_LEFT);
			_convertDict.Add(ControllerButtons.RIGHT, GamePadButtons.DPAD_RIGHT);
			_convertDict.Add(ControllerButtons.UP, GamePadButtons.DPAD_UP);
			_convertDict.Add(ControllerButtons.DOWN, GamePadButtons.DPAD_DOWN);
			_convertDict.Add(ControllerButtons.BUMPER_LEFT, GamePadButtons.BUMPER_LEFT);
			_convertDict.Add(ControllerButtons.BUMPER_RIGHT, GamePadButtons.BUMPER_RIGHT);
		}
		// A new map is built on each call, so the caller owns the result.
		Dictionary<GamePadButtons, string> dictionary = new Dictionary<GamePadButtons, string>();
		foreach (KeyValuePair<ControllerButtons, string> item in config)
		{
			GamePadButtons value;
			if (_convertDict.TryGetValue(item.Key, out value))
			{
				dictionary[value] = item.Value;
			}
		}
		// Up and down with identical text collapse into one DPAD_UP_DOWN row. Example: {UP:"Move",
		// DOWN:"Move", BUTA:"Ok"} becomes {A:"Ok", DPAD_UP_DOWN:"Move"}. If the two texts differ,
		// both rows stay and no combined row is added.
		if (dictionary.ContainsKey(GamePadButtons.DPAD_UP) && dictionary.ContainsKey(GamePadButtons.DPAD_DOWN) && dictionary[GamePadButtons.DPAD_UP] == dictionary[GamePadButtons.DPAD_DOWN])
		{
			dictionary[GamePadButtons.DPAD_UP_DOWN] = dictionary[GamePadButtons.DPAD_UP];
			dictionary.Remove(GamePadButtons.DPAD_UP);
			dictionary.Remove(GamePadButtons.DPAD_DOWN);
		}
		return dictionary;
	}

	/// <summary>
	/// Shows the hint bar for a GamePadButtons map. Rows for buttons in the map are turned on and
	/// all others off; a null or empty text hides only the label, so the icon row stays visible. A
	/// button in the map with no row is skipped here but makes SortTable throw.
	/// </summary>
	public void SetInfo(Dictionary<GamePadButtons, string> config)
	{
		// While a tutorial is shown, the message box camera offset is reset before the bar
		// appears.
		if (TutorialManager.Instance != null && TutorialManager.Instance.isShown)
		{
			MessageBoxManager.Instance.ResetCameraOffset();
		}
		// The old map must be saved before _currentConfig is replaced, or _prevConfig would end up
		// holding the new map.
		_prevConfig = _currentConfig;
		_currentConfig = config;
		_table.gameObject.SetActive(true);
		_background.gameObject.SetActive(true);
		foreach (GamePadButtons key in buttonList.Keys)
		{
			if (config.ContainsKey(key))
			{
				buttonList[key].gameObject.SetActive(true);
				if (string.IsNullOrEmpty(config[key]))
				{
					buttonList[key].label.gameObject.SetActive(false);
					continue;
				}
				buttonList[key].label.gameObject.SetActive(true);
				buttonList[key].label.text = config[key];
			}
			else
			{
				buttonList[key].gameObject.SetActive(false);
			}
		}
		// The relayout runs after the visibility loop, so it works on the final set of active
		// rows.
		if (_table != null)
		{
			_table.Reposition();
		}
		if (_sortedTable != null)
		{
			// Only the flag is raised here, whereas ChangeInfo and Reposition call Recenter
			// immediately.
			_sortedTable.repositionNow = true;
		}
	}

	/// <summary>
	/// Replaces one row's text without changing visibility, so a row hidden by SetInfo, or one
	/// whose label was hidden for empty text, stays hidden. An unknown button is ignored, but the
	/// relayout still runs whenever both table references are set.
	/// </summary>
	public void ChangeInfo(GamePadButtons button, string text)
	{
		if (buttonList.ContainsKey(button))
		{
			GamePadTableItem gamePadTableItem = buttonList[button];
			gamePadTableItem.label.text = text;
		}
		if (_table != null && _sortedTable != null)
		{
			_table.Reposition();
			_sortedTable.Recenter();
		}
	}

	/// <summary>
	/// Overload that translates ControllerButtons keys through ConverConfig, so unmapped keys
	/// vanish and matching up/down texts merge before display.
	/// </summary>
	public void SetInfo(Dictionary<ControllerButtons, string> config)
	{
		SetInfo(ConverConfig(config));
	}

	/// <summary>
	/// Switches off the table and background but leaves each row's own active state and
	/// _currentConfig unchanged; the next SetInfo resets the rows.
	/// </summary>
	public void Hide()
	{
		_prevConfig = null;
		isShowing = false;
		_table.gameObject.SetActive(false);
		_background.gameObject.SetActive(false);
	}

	/// <summary>
	/// Relayouts and recenters with no null checks, so both _table and _sortedTable must be
	/// assigned.
	/// </summary>
	public void Reposition()
	{
		_table.Reposition();
		_sortedTable.Recenter();
	}

	/// <summary>
	/// Each preset returns a new dictionary, so callers may edit it without affecting later calls.
	/// The texts here are literal strings rather than localization keys, so they display as
	/// written.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigGlobalMap()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.BACK,
				"Main Menu"
			},
			{
				GamePadButtons.LEFT_STICK,
				"Level Select"
			},
			{
				GamePadButtons.A,
				"Start Level"
			},
			{
				GamePadButtons.X,
				"Collection"
			},
			{
				GamePadButtons.Y,
				"Store"
			},
			{
				GamePadButtons.B,
				"Talents"
			}
		};
	}

	/// <summary>
	/// Presets that call Localization.instance.Get need that instance to exist. The empty texts
	/// here show the d-pad and left-bumper rows as icons without captions.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfignEncyclopedia()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.DPAD_LEFT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_RIGHT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_UP_DOWN,
				string.Empty
			},
			{
				GamePadButtons.LEFT_STICK,
				Localization.instance.Get("#PAD_ITEMS_NAVIGATE")
			},
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#PAD_BACK_TO_MENU")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigLeaderboard()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				"Test"
			},
			{
				GamePadButtons.B,
				"Press B"
			}
		};
	}

	/// <summary>
	/// Same entries as GetConfigScore, but the two are built separately, so editing one leaves the
	/// other unchanged.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigAchievements()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.DPAD_LEFT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_RIGHT,
				string.Empty
			},
			{
				GamePadButtons.STICK_LEFT_RIGHT,
				Localization.instance.Get("#PAD_SCROLL_LEFT_RIGHT")
			},
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#PAD_BACK_TO_MENU")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigScore()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.DPAD_LEFT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_RIGHT,
				string.Empty
			},
			{
				GamePadButtons.STICK_LEFT_RIGHT,
				Localization.instance.Get("#PAD_SCROLL_LEFT_RIGHT")
			},
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#PAD_BACK_TO_MENU")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigMessageBox()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				"OK"
			},
			{
				GamePadButtons.B,
				"Cancel"
			}
		};
	}

	/// <summary>
	/// A gets empty text, so only its icon shows, while B carries the caption.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigMessageBoxCenterButton()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				string.Empty
			},
			{
				GamePadButtons.B,
				"ok"
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigCollection()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.RIGHT_STICK,
				Localization.instance.Get("#PAD_CHANGE_SORT")
			},
			{
				GamePadButtons.LEFT_STICK,
				Localization.instance.Get("#PAD_NAVIGATE")
			},
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_EQUIP_CARD")
			},
			{
				GamePadButtons.Y,
				Localization.instance.Get("#PAD_CARD_INFO_UPGRADE")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#PAD_BACK")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigCardInfoscreen()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.X,
				"Sell"
			},
			{
				GamePadButtons.A,
				"Press B"
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigFuse()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.X,
				Localization.instance.Get("#PAD_CHOOSE_CARD_FUSE")
			},
			{
				GamePadButtons.Y,
				Localization.instance.Get("#PAD_CHOOSE_FEEDERS")
			},
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_SPLIT")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#GAMEPAD_UIHELPER_BACK")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigCombatHelp()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				string.Empty
			},
			{
				GamePadButtons.Y,
				"Open Help Screen"
			},
			{
				GamePadButtons.B,
				"Close"
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfigEvolve()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.X,
				Localization.instance.Get("#PAD_CHOOSE_CARD_EVOL")
			},
			{
				GamePadButtons.Y,
				Localization.instance.Get("#PAD_CHOOSE_FEEDERS")
			},
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_SPLIT")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#GAMEPAD_UIHELPER_BACK")
			}
		};
	}

	/// <summary>
	/// Built with Add so that the Y entry can be conditional: card info is offered only when no
	/// tutorial is shown. TutorialManager.Instance is read without the null check SetInfo uses, so
	/// it must exist when this runs.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigSelectingCards()
	{
		Dictionary<GamePadButtons, string> dictionary = new Dictionary<GamePadButtons, string>();
		dictionary.Add(GamePadButtons.RIGHT_STICK, Localization.instance.Get("#PAD_CHANGE_SORT"));
		dictionary.Add(GamePadButtons.LEFT_STICK, Localization.instance.Get("#PAD_ITEMS_NAVIGATE"));
		dictionary.Add(GamePadButtons.B, Localization.instance.Get("#Cancel"));
		dictionary.Add(GamePadButtons.X, Localization.instance.Get("#PAD_SELECT_CARD"));
		dictionary.Add(GamePadButtons.A, Localization.instance.Get("#PAD_ACCEPT_CARD"));
		if (!TutorialManager.Instance.isShown)
		{
			dictionary.Add(GamePadButtons.Y, Localization.instance.Get("#PAD_CARD_INFO"));
		}
		return dictionary;
	}

	public static Dictionary<GamePadButtons, string> GetConfigTalens()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_BUY_TALENT")
			},
			{
				GamePadButtons.LEFT_STICK,
				Localization.instance.Get("#PAD_SELECT_TALENT")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#PAD_BACK")
			}
		};
	}

	/// <summary>
	/// DPAD_UP_DOWN and DPAD_LEFT carry a literal comma rather than empty text, so their labels
	/// stay visible.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigStore()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_BUY_CARD")
			},
			{
				GamePadButtons.DPAD_UP_DOWN,
				","
			},
			{
				GamePadButtons.DPAD_LEFT,
				","
			},
			{
				GamePadButtons.DPAD_RIGHT,
				Localization.instance.Get("#PAD_SELECT_CARD")
			},
			{
				GamePadButtons.Y,
				Localization.instance.Get("#PAD_CARD_INFO")
			},
			{
				GamePadButtons.BUMPER_LEFT,
				string.Empty
			},
			{
				GamePadButtons.BUMPER_RIGHT,
				Localization.instance.Get("#PAD_SWITCH_TABS")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#PAD_BACK")
			}
		};
	}

	/// <summary>
	/// BUMPER_RIGHT is added only when Platforms.platform is Android; on other platforms the map
	/// has five rows.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigLevelStartScreen()
	{
		Dictionary<GamePadButtons, string> dictionary = new Dictionary<GamePadButtons, string>();
		dictionary.Add(GamePadButtons.A, Localization.instance.Get("#PAD_START_LEVEL"));
		dictionary.Add(GamePadButtons.Y, Localization.instance.Get("#PAD_OPEN_LEADERBOARD"));
		dictionary.Add(GamePadButtons.STICK_LEFT_RIGHT, Localization.instance.Get("#PAD_CHANGE_LEVEL"));
		dictionary.Add(GamePadButtons.X, Localization.instance.Get("#PAD_SHOW_LEVEL_ACHIEVES"));
		dictionary.Add(GamePadButtons.BUMPER_LEFT, Localization.instance.Get("#PAD_SHOW_ENEMY"));
		if (Platforms.platform == Platform.Android)
		{
			dictionary.Add(GamePadButtons.BUMPER_RIGHT, Localization.instance.Get("#PAD_SHOW_GAME_ACHIEVES"));
		}
		return dictionary;
	}

	public static Dictionary<GamePadButtons, string> GetConfigArenaMiniGame()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.DPAD_LEFT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_RIGHT,
				Localization.instance.Get("#PAD_SELECT_CARD")
			},
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_ACCEPT_CARD")
			}
		};
	}

	/// <summary>
	/// The only preset that uses the right trigger row.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigArenaByReal()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				"Buy for stars"
			},
			{
				GamePadButtons.RIGHT_TRIGER,
				"Buy"
			}
		};
	}

	/// <summary>
	/// BUMPER_LEFT is skipped when AndroidUtils.IsTvMode() returns true, which gives four rows
	/// instead of five.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigWinanel()
	{
		Dictionary<GamePadButtons, string> dictionary = new Dictionary<GamePadButtons, string>();
		dictionary.Add(GamePadButtons.A, string.Empty);
		dictionary.Add(GamePadButtons.B, Localization.instance.Get("#GAMEPAD_UIHELPER_WIN_PANEL_CONT"));
		dictionary.Add(GamePadButtons.Y, Localization.instance.Get("#RESTART_SESSION_TITLE"));
		if (!AndroidUtils.IsTvMode())
		{
			dictionary.Add(GamePadButtons.BUMPER_LEFT, Localization.instance.Get("#PAD_SHARE"));
		}
		dictionary.Add(GamePadButtons.BUMPER_RIGHT, Localization.instance.Get("#PAD_SHOW_LEVEL_ACHIEVES"));
		return dictionary;
	}

	public static Dictionary<GamePadButtons, string> GetConfigDefeat()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.X,
				Localization.instance.Get("#RESTART_SESSION_TITLE")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#GAMEPAD_UIHELPER_WIN_PANEL_CONT")
			}
		};
	}

	/// <summary>
	/// Only A and STICK_LEFT_RIGHT have captions; the d-pad and left-stick rows show as bare icons.
	/// </summary>
	public static Dictionary<GamePadButtons, string> getConfigMainMenu()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_BUTTON_SELLECT")
			},
			{
				GamePadButtons.DPAD_LEFT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_RIGHT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_UP_DOWN,
				string.Empty
			},
			{
				GamePadButtons.LEFT_STICK,
				string.Empty
			},
			{
				GamePadButtons.STICK_LEFT_RIGHT,
				Localization.instance.Get("#PAD_NAVIGATE")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> getConfigCollectionEquep()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.DPAD_LEFT,
				string.Empty
			},
			{
				GamePadButtons.DPAD_RIGHT,
				Localization.instance.Get("#PAD_SELECT_SLOT")
			},
			{
				GamePadButtons.A,
				Localization.instance.Get("#PAD_COLLECTION_EQUIP")
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#Cancel")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> getConfigCredits()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				string.Empty
			},
			{
				GamePadButtons.B,
				Localization.instance.Get("#Cancel")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> getConfigDailyBonusManager()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.instance.Get("#GAMEPAD_UIHELPER_WIN_PANEL_CONT")
			}
		};
	}

	/// <summary>
	/// Uses the static Localization.Localize, like the presets after it, instead of
	/// Localization.instance.Get.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetConfigRateMe()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.Localize("#RATE_BUTTON1")
			},
			{
				GamePadButtons.X,
				Localization.Localize("#RATE_BUTTON2")
			},
			{
				GamePadButtons.B,
				Localization.Localize("#RATE_BUTTON3")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetConfirm()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.Localize("#ACCEPT")
			},
			{
				GamePadButtons.B,
				Localization.Localize("#Cancel")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetContinue()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.A,
				Localization.Localize("#GAMEPAD_UIHELPER_WIN_PANEL_CONT")
			}
		};
	}

	public static Dictionary<GamePadButtons, string> GetCastSpell()
	{
		return new Dictionary<GamePadButtons, string>
		{
			{
				GamePadButtons.X,
				"Cast Spell"
			}
		};
	}

	/// <summary>
	/// There are three outcomes. Logged in and liked gives only A. Not logged in gives X with
	/// #LOGIN_LABEL plus B. Logged in but not liked gives X with #FB_LIKE_REWARD_CAPTION plus B.
	/// Example: (true, false) yields {X, B}.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetFBContextOffer(bool loggedIn, bool liked)
	{
		Dictionary<GamePadButtons, string> dictionary = new Dictionary<GamePadButtons, string>();
		if (loggedIn && liked)
		{
			dictionary.Add(GamePadButtons.A, Localization.Localize("#PAD_COLLECT"));
			return dictionary;
		}
		dictionary.Add(GamePadButtons.X, (!loggedIn) ? Localization.Localize("#LOGIN_LABEL") : Localization.Localize("#FB_LIKE_REWARD_CAPTION"));
		dictionary.Add(GamePadButtons.B, Localization.Localize("#Cancel"));
		return dictionary;
	}

	/// <summary>
	/// Y and B always appear; X is added when canSell is true and A when canUpgrade is true.
	/// Example: canUpgrade false and canSell true yields X, Y and B, so the A row stays hidden.
	/// </summary>
	public static Dictionary<GamePadButtons, string> GetTowerInfo(bool canUpgrade, bool canSell)
	{
		Dictionary<GamePadButtons, string> dictionary = new Dictionary<GamePadButtons, string>();
		if (canSell)
		{
			dictionary.Add(GamePadButtons.X, Localization.Localize("#GAMEPAD_UIHELPER_CARD_INFO_SELL"));
		}
		if (canUpgrade)
		{
			dictionary.Add(GamePadButtons.A, Localization.Localize("#PAD_UPGRADE_TOWER"));
		}
		dictionary.Add(GamePadButtons.Y, Localization.Localize("#PAD_CARD_INFO_UPGRADE"));
		dictionary.Add(GamePadButtons.B, Localization.Localize("#GAMEPAD_UIHELPER_CLOSE_WINDOW"));
		return dictionary;
	}
}
