// The typed commands of the start: wait, click, key, hold, release, screen, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class Commands
{
	TextWriter output;
	/// <summary>
	/// How many EngineHost.ExternalCalls entries are already printed, so each entry prints once.
	/// </summary>
	int externalCallsShown = 0;

	public Commands(TextWriter output)
	{
		this.output = output;
	}

	public void Start()
	{
		EngineHost.Reset();
		Application.LoadLevel("startup");
		EngineHost.Frame();
		ShowExternalCalls();
	}

	public bool Execute(string line)
	{
		// At most two parts, the command and the rest, so a name with spaces stays whole; blank
		// lines and lines starting with # do nothing and keep reading.
		string[] parts = line.Trim().Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0 || parts[0].StartsWith("#"))
			return true;
		string argument = parts.Length > 1 ? parts[1].Trim() : String.Empty;
		switch (parts[0])
		{
			case "wait":
				float seconds;
				// Invariant culture, so "0.5" parses alike on every locale; a bad number runs no
				// time.
				if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					output.WriteLine("wait takes a number of seconds");
				else
					EngineHost.Run(seconds);
				break;
			case "click":
				if (!MovieClipOverlayCameraBehaviour.instance.stage.Click(argument))
					output.WriteLine("nothing visible is called " + argument);
				EngineHost.Frame();
				break;
			case "key":
			case "hold":
			case "release":
				KeyCode key;
				if (!Enum.TryParse<KeyCode>(argument, true, out key))
				{
					output.WriteLine("no key is called " + argument);
					break;
				}
				Input.SetKey(key, parts[0] != "release");
				EngineHost.Frame();
				// key is down for exactly one frame, then lifted for another; hold and release
				// each run one frame.
				if (parts[0] == "key")
				{
					Input.SetKey(key, false);
					EngineHost.Frame();
				}
				break;
			case "screen":
				output.WriteLine("--- " + Application.loadedLevelName + " ---");
				foreach (string shown in MovieClipOverlayCameraBehaviour.instance.stage.Describe())
					output.WriteLine(shown);
				break;
			case "quit":
				// false tells the caller to stop reading commands.
				return false;
			default:
				output.WriteLine("commands: wait SECONDS, click NAME, key NAME, hold NAME, release NAME, screen, quit");
				break;
		}
		ShowExternalCalls();
		return true;
	}

	void ShowExternalCalls()
	{
		// With 3 entries shown and 5 listed, entries 3 and 4 print and the counter ends at 5.
		for (; externalCallsShown < EngineHost.ExternalCalls.Count; externalCallsShown++)
			output.WriteLine("page: " + EngineHost.ExternalCalls[externalCallsShown]);
	}
}
