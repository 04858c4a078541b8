using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using static SceneTable;

// LaunchScene: LaunchManager and the managers the login, the static resources and the profile need; they all outlive InitScene's load.
public static class LaunchScene
{
	// The actions MockServer has no processor for go to the HTTP worker "server".
	static readonly ServerActionTypes[] serverActions =
	{
		ServerActionTypes.GetExternalFriends, ServerActionTypes.GetFriends, ServerActionTypes.InviteExternalFriends,
		ServerActionTypes.OfflineLogin, ServerActionTypes.OfflineGetProfile, ServerActionTypes.OfflinePing, ServerActionTypes.Sync,
		ServerActionTypes.Statistics, ServerActionTypes.Report, ServerActionTypes.PushDeviceToken, ServerActionTypes.SetProfile,
		ServerActionTypes.PushDeviceTokenAndroid, ServerActionTypes.PurchaseProcessed, ServerActionTypes.InviteFriends,
		ServerActionTypes.FacebookLoginByInvite,
	};

	static readonly string[] resources =
	{
		"levels", "randomlevels", "talents", "achieves", "cards", "towers", "shooters", "magic", "magic_shooters", "enchants", "creeps",
		"primes", "mapObjects", "hints", "random", "random_groups", "shop", "tutorial", "story", "credits", "damagetypes",
		"context_offers", "arena_cards", "fb",
	};

	static readonly ResourceTypes[] resourceTypes =
	{
		ResourceTypes.Levels, ResourceTypes.RandomLevels, ResourceTypes.Talents, ResourceTypes.Achieves, ResourceTypes.Cards,
		ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity,
		ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.GameEntity, ResourceTypes.Hints, ResourceTypes.Random,
		ResourceTypes.RandomGroups, ResourceTypes.Shop, ResourceTypes.Tutorial, ResourceTypes.EncyclopediaStorySL, ResourceTypes.Credits,
		ResourceTypes.DamageTypes, ResourceTypes.ContextOffers, ResourceTypes.ArenaCards, ResourceTypes.FacebookSettings,
	};

	public static void Build()
	{
		Add<LaunchManager>("LaunchManager");
		Keep<ProfileManager>("ProfileManager");

		TransactionManager transactions = Keep<TransactionManager>("TransactionManager");
		transactions.settingsName = "Offline";
		Settings("Offline", transactions.gameObject, "serverUrl");
		Settings("AltOffline", transactions.gameObject, "altServerUrl");

		Add<MockServer>("MockServer");
		Add<WaiterWWW>("WaiterWWW");
		Keep<GlobalEventManager>("GlobalEventManager").debug = true;
		Keep<StatisticManager>("StatisticManager");
		ResourceManager resourceManager = Keep<ResourceManager>("ResourceManager");
		resourceManager.resourceSettings = resources.Select((name, i) => new ResourceSetting { resourceName = name, resourceType = resourceTypes[i] }).ToArray();
		Keep<TaskManager>("TaskManager");
		Keep<MessageBoxManager>("MessageBoxManager");
		Keep<BillingController>("BillingController");
		Keep<ErrorManager>("ErrorManager");
	}

	static void Settings(string name, GameObject parent, string serverAddressKey)
	{
		TransactionManagerSettings settings = Add<TransactionManagerSettings>(name, parent);
		settings.workers = new[]
		{
			new WorkerSettings { name = "mock", type = WorkerTypes.Mock, address = "", requestFormat = FormatTypes.Object },
			new WorkerSettings { name = "server", type = WorkerTypes.HTTP, address = serverAddressKey, requestFormat = FormatTypes.Json },
		};
		settings.route = serverActions.Select(a => new RouteSettings { actionType = a, workerName = "server" }).ToArray();
		settings.defaultWorker = "mock";
	}
}
