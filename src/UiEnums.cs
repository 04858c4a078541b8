/*
 * Enums for UI element states, push notification kinds, tutorial triggers, unlockable screens and
 * element types. StateEnumFriends repeats StateEnum's values 0 to 11 with the same names, then
 * adds ranking and invite states from 12, where StateEnum has Info instead.
 */
using System;

public enum PushNotificationType
{
	Leaderboard = 0,
}

public enum StateEnum
{
	Unknown = 0,
	Blank = 1,
	Normal = 2,
	Hover = 3,
	Pressed = 4,
	Selected = 5,
	Deselected = 6,
	Disabled = 7,
	Locked = 8,
	Blocked = 9,
	FreeBlank = 10,
	Cooldown = 11,
	Info = 12,
}

public enum StateEnumFriends
{
	Unknown = 0,
	Blank = 1,
	Normal = 2,
	Hover = 3,
	Pressed = 4,
	Selected = 5,
	Deselected = 6,
	Disabled = 7,
	Locked = 8,
	Blocked = 9,
	FreeBlank = 10,
	Cooldown = 11,
	Mine = 12,
	First = 13,
	Second = 14,
	Third = 15,
	Others = 16,
	Invite = 17,
}

/// <summary>
/// Of the enums here, only this one is marked Serializable.
/// </summary>
[Serializable]
public enum TutorialTrigger
{
	None = 0,
	OpenLevel = 1,
	ChangePanel = 2,
	PressButton = 3,
	HintModal = 4,
	SelectLevel = 5,
	SelectTalent = 6,
	SelectCard = 7,
	ExitPanel = 8,
}

public enum UnlockScreen
{
	Talent = 0,
	Collection = 1,
	Shop = 2,
}

public enum typeElement
{
	EZGUI = 0,
	TEXT = 1,
	SPRITE = 2,
}
