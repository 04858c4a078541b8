public static class Init
{
	// German and French texts come from the outside translators, whose credits roll separately.
	public static bool isLocaleNeedSDL
	{
		get
		{
			string language = Localization.instance.currentLanguage;
			return language == "German" || language == "French";
		}
	}
}
