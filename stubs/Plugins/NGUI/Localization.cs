// Stands in for NGUI 2.x: Localization, with the game's changes (a virtual currentLanguage, protected state for LocalizationExt).
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	protected static Localization mInstance;

	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = FindObjectOfType(typeof(Localization)) as Localization;
				if (mInstance == null)
				{
					GameObject go = new GameObject("_Localization");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<Localization>();
				}
			}
			return mInstance;
		}
	}

	public string startingLanguage = "English";
	public TextAsset[] languages;
	protected Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	protected string mLanguage;

	// Choosing a language loads the asset of that name from languages, else from Resources.
	public virtual string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			startingLanguage = value;
			if (!string.IsNullOrEmpty(value))
			{
				if (languages != null)
					foreach (TextAsset asset in languages)
						if (asset != null && asset.name == value) { Load(asset); return; }
				TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
				if (txt != null) { Load(txt); return; }
			}
			mDictionary.Clear();
			PlayerPrefs.DeleteKey("Language");
		}
	}

	void Awake()
	{
		if (mInstance != null && mInstance != this) { Destroy(this); return; }
		mInstance = this;
		DontDestroyOnLoad(gameObject);
		currentLanguage = PlayerPrefs.GetString("Language", startingLanguage);
		if (string.IsNullOrEmpty(mLanguage) && languages != null && languages.Length > 0 && languages[0] != null)
			currentLanguage = languages[0].name;
	}

	void OnDestroy()
	{
		if (mInstance == this) mInstance = null;
	}

	// Reads "KEY = value" lines; the asset's name becomes the language, kept for the next launch.
	public void Load(TextAsset asset)
	{
		mLanguage = asset.name;
		PlayerPrefs.SetString("Language", mLanguage);
		mDictionary = new ByteReader(asset).ReadDictionary();
		UIRoot.Broadcast("OnLocalize", this);
	}

	// The text for key, or the key itself when there is none.
	public string Get(string key)
	{
		string val;
		return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}

	public static string Localize(string key)
	{
		return instance != null ? instance.Get(key) : key;
	}
}
