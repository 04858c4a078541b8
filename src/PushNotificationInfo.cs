/*
 * Plain data holder for a push notification's text, type, level name and difficulty.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;

public class PushNotificationInfo
{
	public String   Text;
	public PushNotificationType Type;
	public String   LevelName;
	public Int32	Difficulty;
}
