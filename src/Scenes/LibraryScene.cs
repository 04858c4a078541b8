using static SceneTable;

// LibraryScene_english, loaded additively: the Library with the English voice set (no clips: blank placeholders).
public static class LibraryScene
{
	public static void Build()
	{
		Library library = Keep<Library>("Library");
		library.voices = new[] { new LocalLibrarySounds { lang = "english", voiceNTowerIdle = new LibrarySound[0], voiceNTowerCombat = new LibrarySound[0] } };
	}
}
