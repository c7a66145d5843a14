// The start: registers the scene set-ups, loads `startup` and runs the frame loop,
// doing the engine's part for the scripts. Commands come on standard input, one a line.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		Commands commands = new Commands(Console.Out);
		commands.Start();
		string line;
		while ((line = Console.In.ReadLine()) != null)
		{
			if (!commands.Execute(line))
				break;
		}
		return 0;
	}
}
