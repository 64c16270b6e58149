// A stand-in for the host game's engine and its Verse API, not the game: only the members that
// src/, the example and the tests call, written from how they use them.
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z);
}

namespace Verse.Sound
{
    public static class SoundStarter { }
}

namespace Verse
{
    public record struct IntVec3(int x, int y, int z)
    {
        public int LengthHorizontalSquared => x * x + z * z;
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;
        private IntVec3 cell;
        public bool HasThing => this.Thing != null;
        public IntVec3 Cell => this.HasThing ? this.Thing.Position : this.cell;
        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { Thing = thing };
        public static implicit operator LocalTargetInfo(IntVec3 cell) => new LocalTargetInfo { cell = cell };
    }

    public class Map
    {
        public List<Thing> things = new List<Thing>();
    }

    public class Faction { }

    public enum ThingCategory { None, Pawn }

    public enum FillCategory { None, Partial, Full }

    public class ProjectileProperties
    {
        public bool flyOverhead;
    }

    public class ThingDef
    {
        public Type thingClass = typeof(Thing);
        public ThingCategory category;
        public ProjectileProperties projectile;
        public FillCategory Fillage;
        public float fillPercent;
    }

    public class Thing
    {
        public ThingDef def;
        public Map Map;
        public IntVec3 Position;
        public Faction faction;
        public Vector3 DrawPos => new Vector3(this.Position.x + 0.5f, this.Position.y, this.Position.z + 0.5f);
        public T TryGetComp<T>() where T : ThingComp => (this as ThingWithComps)?.GetComp<T>();
        /// <summary>
        /// Any two different non-null factions count as hostile in this stub; the game instead
        /// looks up the relation between the two factions, so distinct factions there can be
        /// allied.
        /// </summary>
        public bool HostileTo(Thing other) => this.faction != null && other.faction != null && this.faction != other.faction;
    }

    public class ThingComp { }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();
        public T GetComp<T>() where T : ThingComp => this.comps.OfType<T>().FirstOrDefault();
    }

    public class SkillTracker
    {
        public Dictionary<SkillDef, float> xp = new Dictionary<SkillDef, float>();
        /// <summary>
        /// Ignores direct and adds the amount as given, whereas the game's skill record scales
        /// positive gains by a learn-rate factor first.
        /// </summary>
        public void Learn(SkillDef skill, float amount, bool direct) { this.xp[skill] = this.xp.GetValueOrDefault(skill) + amount; }
    }

    public class RecordTracker
    {
        public Dictionary<RecordDef, int> counts = new Dictionary<RecordDef, int>();
        public void Increment(RecordDef record) { this.counts[record] = this.counts.GetValueOrDefault(record) + 1; }
    }

    public class Pawn : ThingWithComps
    {
        public SkillTracker skills;
        public RecordTracker records = new RecordTracker();
        public bool Downed;
    }

    public static class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 cell, Map map)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    /// <summary>Keeps what it was launched with; its flight and impact are the game's.</summary>
    public class Projectile : Thing
    {
        public bool FreeIntercept, InterceptWalls;
        public Thing ThingToNeverIntercept, launcher, equipment, intendedTarget;
        public Vector3 origin;
        public LocalTargetInfo target;

        public void Launch(Thing launcher, Vector3 origin, LocalTargetInfo target, Thing equipment, Thing intendedTarget)
        {
            (this.launcher, this.origin, this.target, this.equipment, this.intendedTarget) = (launcher, origin, target, equipment, intendedTarget);
        }
    }

    public static class Rand
    {
        private static Random random = new Random();
        public static int Seed { set { random = new Random(value); } }
        public static float Value => random.NextSingle();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class GenRadial
    {
        public static IntVec3[] RadialPattern = (from x in Enumerable.Range(-20, 41) from z in Enumerable.Range(-20, 41)
                                                 orderby x * x + z * z select new IntVec3(x, 0, z)).ToArray();
        public static int NumCellsInRadius(float radius) => RadialPattern.Count(c => c.LengthHorizontalSquared <= radius * radius);
    }

    public record struct ShootLine(IntVec3 Source, IntVec3 Dest)
    {
        public void ChangeDestToMissWild() { this.Dest += GenRadial.RadialPattern[Rand.Range(1, GenRadial.NumCellsInRadius(2f))]; }
    }

    public static class DebugViewSettings
    {
        public static bool drawShooting;
    }

    public class VerbProperties
    {
        public bool stopBurstWithoutLos;
        public float forcedMissRadius, accuracy = 1f;
        public int burstShotCount = 1;
        public ThingDef defaultProjectile;
    }

    public abstract class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;
        public ThingWithComps ownerEquipment;
        protected LocalTargetInfo currentTarget;
        protected bool canFreeInterceptNow = true;
        public bool CasterIsPawn => this.caster is Pawn;
        public Pawn CasterPawn => this.caster as Pawn;
        protected virtual int ShotsPerBurst => 1;

        protected abstract bool TryCastShot();

        /// <summary>Fires the burst; it ends at the first shot that fails.</summary>
        public virtual void WarmupComplete()
        {
            // The game spaces a burst's shots across ticks after a warmup; this stub fires every
            // shot in one loop within the same call.
            for (int i = 0; i < this.ShotsPerBurst; i++)
            {
                if (!this.TryCastShot())
                {
                    break;
                }
            }
        }

        /// <summary>The game's start of a cast: here warmup completes at once.</summary>
        public void TryStartCastOn(LocalTargetInfo target)
        {
            this.currentTarget = target;
            this.WarmupComplete();
        }

        /// <summary>A line from root to the target's cell; false when a cell between them is fully filled.</summary>
        public bool TryFindShootLineFromTo(IntVec3 root, LocalTargetInfo target, out ShootLine line)
        {
            // Walks only the straight line from root and never checks range; the game also tries
            // lean-out cells beside the caster before reporting no line.
            line = new ShootLine(root, target.Cell);
            IntVec3 d = target.Cell - root;
            int steps = Math.Max(Math.Abs(d.x), Math.Abs(d.z));
            for (int i = 1; i < steps; i++)
            {
                IntVec3 cell = root + new IntVec3((int)Math.Round((double)d.x * i / steps), 0, (int)Math.Round((double)d.z * i / steps));
                if (this.caster.Map.things.Any(t => t.Position == cell && t.def.Fillage == FillCategory.Full))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public abstract class Verb_LaunchProjectile : Verb
    {
        public ThingDef Projectile => this.verbProps.defaultProjectile;
    }
}
