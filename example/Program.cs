// The example host's start: a game folder as its argument, then one command a line on standard
// input until quit or the end of the input.
using System;

namespace Example;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("Usage: dotnet run --project example -- GAME_FOLDER   (commands on standard input; see the README)");
            return 1;
        }
        using var host = new Host(args[0]);
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            // A key, direction or number that doesn't parse is reported, and the game goes on.
            try { host.Run(line); }
            catch (Exception e) when (e is ArgumentException || e is FormatException) { Console.WriteLine(e.Message); }
        }
        return 0;
    }
}
