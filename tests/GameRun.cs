// Runs the game as the start does, through the host's scene set-ups and commands, with PlayerPrefs in a file of its own.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameRun : IDisposable
{
	public StringWriter Output = new StringWriter();
	public Commands Commands;
	string prefsFile;

	public GameRun() : this(Path.GetTempFileName())
	{
	}

	public GameRun(string prefsFile)
	{
		this.prefsFile = prefsFile;
		PlayerPrefs.FilePath = prefsFile;
		Scenes.Register();
		Commands = new Commands(Output);
		Commands.Start();
	}

	// Runs the commands, one a line, and returns what they printed.
	public string Do(params string[] lines)
	{
		Output.GetStringBuilder().Clear();
		foreach (string line in lines)
			Commands.Execute(line);
		return Output.ToString();
	}

	public string Screen()
	{
		return Do("screen");
	}

	public void Dispose()
	{
		EngineHost.Reset();
	}
}
