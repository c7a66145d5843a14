// Replacement for the studio framework: localization - Localizations (languages and strings), LocalizationUtils
// (keeps the interface's text fields and buttons in the current language) and LocalizedButton.
// Strings ship in the game assembly as embedded resources Data/strings_<language>.txt (`key=text` a line,
// `#` comments, `\n` for a line break); a key missing from a language's file falls back to English.
// The page's language (mcLanguage) is the setting PlayerPrefs "mcLanguage" (default "en").
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

public class Localizations
{
	// the languages the game's flags offer
	public static readonly string[] Languages = { "en", "de", "es", "fr", "it", "pt", "nl", "pl", "ru", "tr", "jp", "cs", "in" };

	static Localizations instance;
	public static Localizations Instance { get { if (instance == null) instance = new Localizations(); return instance; } }

	public List<GameObject> listeners = new List<GameObject>();

	string language, loaded;
	Dictionary<string, string> english, strings;

	public string mcLanguage { get { return PlayerPrefs.GetString("mcLanguage", "en").ToLower(); } }

	public string currentLanguage
	{
		get { if (language == null) language = CheckValidLanguage(mcLanguage); return language; }
		set { language = CheckValidLanguage(value); }
	}

	public string CheckValidLanguage(string lang)
	{
		lang = lang == null ? "" : lang.ToLower();
		return System.Array.IndexOf(Languages, lang) >= 0 ? lang : "en";
	}

	// At the interface's start: the page's language, no listeners yet.
	public void initialize()
	{
		language = null;
		listeners.Clear();
		LoadStrings();
	}

	void LoadStrings()
	{
		if (english == null) english = Load("en") ?? new Dictionary<string, string>();
		loaded = currentLanguage;
		strings = loaded == "en" ? english : Load(loaded);
	}

	// Switches the language and tells the listeners (OnLanguageChanged with the language code).
	public void changeLanguage(string lang)
	{
		currentLanguage = lang;
		LoadStrings();
		listeners.RemoveAll(go => go == null);
		foreach (GameObject go in listeners.ToArray())
			go.SendMessage("OnLanguageChanged", currentLanguage, SendMessageOptions.DontRequireReceiver);
	}

	public string GetText(string key)
	{
		if (english == null || loaded != currentLanguage) LoadStrings();
		string s;
		if (strings != null && strings.TryGetValue(key, out s)) return s;
		if (english.TryGetValue(key, out s)) return s;
		return null;
	}

	// Replaces every {key} in the text by its string; other text stays as it is.
	public string Translate(string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0) return text;
		StringBuilder sb = new StringBuilder();
		int i = 0;
		while (i < text.Length)
		{
			int open = text.IndexOf('{', i), close = open < 0 ? -1 : text.IndexOf('}', open);
			if (close < 0) { sb.Append(text, i, text.Length - i); break; }
			sb.Append(text, i, open - i);
			string s = GetText(text.Substring(open + 1, close - open - 1));
			if (s != null) sb.Append(s); else sb.Append(text, open, close - open + 1);
			i = close + 1;
		}
		return sb.ToString();
	}

	static Dictionary<string, string> Load(string lang)
	{
		Assembly asm = typeof(Localizations).Assembly;
		string file = "strings_" + lang + ".txt", res = null;
		foreach (string n in asm.GetManifestResourceNames())
			if (n == file || n.EndsWith("." + file)) res = n;
		if (res == null) return null;
		Dictionary<string, string> d = new Dictionary<string, string>();
		using (StreamReader r = new StreamReader(asm.GetManifestResourceStream(res), Encoding.UTF8))
		{
			string line;
			while ((line = r.ReadLine()) != null)
			{
				int eq = line.IndexOf('=');
				if (eq <= 0 || line.StartsWith("#")) continue;
				d[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
			}
		}
		return d;
	}
}

// On the GameManagers object: the interface hands it the text fields and buttons to keep translated.
public class LocalizationUtils : MonoBehaviour
{
	Dictionary<TextField, string> texts = new Dictionary<TextField, string>();
	Dictionary<MovieClip, LocalizedButton> buttons = new Dictionary<MovieClip, LocalizedButton>();

	public void AddTranslationText(TextField textField, string key)
	{
		if (textField == null) return;
		texts[textField] = key;
		textField.text = Localizations.Instance.Translate(key);
	}

	public void AddTranslationButton(MovieClip button, string key, LocalizedButton.Alignment alignment, bool useStates)
	{
		if (button == null) return;
		LocalizedButton bt;
		if (!buttons.TryGetValue(button, out bt))
			buttons[button] = bt = new LocalizedButton(button);
		bt.Setup(key, alignment, useStates);
	}

	void OnLanguageChanged()
	{
		foreach (KeyValuePair<TextField, string> t in texts)
			t.Key.text = Localizations.Instance.Translate(t.Value);
		foreach (LocalizedButton bt in buttons.Values)
			bt.Refresh();
	}
}

// A button whose label (its TextField "tfLabel") is translated. Its clicks, overs and outs go to the
// localization listeners (the interface) as OnTranslationBtnsClick/Enter/Leave(LocalizedButton); with
// useStates the clip also shows its "ov"/"dn"/"up" frames.
public class LocalizedButton
{
	public enum Alignment { left, center, right }

	public MovieClip mc;
	public string key;
	public Alignment alignment;
	public bool useStates;

	EventDispatcher.EventCallback onClick, onEnter, onLeave, onDown;

	public LocalizedButton(MovieClip mc)
	{
		this.mc = mc;
		onClick = e => Notify("OnTranslationBtnsClick");
		onEnter = e => { Frame("ov"); Notify("OnTranslationBtnsEnter"); };
		onLeave = e => { Frame("up"); Notify("OnTranslationBtnsLeave"); };
		onDown = e => Frame("dn");
	}

	public TextField Label { get { return mc.getChildByName<TextField>("tfLabel"); } }

	public void Setup(string key, Alignment alignment, bool useStates)
	{
		this.key = key;
		this.alignment = alignment;
		this.useStates = useStates;
		Listen(MouseEvent.CLICK, onClick);
		Listen(MouseEvent.MOUSE_ENTER, onEnter);
		Listen(MouseEvent.MOUSE_LEAVE, onLeave);
		Listen(MouseEvent.MOUSE_DOWN, onDown);
		mc.mouseEnabled = true;
		mc.mouseChildrenEnabled = false;
		Refresh();
	}

	public void Refresh()
	{
		TextField label = Label;
		if (label != null) label.text = Localizations.Instance.Translate(key);
	}

	void Listen(string type, EventDispatcher.EventCallback cb)
	{
		mc.removeEventListener(type, cb);
		mc.addEventListener(type, cb);
	}

	void Frame(string label)
	{
		if (useStates) mc.gotoAndStop(label);
	}

	void Notify(string message)
	{
		foreach (GameObject go in Localizations.Instance.listeners.ToArray())
			if (go != null) go.SendMessage(message, this, SendMessageOptions.DontRequireReceiver);
	}
}
