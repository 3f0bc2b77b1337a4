/*
 * Spawns and respawns a breakable platform: the entity itself never collides and instead adds a
 * DashBlock of its tile type at its own position. After PlatformBroken it waits respawnTime
 * seconds and makes a new block that starts below the level and rises into place.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using MonoMod.Utils;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.BonkersCave.Boss
{
    [CustomEntity("melvariaBonkersCave/BossPlatform")]
    public class BossPlatform : Solid
    {
        private EntityID id;
        private char tiletype;
        private float respawnTime;

        public BossPlatform(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
        {
            id = new EntityID(data.Level.Name, data.ID);
            tiletype = data.Char("tiletype", 'a');
            // Seconds between PlatformBroken and the new block; defaults to 5.
            respawnTime = data.Float("respawnTime", 5f);
            Collidable = false;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            MakePlatform(true, scene);
        }

        public void MakePlatform(bool instant = false, Scene scene = null)
        {
            if (scene == null) scene = Scene;
            if (scene == null) return;

            // Instant blocks appear at the platform position; otherwise the block starts half its
            // height below the level's bottom edge and RiseIn carries it up.
            Vector2 entitySpawnLoc = instant ? Position
                                             : new Vector2(Position.X,
                                                           ((Level)scene).Bounds.Bottom + (Height / 2f));

            DashBlock blk = new DashBlock(entitySpawnLoc, tiletype, Width, Height, false, false, false, id);
            DynamicData data = DynamicData.For(blk);
            // Tags the block with this spawner so code holding only the block can reach it and
            // call PlatformBroken.
            data.Set("BonkersCavePlatformSpawner", this);
            (scene ?? Scene)?.Add(blk);

            // The rise coroutine is added to the block, so it runs on the block's updates.
            if (!instant)
                blk.Add(new Coroutine(RiseIn(blk), true));
        }

        internal void PlatformBroken()
        {
            Add(new Coroutine(RespawnRoutine(), true));
        }

        private IEnumerator RespawnRoutine()
        {
            yield return respawnTime;
            MakePlatform();
        }

        private IEnumerator RiseIn(DashBlock blk)
        {
            // The lerp grows by DeltaTime / 3, so the rise takes 3 seconds; CubeOut front-loads
            // it, e.g. at lerp 0.5 the block has covered 87.5 percent of the distance. LerpSnap
            // rounds to whole pixels and MoveTo moves it as a solid.
            float lerp = 0f;
            Vector2 startPos = blk.Position;
            Vector2 endPos = Position;
            while (lerp < 1f)
            {
                yield return null;
                lerp = Calc.Approach(lerp, 1f, Engine.DeltaTime / 3f);
                Vector2 newPos = Calc.LerpSnap(startPos, endPos, Ease.CubeOut(lerp));
                blk.MoveTo(newPos);
            }
        }
    }
}
