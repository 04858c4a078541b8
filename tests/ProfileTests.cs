/*
 * Round-trips a profile through ProfileStorage: it saves every part, checks that the stored main
 * part does not show the silver value in plain text, loads the diff back into a fresh profile
 * through Updater, and checks that a key made from a different seed fails to decrypt it.
 */
using System;
using System.IO;
using com.fenbenix.objectmodel;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;

public class ProfileTests
{
	[Fact]
	public void ProfileSavedEncryptedInPlayerPrefsReadsBackIntoANewProfile()
	{
		// Each run points persistent data at its own GUID-named temp folder, set before
		// EngineHost.Reset, so saves from other runs cannot leak in.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "td-profile-" + Guid.NewGuid()));
		EngineHost.Reset();
		var profile = new Profile { Name = "Ann", Silver = 1234, Exp = 56, Offers = new Offers(), Arena = new Arena() };
		profile.Achieves.Add("Kill100", new Achieve { Key = "Kill100", Progress = 7 });
		ProfileStorage.Init("user", true, true, true);
		ProfileStorage.Instance.SaveProfile(profile, ProfileParts.All);
		Assert.DoesNotContain("1234", PlayerPrefs.GetString("one" + ProfileParts.Main));

		DifferenceTreeNode diff;
		Assert.True(ProfileStorage.Instance.TryLoad(out diff));
		var loaded = new Profile { Offers = new Offers(), Arena = new Arena() };
		Updater.Update(diff, loaded);
		Assert.Equal("Ann", loaded.Name);
		Assert.Equal(1234, loaded.Silver);
		Assert.Equal(56, loaded.Exp);
		Assert.Equal(7, loaded.Achieves["Kill100"].Progress);
		// Decrypting the same stored string with a key built from another seed must throw, so
		// reading it back depends on the key used to save it.
		Assert.ThrowsAny<Exception>(() => SerializeUtility.Decrypt(PlayerPrefs.GetString("one" + ProfileParts.Main), SerializeUtility.MakeKey(32, 'f', "other")));
	}
}
