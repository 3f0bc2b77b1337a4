using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

/// <summary>
/// The boss fight in the arena of tests/boss.json, started by walking into its trigger.
/// </summary>
public class BossTests
{
    // BossBonker's states, in the order it adds them.
    private const int Wait = 0, Stunned = 1, Enter = 2, Opener = 3, Idle = 4, CrystalAttack = 5, Dying = 13;
    private const string Survived = "melvaria_bonkers_cave_survived_boss_death";
    private static string Phase(int n) => $"bonkers_cave_boss_phase_{n}_complete";

    private const string WalkIn = """{ "from": 0, "to": 12, "moveX": 1 }""";
    // In the shelter left of the arena, where the player starts.
    private static readonly Vector2 Shelter = new(24, 152);
    // On the far-left floor block, covered from the boss's mouth by final_boom_1 once it lands.
    private static readonly Vector2 FarLeft = new(72, 152);

    private static readonly JsonElement ArenaFile = JsonDocument.Parse(
        File.ReadAllText(Path.Combine(Path.GetDirectoryName(SourceFile()), "boss.json")),
        new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).RootElement;

    private static string SourceFile([CallerFilePath] string path = "") => path;

    private static LevelRun Arena(string flags = "[]", string input = "[" + WalkIn + "]", bool debugVisuals = false) =>
        Levels.Start(ArenaFile.GetProperty("entities").GetRawText().Trim()[1..^1], input, flags, debugVisuals,
            ArenaFile.GetProperty("bounds").GetRawText());

    private static string Flags(params string[] flags) => JsonSerializer.Serialize(flags);

    private static BossBonker Boss(LevelRun run) => run.Level.Tracker.GetEntity<BossBonker>();

    private static IEnumerable<BossBlock> Blocks(LevelRun run) => run.Level.Tracker.GetEntities<BossBlock>().Cast<BossBlock>();

    /// <summary>Walks into the trigger and steps until the boss has finished its entrance (a boss resumed after
    /// phase 3 already sits in Dying while hidden, hence Visible).</summary>
    private static BossBonker StartFight(LevelRun run)
    {
        run.Step();
        BossBonker boss = Boss(run);
        run.StepUntil(() => boss.Visible && boss.StateMachine.State != Enter, 400);
        return boss;
    }

    /// <summary>A friendly PowerBlast into the boss's hurtbox.</summary>
    private static void Stun(LevelRun run, BossBonker boss)
    {
        run.Level.Add(new PowerBlast(boss.Sprite.Hurtbox.Center, Vector2.UnitX, friendly: true));
        run.StepUntil(() => boss.StateMachine.State == Stunned, 5);
    }

    /// <summary>Once the stunned boss has collapsed, dashes into its dashable part from the left, then puts the player at `after`.</summary>
    private static void DashIntoBoss(LevelRun run, BossBonker boss, Vector2 after)
    {
        BossDashablePart part = boss.Sprite.DashablePart;
        run.StepUntil(() => part.Collidable, 240);
        run.Player.Position = new Vector2(part.Left - 12, part.CenterY + 6);
        run.File.Input.Add(new InputEntry { From = run.Frame, To = run.Frame, Dash = Vector2.UnitX });
        run.StepUntil(() => !part.Collidable, 10);
        run.Player.Position = after;
        run.Player.Speed = Vector2.Zero;
    }

    /// <summary>Waits until the boss's beam has charged and locked on the player, then lifts the player out of its line.</summary>
    private static void DodgeBeam(LevelRun run)
    {
        run.StepUntil(() => run.Level.Tracker.GetEntity<BossBeam>() != null, 600);
        run.Steps(46);
        run.Player.Position -= new Vector2(0, 96);
    }

    [Fact]
    public void EnteringTheTriggerStartsTheBossAndItsFirstOpener()
    {
        LevelRun run = Arena();
        run.Step();
        BossBonker boss = Boss(run);
        Assert.False(boss.Visible);
        Assert.Equal(Wait, boss.StateMachine.State);

        run.StepUntil(() => boss.StateMachine.State == Enter, 30);
        Assert.True(boss.Visible);
        run.StepUntil(() => boss.StateMachine.State == Opener, 400);
        // The phase 1 opener first smashes the near-right floor block.
        BossBlock nearRight = Blocks(run).Single(b => b.SpawnerTag == "floor_nearright");
        run.StepUntil(() => nearRight.Broken, 120);
    }

    [Fact]
    public void ABlastStunsTheBossAndOneDashEndsPhaseOne()
    {
        LevelRun run = Arena();
        BossBonker boss = StartFight(run);
        // Left undashed, a stun ends after 5 s of game time with the dashable part closed again.
        Stun(run, boss);
        run.StepUntil(() => boss.StateMachine.State == Idle, 600);
        Assert.False(boss.Sprite.DashablePart.Collidable);
        Assert.False(run.Session.GetFlag(Phase(1)));
        Stun(run, boss);
        DashIntoBoss(run, boss, Shelter);

        Assert.True(run.Session.GetFlag(Phase(1)));
        Assert.Equal(Opener, boss.StateMachine.State);
        // The phase 2 opener lifts the broken middle of the floor.
        run.StepUntil(() => Blocks(run).Any(b => b.SpawnerTag == "floor_mid_broken_left"), 180);
        Assert.False(run.Traced("player died"));
    }

    [Fact]
    public void ARetryResumesAtPhaseThreeWhoseEndKillsTheBossAndDropsThePlayerOut()
    {
        LevelRun run = Arena(Flags(Phase(1), Phase(2)));
        BossBonker boss = StartFight(run);
        // Rubble falls in the phase 3 opener only.
        run.StepUntil(() => Blocks(run).Any(b => b.SpawnerTag.StartsWith("rubble_")), 180);
        Stun(run, boss);
        DashIntoBoss(run, boss, FarLeft);
        Assert.True(run.Session.GetFlag(Phase(3)));
        Assert.Equal(Dying, boss.StateMachine.State);

        run.StepUntil(() => run.Ended, 1500);
        Assert.True(run.Session.GetFlag(Survived));
        Assert.Null(Boss(run));
        Assert.True(run.Traced("player state 18"));
        Assert.True(run.Traced("transition to the room below"));
        Assert.False(run.Traced("player died"));
    }

    [Fact]
    public void AfterAllThreePhasesItRepeatsTheCrystalAttackUntilOneMoreStunAndDash()
    {
        LevelRun run = Arena(Flags(Phase(1), Phase(2), Phase(3)));
        BossBonker boss = StartFight(run);
        run.StepUntil(() => boss.StateMachine.State == CrystalAttack, 120);
        DodgeBeam(run);
        run.StepUntil(() => boss.StateMachine.State == Idle, 900);
        run.StepUntil(() => boss.StateMachine.State != Idle, 120);
        Assert.Equal(CrystalAttack, boss.StateMachine.State);

        Stun(run, boss);
        DashIntoBoss(run, boss, Shelter);
        Assert.Equal(Dying, boss.StateMachine.State);
        Assert.False(run.Traced("player died"));
    }

    [Fact]
    public void ABeatenBossIsGoneAtOnce()
    {
        LevelRun run = Arena(Flags(Survived));
        run.Step();
        Assert.Null(Boss(run));
        Assert.False(run.Session.LevelData.DisableDownTransition);
    }

    [Fact]
    public void InDebugModeSpaceThenDashLogsTheNodeState()
    {
        LevelRun run = Arena(input: $$"""[ {{WalkIn}}, { "at": 20, "dash": [0, -1] }, { "at": 30, "key": "Space" }, { "at": 40, "dash": [0, -1] } ]""",
            debugVisuals: true);
        run.Steps(25);
        Assert.False(run.Traced("Node State"));
        run.Steps(20);
        Assert.Equal(1, run.CountTraced("log: ======= Node State ======="));
        Assert.True(run.Traced("Node 'head' - at"));
    }

    [Fact]
    public void InDebugModeKeyZeroStunsTheBossForOneDash()
    {
        LevelRun run = Arena(debugVisuals: true);
        BossBonker boss = StartFight(run);
        Assert.Equal(Opener, boss.StateMachine.State);
        run.File.Input.Add(new InputEntry { From = run.Frame, To = run.Frame, Keys = { Microsoft.Xna.Framework.Input.Keys.D0 } });
        run.StepUntil(() => boss.StateMachine.State == Stunned, 5);
        DashIntoBoss(run, boss, Shelter);
        Assert.True(run.Session.GetFlag(Phase(1)));
    }
}
