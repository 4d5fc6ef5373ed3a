// The start: the game's console entry point (settings from the command line, commands from standard input).
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Driver.Start(args);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			try
			{
				if (!Driver.Execute(line, true))
				{
					return 0;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}
		Driver.Execute("quit", false);
		return 0;
	}
}
