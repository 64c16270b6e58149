// A stand-in for the host game's RimWorld API, not the game: only the members that src/, the
// example and the tests call, written from how they use them.
using UnityEngine;
using Verse;

namespace RimWorld
{
    public class SkillDef { }

    public class RecordDef { }

    public static class SkillDefOf
    {
        public static readonly SkillDef Shooting = new SkillDef();
    }

    public static class RecordDefOf
    {
        public static readonly RecordDef ShotsFired = new RecordDef();
    }

    public class CompChangeableProjectile : ThingComp
    {
        public int loadedCount;
        public void Notify_ProjectileLaunched() { this.loadedCount--; }
    }

    public class CompMannable : ThingComp
    {
        public Pawn ManningPawn;
    }

    public static class MoteMaker
    {
        /// <summary>The game floats the text over the map; here it is a line on the console.</summary>
        public static void ThrowText(Vector3 position, Map map, string text, float timeBeforeStartFadeout) { Console.WriteLine(text); }
    }

    public class ShotReport
    {
        public float ChanceToNotGoWild_IgnoringPosture, ChanceToNotHitCover;
        private List<Thing> covers;

        /// <summary>Cover is what partly fills a cell next to the target; each blocks as much as it fills.</summary>
        public static ShotReport HitReportFor(Thing caster, Verb verb, LocalTargetInfo target)
        {
            List<Thing> covers = caster.Map.things.Where(t => t.def.Fillage == FillCategory.Partial
                && (t.Position - target.Cell).LengthHorizontalSquared <= 2).ToList();
            return new ShotReport
            {
                ChanceToNotGoWild_IgnoringPosture = verb.verbProps.accuracy,
                ChanceToNotHitCover = covers.Aggregate(1f, (chance, cover) => chance * (1f - cover.def.fillPercent)),
                covers = covers
            };
        }

        public Thing GetRandomCoverToMissInto() => this.covers[Rand.Range(0, this.covers.Count)];
    }
}
