using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One running game, as one host process would be: its own copy of the host, the scripts and the
// stand-ins (their statics included), loaded into a load context of its own, so that two players
// can run side by side in one test. Frames are stepped without sleeping.
public class GameProcess
{
	readonly MethodInfo execute;

	public GameProcess(params string[] args)
	{
		var context = new GameLoadContext();
		var driver = context.LoadFromAssemblyName(new AssemblyName("Host")).GetType("Driver");
		execute = driver.GetMethod("Execute");
		Capture(() => driver.GetMethod("Start").Invoke(null, new object[] { args }));
	}

	public static string NewDataFolder()
	{
		var folder = Path.Combine(Path.GetTempPath(), "totem-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	// Runs the commands, one a line, and returns what the game printed meanwhile.
	public string Run(params string[] commands)
	{
		return Capture(() =>
		{
			foreach (var line in commands)
				execute.Invoke(null, new object[] { line, false });
		});
	}

	static string Capture(Action action)
	{
		var output = new StringWriter();
		var previous = Console.Out;
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(previous); }
		return output.ToString();
	}

	class GameLoadContext : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name)
		{
			var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			return name.Name is "Host" or "Game" or "Stubs" ? LoadFromAssemblyPath(path) : null;
		}
	}
}
