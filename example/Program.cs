// The example: does the mod loader's part for one level file and prints the trace.
// Usage (from the repo root): dotnet run --project example -- example/crystal.json
using System;
using Celeste.Mod;
using Celeste.Mod.Code;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <level.json>");
    return 2;
}

Everest.Load(typeof(BonkersCaveModule).Assembly, Everest.FindModFolder());
LevelRun run = new(LevelFile.Load(args[0]), Console.WriteLine);
run.Run();
Everest.Unload();
return 0;
