/*
 * Starts the game, takes one look and quits, then checks the main menu, the version text read from
 * Resources/Version.txt, and that the save folder holds a file.
 */
using System.IO;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootsToTheMainMenuAndWritesTheSharedSave()
	{
		using (var game = new GameRun())
		{
			string screen = game.Play("show", "quit");
			Assert.Contains("[Panel-Menu]", screen);
			Assert.Contains("[NewGame]", screen);
			Assert.Contains("[LoadGame] Load Game", screen);
			Assert.Contains(File.ReadAllText(Path.Combine("Resources", "Version.txt")).Trim(), screen);
			Assert.NotEmpty(Directory.GetFiles(game.SaveFolder));
		}
	}
}
