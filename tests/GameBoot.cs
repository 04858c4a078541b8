using System;
using System.IO;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;

// The managers of LaunchScene as the start builds them, with the player logged in and the static resources loaded through
// MockServer as LaunchManager does it. LaunchManager itself is left out, so the startup chain goes no further.
static class GameBoot
{
	public static ResourceManager Load(string tag, string saveFolder = null)
	{
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saveFolder ?? Path.Combine(Path.GetTempPath(), "td-" + tag + "-" + Guid.NewGuid()));
		EngineHost.Reset();
		EngineHost.RegisterScene("LaunchScene", () => { LaunchScene.Build(); UnityEngine.Object.DestroyImmediate(GameObject.Find("LaunchManager")); });
		EngineHost.LoadFirstScene();
		Ok(ProfileManager.Instance.DoLogin(LoginTypes.Android, "device", string.Empty, "English"));
		bool loaded = false;
		ResourceManager.Instance.LoadCompleted += (s, e) => loaded = true;
		ResourceManager.Instance.StartLoad();
		for (int i = 0; i < 500 && !loaded; i++)
			EngineHost.Step();
		Assert.True(loaded);
		return ResourceManager.Instance;
	}

	// A new player's empty profile, with SyncManager (InitScene's) beside the managers, as the start leaves them before a level.
	public static com.fenbenix.td.model.Profile NewPlayer(string tag)
	{
		Load(tag);
		new GameObject("SyncManager").AddComponent<SyncManager>();
		ProfileManager.Instance.SetupEmptyProfile();
		return ProfileManager.Instance.Profile;
	}

	// A save folder's profile loaded in-process, changed and saved back, for a player run that starts from it.
	public static void EditSave(string saveFolder, Action<com.fenbenix.td.model.Profile> change)
	{
		try
		{
			Load("edit", saveFolder);
			ProfileManager.Instance.SetupEmptyProfile();
			Ok(ProfileManager.Instance.LoadProfile());
			change(ProfileManager.Instance.Profile);
			com.fenbenix.td.logic.ProfileStorage.Instance.SaveCurrentProfile(com.fenbenix.td.logic.ProfileParts.All);
			PlayerPrefs.Save();
		}
		finally
		{
			EngineHost.Reset();
		}
	}

	public static ITransaction Run(ITransaction t)
	{
		for (int i = 0; i < 100 && !t.IsDone; i++)
			EngineHost.Step();
		Assert.True(t.IsDone);
		return t;
	}

	public static string Ok(ITransaction t)
	{
		Run(t);
		Assert.True(t.Error == null, t.Action.Type + ": " + t.Error);
		return (t.GetResult() as ReturnActionResult)?.Return;
	}
}
