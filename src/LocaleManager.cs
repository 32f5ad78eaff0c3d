/*
 * Looks up game text by key from a tab-separated file that Initialize reads. Awake runs
 * Initialize, which takes the language from the saved preference or else the system UI language,
 * then has Load build one dictionary per known language section. Lookups try the current language
 * first and English second. ChangeLocale only switches the code and saves it; every section is
 * already in memory, so lookups follow the new language at once without a reload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 키로 찾는 게임 문자열. Resources/Locale.txt (어셈블리 옆) 에서 읽는다:
/// "[언어코드]" 줄이 구역을 열고, 그 아래 "키<TAB>문자열". 현재 언어에 없는 키는 en 에서 찾는다.
/// </summary>
public class LocaleManager : Singleton<LocaleManager>
{
	public enum LOCALE_CODE
	{
		en,
		ko,
		ja,
		zh,
		de,
		fr,
		es,
		pt,
		ru,
	}

	private const string PP_LOCALE = "LOCALE_CODE";
	private const string LOCALE_FILE = "Resources/Locale.txt";

	private readonly Dictionary<LOCALE_CODE, Dictionary<string, string>> table = new Dictionary<LOCALE_CODE, Dictionary<string, string>>();
	private Action onLocaleChange;

	public bool Loaded { get; private set; }
	public bool InProgress { get; private set; }
	public LOCALE_CODE LocaleCode { get; private set; }

	void Awake()
	{
		Initialize();
	}

	public void Initialize()
	{
		InProgress = true;
		LOCALE_CODE saved;
		// A saved "ko" parses to ko; when nothing is saved the empty default fails to parse and
		// the system language is used instead.
		LocaleCode = Enum.TryParse(PlayerPrefs.GetString(PP_LOCALE, string.Empty), out saved) ? saved : GetSystemLanguageCode();
		Load();
		InProgress = false;
		Loaded = true;
	}

	private void Load()
	{
		// Clearing first means a second Initialize call, or a missing file, leaves no sections
		// from an earlier load.
		table.Clear();
		string path = Path.Combine(AppContext.BaseDirectory, LOCALE_FILE);
		if (!File.Exists(path))
		{
			Debug.LogWarning("[TP_LOCALE] no locale file: " + path);
			return;
		}

		Dictionary<string, string> section = null;
		foreach (string line in File.ReadAllLines(path))
		{
			// The length check must come before line[0], or an empty line would throw; lines
			// starting with '#' are skipped.
			if (line.Length == 0 || line[0] == '#')
				continue;
			LOCALE_CODE code;
			if (line[0] == '[' && line.EndsWith("]"))
			{
				// Resetting section before parsing makes lines under an unknown header such as
				// "[it]" be dropped until the next known header; a repeated header replaces the
				// earlier section.
				section = null;
				// "[ko]" gives Substring(1, 4 - 2) = "ko".
				if (Enum.TryParse(line.Substring(1, line.Length - 2), out code))
				{
					section = new Dictionary<string, string>();
					table[code] = section;
				}
				continue;
			}
			int tab = line.IndexOf('\t');
			// tab > 0 needs a non-empty key, and lines before any header are dropped. The value is
			// everything after the first tab, with a literal backslash-n turned into a newline; a
			// repeated key keeps its last value.
			if (section != null && tab > 0)
				section[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
		}
	}

	private bool TryGet(string key, out string value)
	{
		value = null;
		if (string.IsNullOrEmpty(key))
			return false;
		Dictionary<string, string> section;
		if (table.TryGetValue(LocaleCode, out section) && section.TryGetValue(key, out value))
			return true;
		return table.TryGetValue(LOCALE_CODE.en, out section) && section.TryGetValue(key, out value);
	}

	/// <summary>없는 키는 키 자체를 돌려준다</summary>
	public string GetStr(string key)
	{
		string value;
		// A missing key comes back as the key itself, so untranslated text still shows something.
		return TryGet(key, out value) ? value : key;
	}

	/// <summary>없는 키는 빈 문자열</summary>
	public string GetStringLocalPush(string key)
	{
		string value;
		return TryGet(key, out value) ? value : string.Empty;
	}

	public void SetString(Text text, string key)
	{
		if (text != null)
			text.text = GetStr(key);
	}

	/// <summary>모든 언어가 같은 폰트를 쓴다</summary>
	public void UpdateFont(Text text)
	{
	}

	public LOCALE_CODE GetSystemLanguageCode()
	{
		LOCALE_CODE code;
		// A UI culture of "ko" maps to ko; a language outside the enum, such as "it", falls back
		// to en.
		return Enum.TryParse(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out code) ? code : LOCALE_CODE.en;
	}

	public void SubscribeLocaleChange(Action callback)
	{
		onLocaleChange += callback;
	}

	public void UnsubscribeLocaleChange(Action callback)
	{
		onLocaleChange -= callback;
	}

	/// <summary>언어를 바꾸고 저장한다. isSilent 가 아니면 구독자에게 알린다</summary>
	public void ChangeLocale(LOCALE_CODE code, bool isSilent)
	{
		LocaleCode = code;
		PlayerPrefs.SetString(PP_LOCALE, code.ToString());
		// Subscribers run right away on this thread, after the new code is saved, so by the time
		// they run they see the new language.
		if (!isSilent && onLocaleChange != null)
			onLocaleChange();
	}
}
