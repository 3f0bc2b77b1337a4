/*
 * Places a boss block from map data without being a block itself: it keeps the rectangle, health,
 * tile types and tag, and Create builds a new BossBlock there and adds it to the scene. With
 * immediate set, one block is made when the spawner is added. FindAndCreate looks up blocks by
 * tag, first returning an existing unbroken block, then asking the first spawner with that tag to
 * build one, or giving null if neither exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Boss
{
    [CustomEntity("melvariaBonkersCave/BossPieceSpawner")]
    [Tracked]
    public class BossBlockSpawner : Entity
    {
        public float Delay { get; private set; }
        public string SpawnerTag { get; private set; }
        internal Vector2 size;
        private float health;
        private char tileType;
        private char reinforcedTileType;
        private bool immediate;

        public BossBlockSpawner(EntityData data, Vector2 offset) :
            base(data.Position + offset)
        {
            // Health is the dash speed needed to break the block; missing attributes fall back to
            // these defaults, with an empty tag.
            health = data.Float("health", 300f);
            size = new Vector2(data.Width, data.Height);
            Delay = data.Float("delay", 0f);
            immediate = data.Bool("immediate", false);
            tileType = data.Char("tiletype", 'a');
            reinforcedTileType = data.Char("reinforcedTileType", 'b');
            SpawnerTag = data.Attr("tag", "");
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            if (immediate)
            {
                Create(null, scene);
            }
        }
        /// <summary>
        /// Every call builds a new block, so repeated calls make duplicates with the same tag; the
        /// scene argument is used when given, otherwise the spawner's own scene.
        /// </summary>
        public BossBlock Create(Action<BossBlock> onBreak=null, Scene scene=null)
        {
            BossBlock block = new BossBlock(Position, size, health, tileType, reinforcedTileType, onBreak, SpawnerTag);
            (scene ?? Scene).Add(block);
            return block;
        }

        public static BossBlock FindAndCreate(Scene scene, string tag, bool checkPreExisting=true)
        {
            if(checkPreExisting)
            {
                // Broken blocks are skipped even if the Tracker still lists them, so a tag only
                // matches a live block.
                Entity e = scene.Tracker.GetEntities<BossBlock>().FirstOrDefault(e =>
                {
                    if (e is BossBlock block) return !block.Broken && block.SpawnerTag == tag;
                    return false;
                });
                if (e is BossBlock block) return block;
            }

            List<Entity> spawners = scene.Tracker.GetEntities<BossBlockSpawner>();
            Entity ents = spawners.FirstOrDefault(p =>
            {
                if (p is BossBlockSpawner block) return block.SpawnerTag == tag;
                return false;
            });
            return (ents as BossBlockSpawner)?.Create(null, scene);
        }
    }
}
