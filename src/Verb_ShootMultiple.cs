/*
 * Uses the three-projectile cast as a burst weapon: burst size comes from
 * verbProps.burstShotCount, the caster pawn gains shooting skill when warmup ends, and each
 * successful cast adds one to the pawn's ShotsFired record, though it launches three projectiles.
 */
using UnityEngine;
using Verse;
using Verse.Sound;
using RimWorld;

namespace Verse {
    class Verb_ShootMultiple: Verb_LaunchMultipleProjectile {
        protected override int ShotsPerBurst
        {
            get
            {
                return this.verbProps.burstShotCount;
            }
        } //number of shots per burst

        public override void WarmupComplete()
        {
            base.WarmupComplete();
            if (base.CasterIsPawn && base.CasterPawn.skills != null) //pawns learn shooting skill
            {
                // Warmup gives 6 skill points, or 240 when the target is a hostile pawn that is
                // not downed.
                float amount = 6f;
                Pawn pawn = base.currentTarget.Thing as Pawn;
                if (pawn != null && pawn.HostileTo(base.caster) && !pawn.Downed)
                {
                    amount = 240f;
                }
                base.CasterPawn.skills.Learn(SkillDefOf.Shooting, amount, false);
            }
        }
        
        protected override bool TryCastShot()
        {
            // Every shot fired counts once here, whatever its outcome.
            bool fired = base.TryCastShot();
            // A false return from the base cast, such as no line of sight, adds nothing to the
            // record.
            if (fired && base.CasterIsPawn)
            {
                base.CasterPawn.records.Increment(RecordDefOf.ShotsFired);
            }
            return fired;
        }
    }
}
