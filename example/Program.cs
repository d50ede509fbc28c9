using System;
using System.Linq;

using SOTFConsumable.Example;

// Loads the plug-in as BepInEx does, builds the player, then plays the events given as arguments,
// e.g.: hover 414 interact complete warm 10 freeze 120
string[] takesValue = { "hover", "eat", "freeze", "warm", "heal" };

Host.LoadPlugin();

Host host = new();

for (int i = 0; i < args.Length; i++)
{
    string name = args[i];

    string value =
        takesValue.Contains(name) && i + 1 < args.Length
            ? args[++i]
            : null;

    if (!host.Play(name, value))
    {
        Console.WriteLine($"Unknown event '{name} {value}', skipped.");
        continue;
    }

    Console.WriteLine($"> {name} {value}: {host.State()}");
}
