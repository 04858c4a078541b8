/*
 * Swaps each referenced atlas and font for a loaded replacement chosen by density, language and
 * season, then frees and restores atlases as scenes change. Awake loads a replacement for every
 * entry in atlasReferences and fontsReferences through AssetBundleManager, using GetResourcePath
 * to build each resource path, and clears comics replacements outside the editor. OnLevelWasLoaded
 * reacts to the scene named ClearScene by freeing or restoring the atlases named in sessionFilter,
 * depending on LevelManager's LoadingSession flag. PrepareAtlasesForComics loads one comics atlas
 * and records its name in _lastComics. A later scene load whose name lacks that string unloads
 * every comics atlas.
 */
using UnityEngine;
using com.fenbenix.td.utils;

public class AtlasSwitcher : MonoBehaviour 
{
    /// <summary>
    /// Picks the path scheme in GetResourcePath: Font goes under Fonts/, while Atlas and Texture go
    /// under Atlases/ and may get the Xmas suffix.
    /// </summary>
    public enum ResourceTypes
    {
        Atlas,
        Font,
        Texture
    }

    /// <summary>
    /// Fonts whose name contains one of these get _ch_ before the density suffix while the language
    /// is Chinese; for example, Comix with SD becomes Fonts/Comix_ch_SD.
    /// </summary>
    static public string [] FontsForChienese = new string[] 
    {
        "Comix", "AGFriquer"
    };

    //картинки в этих атласах будем заменять на новогодние 
    static public string[] AtlasForXmas = new string[] 
    {
        "GUIAtlas", "MapAtlas", "LoaderAtlas"
    };
    /// <summary>
    /// Set in Awake from the local clock; when true, GetResourcePath appends Xmas to atlas and
    /// texture names that start with an entry of AtlasForXmas.
    /// </summary>
    public bool Xmas = false;
    public bool HD = false;

    /// <summary>
    /// Each reference here has its replacement filled from the loaded resource; the names of these
    /// references, not of their replacements, drive path building and the exact-name reload match
    /// in OnLevelWasLoaded.
    /// </summary>
    public UIAtlas[] atlasReferences;
    public UIFont[] fontsReferences;

    /// <summary>
    /// Pairs of comics name and atlas, filled in the inspector; PrepareAtlasesForComics loads their
    /// replacements, and scene changes clear them.
    /// </summary>
    public ComicsAtlas[] comicsAtlases;
    
    //имена атласов, которые выгружаются при загрузке сессии и догружаются после её окончания
    private string[] sessionFilter = new string[] {"MapAtlas", "LevelIconAtlas", "ArtCompressedAtlas1" };    
    
    /// <summary>
    /// Для задавания префикса при загрузке ресурсов. Точка перехода на потеку. 
    /// </summary>
    private string _density = "SD";

    /// <summary>
    /// Прошлый загруженный набор комиксов
    /// </summary>
    private string _lastComics = null;
    

    /// <summary>
    /// Set by Awake to the newest switcher and cleared in OnDestroy only by that same instance, so
    /// destroying an older switcher leaves a newer Instance in place.
    /// </summary>
    static public AtlasSwitcher Instance
    {
        get;
        private set;
    }

#region MONO
    void Awake()
    {
        System.DateTime d = System.DateTime.Now;
        // True on any day of December or the first 13 days of January; it is set before the loads
        // below because GetResourcePath reads it.
        Xmas = ((d.Month == 12 && d.Day >= 1) || (d.Month == 1 && d.Day <= 13));

        Instance = this;

        _density = "SD";
        if (HD || Platforms.IsRetina)
        {
            _density = "HD";
        }

        if (AndroidUtils.Supports4096tetures())
        {
            _density = "SD";
        }

        _density = "SD";

        for (int i = 0; i < atlasReferences.Length; i++)
        {                            
            if (AssetBundleManager.Instance != null)
            {
                AssetBundleManager.Instance.AddAtlas(atlasReferences[i]);
            }

            // The loaded atlas becomes the replacement, so widgets using the reference draw with
            // it; if Load returns null, the reference keeps whatever replacement it had.
            UIAtlas atlasOwnerResolutionReference = 
                AssetBundleManager.Instance.Load(GetResourcePath(atlasReferences[i].name, ResourceTypes.Atlas), typeof(UIAtlas)) 
                    as UIAtlas;
            
            if (null != atlasOwnerResolutionReference)
            {
                atlasReferences[i].replacement = atlasOwnerResolutionReference;

                // Trilinear filtering is applied to the replacement texture on every platform
                // except iPhone.
                if (Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    atlasReferences[i].replacement.texture.filterMode = FilterMode.Trilinear;
                }
            }
        }

        for (int i = 0; i < fontsReferences.Length; i++)
        {
            AssetBundleManager.Instance.AddFont(fontsReferences[i]);

            UIFont fontOwnerResolutionReference =
                AssetBundleManager.Instance.Load(GetResourcePath(fontsReferences[i].name, ResourceTypes.Font), typeof(UIFont))
                    as UIFont;
            
            if (null != fontOwnerResolutionReference)
            {
                fontsReferences[i].replacement = fontOwnerResolutionReference;
            }
        }

        //unload comics atlases
        if (!Application.isEditor && comicsAtlases != null)
            foreach (var comix in comicsAtlases)
                if (comix.atlasReference != null)
                    comix.atlasReference.replacement = null;
    }

    void OnLevelWasLoaded(int level)
    {
        // Only the scene named ClearScene triggers the session unload or reload; the comics check
        // further down runs after every scene load.
        if (Application.loadedLevelName == "ClearScene")
        {
            Debug.Log("Clearing scene...");
            // Entering a session: frees the texture of each replacement whose name contains any
            // sessionFilter entry as a substring, then drops the replacement, so those atlases
            // hold no texture during the session.
            if (LevelManager.Instance.LoadingSession)
            {
                for (int i = 0; i < atlasReferences.Length; i++) //чистим атласы, имена которых совпадают с элементами массива sessionFilter
                {
                    if (atlasReferences[i].replacement != null
                        && ContainsAny(atlasReferences[i].replacement.name, sessionFilter))
                    {
                        Resources.UnloadAsset(atlasReferences[i].replacement.spriteMaterial.mainTexture);
                        
                        atlasReferences[i].replacement = null;
                    }
                }
            }
            else
            { 
                // Leaving a session: for each sessionFilter name, reloads the atlas whose
                // reference name equals it exactly, then loads its texture separately and sets it
                // on the sprite material in place of the one the earlier unload released.
                for (int i = 0; i < sessionFilter.Length; i++) // догружаем атласы, имена которых совпадают с элементами массива sessionFilter
                {
                    for (int j = 0; j < atlasReferences.Length; j++)
                    {
                        if (atlasReferences[j].name == sessionFilter[i])
                        {
                            // загружаем лоадер для правильного DEnsity
                            UIAtlas sprite = AssetBundleManager.Instance.Load(
                                GetResourcePath(atlasReferences[j].name, ResourceTypes.Atlas),
                                typeof (UIAtlas)) as UIAtlas;

                            if (null != sprite)
                            {
                                atlasReferences[j].replacement = sprite;
                                // The texture path can differ from the atlas path: a MapAtlas
                                // texture always gets the SD suffix, for example
                                // Atlases/MapAtlasSD, while the atlas uses _density.
                                Texture sourceTexture = AssetBundleManager.Instance.Load(
                                    GetResourcePath(atlasReferences[j].name, ResourceTypes.Texture), typeof (Texture)) as Texture;

                                    
                                atlasReferences[j].replacement.spriteMaterial.mainTexture = sourceTexture;
                            }
                            else
                            {
                                Debug.LogError("Unable to load atlas " + atlasReferences[j].name);
                            }
                        }
                    }
                }
            }
        }

        // unload comics atlases (может, не комиксы грузились)
        if (!string.IsNullOrEmpty(_lastComics) && !Application.loadedLevelName.Contains(_lastComics))
        {
            // Runs once the loaded scene's name no longer contains the last prepared comics name.
            // After PrepareAtlasesForComics("Intro"), a scene named IntroComics keeps the atlases,
            // while any other scene unloads all comics textures and resets _lastComics.
            foreach (var comix in comicsAtlases)
                if (comix.atlasReference != null && comix.atlasReference.replacement != null)
                {
                    Resources.UnloadAsset(comix.atlasReference.replacement.spriteMaterial.mainTexture);

                    comix.atlasReference.replacement = null;
                }

            _lastComics = null;
            Logger.LogInfo("Comics textures unloaded");
        }
    }

    /// <summary>
    /// Для создания правильного пути загрузки ресурса.
    /// </summary>
    private string GetResourcePath(string name, ResourceTypes type)
    {
        // Builds Fonts/<name>[_ch_]<density> for fonts and Atlases/<name>[Xmas]<density>
        // otherwise; for example, GUIAtlas in the Xmas period with SD gives
        // Atlases/GUIAtlasXmasSD.
        string path;

        if (type == ResourceTypes.Font)
        { 
            path = "Fonts/" + name;

            if (Localization.instance.currentLanguage == "Chinese")
            {
                foreach (var layoutName in FontsForChienese)
                {
                    if (name.Contains(layoutName))
                    {
                        path += "_ch_";
                        break;
                    }
                }
            }
            
            path += _density;
        }
        else // for atlases and textures
        {
            // The match uses StartsWith, so any name beginning with a listed atlas name also gets
            // Xmas, added before the density suffix.
            if (Xmas)
                foreach (var layoutName in AtlasForXmas)
                {
                    if (name.StartsWith(layoutName))
                    {
                        name += "Xmas";
                        break;
                    }
                }

            // MapAtlas textures ignore _density and always load the SD file, while the MapAtlas
            // atlas itself uses _density.
            if (type == ResourceTypes.Texture && name.Contains("MapAtlas"))
            {
                path = "Atlases/" + name + "SD";
            }
            else
            {
                path = "Atlases/" + name + _density;
            }
        }
        
        return path;
    }

    /// <summary>
    /// Loads the atlas of the first comicsAtlases entry whose comicsName matches, from
    /// Atlases/Comics/&lt;atlas name&gt;_&lt;density&gt;, which has an underscore where
    /// GetResourcePath has none. The search stops at that first match even if its atlas is null,
    /// and with no match nothing changes.
    /// </summary>
    public void PrepareAtlasesForComics(string comicsName)
    {   
        foreach (var comicsAtlas in comicsAtlases)
        {
            if (comicsAtlas.comicsName == comicsName)
            {
                if (comicsAtlas.atlasReference != null)
                {
                    string path = "Atlases/Comics/" + comicsAtlas.atlasReference.name + "_" + _density;
                    UIAtlas prepared = AssetBundleManager.Instance.Load(path, typeof(UIAtlas)) as UIAtlas;
                    comicsAtlas.atlasReference.replacement = prepared;
                    // Recorded so that OnLevelWasLoaded unloads these textures once a scene whose
                    // name doesn't contain this string loads.
                    _lastComics = comicsName;
                    Logger.LogInfo("Comics " + comicsName + " textures loaded");
                }
                break;
            }
        }
    }

    /// <summary>
    /// Case-sensitive substring test that returns on the first hit, and returns false for an empty
    /// array.
    /// </summary>
    private bool ContainsAny(string target, string[] items)
    {
        foreach (string item in items)
        {
            if (target.Contains(item))
                return true;
        }

        return false;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
#endregion

    /// <summary>
    /// Links a comics name, as passed to PrepareAtlasesForComics, with the atlas reference whose
    /// replacement it fills; serializable so it can be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class ComicsAtlas
    {
        public string comicsName;
        public UIAtlas atlasReference;
    }
}
