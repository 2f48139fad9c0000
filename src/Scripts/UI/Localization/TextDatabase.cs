/*
 * Keeps every game text as one row per id, with one column per language in the order of Languages,
 * in a data asset loaded once through DataAssetManager. The first GetText folds Items into an
 * id-to-texts dictionary, and each lookup reads the column at the language's index.
 * CurrentLanguage starts at DefaultLanguage on that first load and changes only through
 * ApplyLanguageChange. Localize reads the current language and can fall back to the default
 * column.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The game's texts: each item holds one text per language, in the order of Languages.
public class TextDatabase : ScriptableObject
{
	private const string AssetName = "TextDatabase";
	private const string LanguageNameId = "LanguageName";

	[Serializable]
	public class TextData
	{
		public string Id;
		public string[] Texts;
	}

	public SystemLanguage DefaultLanguage = SystemLanguage.English;
	public SystemLanguage[] Languages = { SystemLanguage.English };
	public TextData[] Items;

	/// <summary>
	/// Built once from Items and never rebuilt, so later edits to Items are not seen; with a
	/// repeated Id the last item wins.
	/// </summary>
	private Dictionary<string, string[]> texts;

	public SystemLanguage CurrentLanguage { get; private set; }

	public bool IsEastAsianLanguage
	{
		get { return CurrentLanguage == SystemLanguage.Chinese || CurrentLanguage == SystemLanguage.Japanese || CurrentLanguage == SystemLanguage.Korean; }
	}

	private static TextDatabase instance;
	public static TextDatabase Instance
	{
		get
		{
			if (instance == null)
			{
				instance = DataAssetManager.LoadOrCreateDataAsset<TextDatabase>(AssetName);
				instance.CurrentLanguage = instance.DefaultLanguage;
			}

			return instance;
		}
	}

	// A text missing in the current language comes from the default language if asked; a missing text is empty
	// (callers test for an optional text with string.IsNullOrEmpty).
	public static string Localize(string id, bool useDefaultLanguageIfMissing = false)
	{
		string text = Instance.GetText(id, Instance.CurrentLanguage);
		if (string.IsNullOrEmpty(text) && useDefaultLanguageIfMissing)
		{
			text = Instance.GetText(id, Instance.DefaultLanguage);
		}

		return text ?? string.Empty;
	}

	public static string GetLocalizedLanguageName(SystemLanguage language)
	{
		// Reads the LanguageName row in the asked language's own column; an unlisted language or a
		// missing text gives the enum name, e.g. SystemLanguage.French gives "French".
		return Instance.GetText(LanguageNameId, language) ?? language.ToString();
	}

	public void ApplyLanguageChange(SystemLanguage language)
	{
		// No check against Languages: an unlisted language makes every lookup miss, and
		// GetPossibleLanguage maps such a language to DefaultLanguage.
		CurrentLanguage = language;
	}

	public int GetLanguageIndex(SystemLanguage language)
	{
		return Array.IndexOf(Languages, language);
	}

	public SystemLanguage GetPossibleLanguage(SystemLanguage language)
	{
		return GetLanguageIndex(language) >= 0 ? language : DefaultLanguage;
	}

	private string GetText(string id, SystemLanguage language)
	{
		if (texts == null)
		{
			texts = new Dictionary<string, string[]>();
			if (Items != null)
			{
				foreach (TextData item in Items)
				{
					texts[item.Id] = item.Texts;
				}
			}
		}

		string[] itemTexts;
		int index = GetLanguageIndex(language);
		// Null when the id is null or unknown, the language is unlisted, or the row is too short:
		// with Languages {English, French}, a row holding one text gives null for French.
		if (id == null || !texts.TryGetValue(id, out itemTexts) || index < 0 || index >= itemTexts.Length)
		{
			return null;
		}

		return itemTexts[index];
	}
}
