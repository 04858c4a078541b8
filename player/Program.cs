using System;

// The start: stands where the engine's player would. For now it only says that it started.
public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("Player started.");
		return 0;
	}
}
