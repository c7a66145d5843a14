// The start: the host loads `startup`, runs frames and answers its commands.
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLoadsStartupAndAnswersCommands()
	{
		using (GameRun game = new GameRun())
		{
			Assert.Equal("startup", Application.loadedLevelName);
			float before = Time.time;
			game.Do("wait 1");
			Assert.InRange(Time.time - before, 0.99f, 1.05f);
			Assert.Contains("--- startup ---", game.Screen());
			Assert.False(game.Commands.Execute("quit"));
			Assert.Empty(EngineHost.Errors);
		}
	}
}
