// Replacement for the I2 Localization plug-in (I2.Loc): one language table, read from <output folder>/Resources/Localization.txt.
using System;
using System.Collections.Generic;
using System.IO;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		public static event OnLocalizeCallback OnLocalizeEvent;

		private static string currentLanguage = "English";
		private static Dictionary<string, string> terms;

		// The table ships in English only: another language name is kept, and the texts stay English.
		public static string CurrentLanguage
		{
			get { return currentLanguage; }
			set
			{
				if (string.IsNullOrEmpty(value) || value == currentLanguage)
					return;
				currentLanguage = value;
				if (OnLocalizeEvent != null)
					OnLocalizeEvent();
			}
		}

		// A missing term gives an empty text, as I2 does.
		public static string GetTermTranslation(string Term)
		{
			string text;
			if (Term != null && Terms.TryGetValue(Term, out text))
				return text;
			return string.Empty;
		}

		private static Dictionary<string, string> Terms
		{
			get
			{
				if (terms == null)
				{
					terms = new Dictionary<string, string>();
					string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.txt");
					if (File.Exists(path))
					{
						foreach (string line in File.ReadAllLines(path))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
								terms[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
					}
					else
					{
						Console.WriteLine("[I2] language table not found: " + path);
					}
				}
				return terms;
			}
		}
	}

	public static class ScriptLocalization
	{
		public static string Get(string Term, bool FixForRTL = true)
		{
			return LocalizationManager.GetTermTranslation(Term);
		}
	}
}
