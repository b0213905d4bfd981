// The start: does the host's part (the game's level, BepInEx loading the plug-in, Unity's frames)
// on the stand-ins, one frame for each line read from standard input. See README.md.
using System;
using Host;

string? room = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--room" && i + 1 < args.Length && (args[i + 1] == "host" || args[i + 1] == "client"))
        room = args[++i];
    else
    {
        Console.Error.WriteLine("usage: Host [--room host|client] < frames.txt");
        return 2;
    }
}

Game game = Game.Start(room);
string? line;
while ((line = Console.ReadLine()) != null)
    game.RunLine(line);

return 0;
