/*
 * Hooks vanilla player, dash-block, bumper and static-mover behavior while the module is loaded
 * and removes the same hooks on unload. Every player gets a PowerComponent whose crystal power
 * fires when a dash begins. The session's one-shot death callback is cleared on player
 * construction and, if set, replaces the end of the death animation. Breaking a tagged dash block
 * notifies its boss platform, and player collisions with custom bumpers skip the vanilla response.
 */
using System;
using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.BonkersCave.Entities;
using Celeste.Mod.Code.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;

namespace Celeste.Mod.Code;

public class BonkersCaveModule : EverestModule
{
    public static BonkersCaveModule Instance { get; private set; }

    public BonkersCaveModule()
    {
        Instance = this;
        Logger.SetLogLevel(nameof(BonkersCaveModule), LogLevel.Verbose);
    }

    public override Type SettingsType => typeof(BonkersCaveSettings);
    public static BonkersCaveSettings Settings => (BonkersCaveSettings)Instance._Settings;

    public override Type SessionType => typeof(BonkersCaveSession);
    public static BonkersCaveSession Session => (BonkersCaveSession)Instance._Session;

    public override void Load()
    {
        // Each hook added here has a matching removal in Unload; keep the two lists in sync or
        // hooks outlive the module.
        On.Celeste.PlayerDeadBody.End += OnPlayerDeadBodyEnd;
        On.Celeste.Player.ctor += OnPlayerCtor;
        On.Celeste.Player.DashBegin += OnPlayerDashBegin;
        On.Celeste.Player.OnCollideH += OnPlayerOnCollideH;
        On.Celeste.Player.OnCollideV += OnPlayerOnCollideV;
        On.Celeste.DashBlock.Break_Vector2_Vector2_bool_bool += OnDashBlockBreak;
        On.Celeste.StaticMover.Move += OnStaticMoverMove;
    }

    public override void Unload()
    {
        On.Celeste.PlayerDeadBody.End -= OnPlayerDeadBodyEnd;
        On.Celeste.Player.ctor -= OnPlayerCtor;
        On.Celeste.Player.DashBegin -= OnPlayerDashBegin;
        On.Celeste.Player.OnCollideH -= OnPlayerOnCollideH;
        On.Celeste.Player.OnCollideV -= OnPlayerOnCollideV;
        On.Celeste.DashBlock.Break_Vector2_Vector2_bool_bool -= OnDashBlockBreak;
        On.Celeste.StaticMover.Move -= OnStaticMoverMove;
    }

    private void OnPlayerDashBegin(On.Celeste.Player.orig_DashBegin orig, Player self)
    {
        orig(self);
        PowerComponent pwr = self.Get<PowerComponent>();
        if (pwr != null)
        {
            // Uses the dash aim, with the player's facing as the fallback when there is no
            // directional input.
            Vector2 aim = Input.GetAimVector(self.Facing);
            pwr.UseCrystalPower(aim);
        }
    }

    private void OnPlayerCtor(On.Celeste.Player.orig_ctor orig, Player self, Vector2 position, PlayerSpriteMode spriteMode)
    {
        orig(self, position, spriteMode);
        self.Add(new PowerComponent());
        // Clears any pending death replacement whenever a player is built, so a callback cannot
        // carry over to a new player.
        Session.ReplaceDeathAction = null;
    }

    private void OnPlayerDeadBodyEnd(On.Celeste.PlayerDeadBody.orig_End orig, PlayerDeadBody self)
    {
        // Runs the callback instead of the vanilla end, then clears it so it fires only once.
        if (Session?.ReplaceDeathAction != null)
        {
            Session.ReplaceDeathAction();
            Session.ReplaceDeathAction = null;
            return;
        }
        orig(self);
    }

    private void OnDashBlockBreak(On.Celeste.DashBlock.orig_Break_Vector2_Vector2_bool_bool orig, DashBlock self, Vector2 from, Vector2 direction, bool playSound, bool playDebrisSound)
    {
        // The original break runs first; only blocks carrying the platform key in their dynamic
        // data notify the stored platform.
        orig(self, from, direction, playSound, playDebrisSound);
        DynamicData dat = DynamicData.For(self);
        if (dat.Data.ContainsKey("BonkersCavePlatformSpawner"))
        {
            BossPlatform plat = dat.Get<BossPlatform>("BonkersCavePlatformSpawner");
            plat?.PlatformBroken();
        }
    }

    private void OnPlayerOnCollideV(On.Celeste.Player.orig_OnCollideV orig, Player self, CollisionData data)
    {
        // Returning early skips the vanilla vertical collision response for custom bumpers; the
        // horizontal hook below does the same.
        if (data.Hit is CustomCardinalBumper)
            return;
        orig(self, data);
    }

    private void OnPlayerOnCollideH(On.Celeste.Player.orig_OnCollideH orig, Player self, CollisionData data)
    {
        if (data.Hit is CustomCardinalBumper)
            return;
        orig(self, data);
    }

    private void OnStaticMoverMove(On.Celeste.StaticMover.orig_Move orig, StaticMover self, Vector2 amount)
    {
        // Power crystals move through their own MoveH and MoveV instead of the default
        // static-mover movement.
        if (self.Entity is PowerCrystal crystal)
        {
            crystal.MoveH(amount.X);
            crystal.MoveV(amount.Y);
        }
        else
        {
            orig(self, amount);
        }
    }
}
