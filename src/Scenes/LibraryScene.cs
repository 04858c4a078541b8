using UnityEngine;
using static SceneTable;

// LibraryScene_english, loaded additively: the Library with the English voice set (no clips: blank placeholders),
// and the one library prefab that carries code, the pooled sound object.
public static class LibraryScene
{
	public static void Build()
	{
		Library library = Keep<Library>("Library");
		library.voices = new[] { new LocalLibrarySounds { lang = "english", voiceNTowerIdle = new LibrarySound[0], voiceNTowerCombat = new LibrarySound[0] } };

		GameObject sound = Obj("SoundObject");
		sound.AddComponent<AudioSource>();
		sound.AddComponent<BaseSoundMediator>();
		EngineHost.RegisterResource("Prefabs/Entities/Others/SoundObject", sound);
	}
}
