/*
 * Extends NGUI Localization with alternate dictionaries registered per language, which win when
 * switching language. The currentLanguage setter checks the requested name against the locales
 * preference, which defaults to English. A name not listed is replaced by the locale preference.
 * It then loads from the alternate dictionary, then the languages assets, then Resources under
 * TextResources/Locale, stopping at the first hit. AltLoad replaces the key-to-translation table,
 * saves the language in PlayerPrefs and broadcasts OnLocalize.
 */
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.resource;
using UnityEngine;
using System;

public class LocalizationExt : Localization
{
    protected Dictionary<string, LocalizationSL> altDictionary = new Dictionary<string, LocalizationSL>();
    /// <summary>
    /// Read from preferences once and cached for the life of the process.
    /// </summary>
    private static string _locales;

    public static Localization ForceInstance
    {
        get { return mInstance; }
    }

    public void SetAltLocalization(string language, LocalizationSL localizationSL)
    {
        // Registering a language again replaces its table. Either way it loads at once, which
        // makes it the current language.
        if (altDictionary.ContainsKey(language))
        {
            altDictionary[language] = localizationSL;
        } else
        {
            altDictionary.Add(language, localizationSL);
        }

        AltLoad(language);
    }

    public override String currentLanguage
    {
        get { return mLanguage; }
        set
        {
            if (_locales == null) {
                _locales = GlobalPreferences.Instance.GetValue("locales", "English").ToString();
            }
            // A case-insensitive substring check, so "eng" passes when locales contains "English".
            if (_locales.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) == -1) {
                value = GlobalPreferences.Instance.GetValue("locale", "English").ToString();
            }
            // Setting the current language again does nothing. If no source is found,
            // startingLanguage still changes but mLanguage does not.
            if (mLanguage != value)
            {
                startingLanguage = value;
                if (!string.IsNullOrEmpty(value))
                {
                    if (altDictionary.Count > 0 && altDictionary.ContainsKey(value))
                    {
                        AltLoad(value);
                        return;
                    }

                    if (languages != null)
                    {
                        for (int i = 0, imax = languages.Length; i < imax; ++i)
                        {
                            TextAsset asset = languages[i];
                            if (asset != null && asset.name == value)
                            {
                                Load(asset);
                                return;
                            }
                        }
                    }

                    TextAsset newAsset = Resources.Load("TextResources/Locale/" + value, typeof(TextAsset)) as TextAsset;

                    if (newAsset != null)
                    {
                        Load(newAsset);
                        return;
                    }
                }
            }
        }
    }

    private void AltLoad(string language)
    {
        mLanguage = language;
        LocalizationSL localizationSL = altDictionary[language];
        PlayerPrefs.SetString("Language", mLanguage);
        // ToDictionary throws on duplicate keys, so each key may appear only once in the data.
        mDictionary = localizationSL.data.ToDictionary((LocalizationItemSL item) => item.key, (LocalizationItemSL item) => item.translation);
        UIRoot.Broadcast("OnLocalize", this);
    }
}
