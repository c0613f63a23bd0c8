using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh run of the game, as the host starts it: the Menu scene loaded and one frame run.
/// Commands are the host's own.
/// </summary>
public class Game
{
	public Game()
	{
		Engine.Reset();
		Scenes.Launch();
	}

	/// <summary>
	/// Runs the host's commands, one a line, and returns what they printed.
	/// </summary>
	public string Run(params string[] commands)
	{
		StringWriter output = new StringWriter();
		foreach (string c in commands)
		{
			Program.Run(c, output);
		}
		return output.ToString();
	}
}
