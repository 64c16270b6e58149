/*
 * Fires three projectiles of the verb's projectile def in one cast, all sent along one outcome
 * rolled once per call: a forced miss around the target, a wild miss, a shot into cover, or a
 * direct hit. TryCastShot returns false before spawning anything when the target thing is on
 * another map, no projectile def exists, or line of sight is required but the first shoot line
 * search fails. Otherwise it spawns all three projectiles, resolves the launcher and equipment,
 * and launches them, returning true. The rolls and thresholds follow those of a single-shot
 * launch, applied to each of the three projectiles.
 */
using System;
using UnityEngine;
using Verse;
using Verse.Sound;
using RimWorld;

namespace Verse
{
    public class Verb_LaunchMultipleProjectile : Verb_LaunchProjectile
    {
        //shoots multiple projectiles at the target
        protected override bool TryCastShot() {
            // A cell target has no thing, so it skips this map check.
            if (base.currentTarget.HasThing && base.currentTarget.Thing.Map != base.caster.Map) //target is in another map
            {
                return false;
            }
            ThingDef projectileDef = this.Projectile;
            // A null projectile def ends the cast with false, so no projectile is spawned.
            if (projectileDef == null)
            {
                return false;
            }
            ShootLine shootLine; ShootLine shootLine2; ShootLine shootLine3; //one shoot line per projectile
            // Only the first search's result is kept; the other two fill their own lines from the
            // same origin and target, and their success is ignored.
            bool hasLineOfSight = base.TryFindShootLineFromTo(base.caster.Position, base.currentTarget, out shootLine); //find at least 1 way to hit
            base.TryFindShootLineFromTo(base.caster.Position, base.currentTarget, out shootLine2);
            base.TryFindShootLineFromTo(base.caster.Position, base.currentTarget, out shootLine3);
            // When stopBurstWithoutLos is off, firing goes on without line of sight, using
            // whatever lines the searches produced.
            if (this.verbProps.stopBurstWithoutLos && !hasLineOfSight) //no line of sight - stop
            {
                return false;
            }
            if (this.ownerEquipment != null)
            {
                // The comp is notified once per cast, though three projectiles leave.
                CompChangeableProjectile comp = this.ownerEquipment.GetComp<CompChangeableProjectile>();
                if (comp != null)
                {
                    comp.Notify_ProjectileLaunched();
                }
            }
            Thing launcher = caster; //the launcher: the caster, or the pawn manning it
            Thing equipment = ownerEquipment;
            // For a manned caster, the pawn is passed as launcher and the caster itself as the
            // equipment.
            CompMannable compMannable = caster.TryGetComp<CompMannable>();
            if (compMannable != null && compMannable.ManningPawn != null) //a manned caster fires through its manning pawn
            {
                launcher = compMannable.ManningPawn;
                equipment = caster;
            }
            // Each projectile spawns at its own line source but is launched from this single draw
            // position.
            Vector3 drawPos = caster.DrawPos;
            Projectile projectile1 = (Projectile)GenSpawn.Spawn(projectileDef, shootLine.Source, caster.Map);
            Projectile projectile2 = (Projectile)GenSpawn.Spawn(projectileDef, shootLine2.Source, caster.Map);
            Projectile projectile3 = (Projectile)GenSpawn.Spawn(projectileDef, shootLine3.Source, caster.Map);
            // Overhead projectiles never get free intercept, even when canFreeInterceptNow is
            // true.
            projectile1.FreeIntercept = (canFreeInterceptNow && !projectile1.def.projectile.flyOverhead);
            projectile2.FreeIntercept = (canFreeInterceptNow && !projectile2.def.projectile.flyOverhead);
            projectile3.FreeIntercept = (canFreeInterceptNow && !projectile3.def.projectile.flyOverhead);
            // Forced misses are considered only when forcedMissRadius exceeds 0.5.
            if (this.verbProps.forcedMissRadius > 0.5f)
            {
                // Example: target 4 cells straight away gives 16, which falls in the under-25
                // band, so missRadius is half of forcedMissRadius; with a radius of 3 that is 1.5,
                // above 0.5, so a miss is rolled. Targets closer than 3 cells get 0 and are never
                // forced to miss.
                float distanceSquared = (currentTarget.Cell - caster.Position).LengthHorizontalSquared;
                float missRadius;
                if (distanceSquared < 9f)
                {
                    missRadius = 0f;
                }
                else if (distanceSquared < 25f)
                {
                    missRadius = verbProps.forcedMissRadius * 0.5f;
                }
                else if (distanceSquared < 49f)
                {
                    missRadius = verbProps.forcedMissRadius * 0.8f;
                }
                else
                {
                    missRadius = verbProps.forcedMissRadius * 1f;
                }
                if (missRadius > 0.5f)
                {
                    // The index range comes from the full forcedMissRadius; the scaled missRadius
                    // only decides whether the roll happens.
                    int numCellsInRadius = GenRadial.NumCellsInRadius(verbProps.forcedMissRadius);
                    int radialIndex = Rand.Range(0, numCellsInRadius); //0 hits, >0 misses
                    // Index 0 is the target cell itself, so that case falls through to the normal
                    // hit rolls.
                    if (radialIndex > 0) //force the projectiles to miss around the target cell
                    {
                        if (DebugViewSettings.drawShooting) { MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToForRad", -1f); } //debugging

                        // All three projectiles head for this same cell.
                        IntVec3 forcedMissTarget = currentTarget.Cell + GenRadial.RadialPattern[radialIndex];
                        if (currentTarget.HasThing)
                        {
                            // Marking the target as never intercepted keeps a deliberate miss from
                            // landing on it.
                            projectile1.ThingToNeverIntercept = currentTarget.Thing;
                            projectile2.ThingToNeverIntercept = currentTarget.Thing;
                            projectile3.ThingToNeverIntercept = currentTarget.Thing;
                        }

                        // Ground projectiles on a miss can be stopped by walls; overhead ones are
                        // left unchanged.
                        if (!projectile1.def.projectile.flyOverhead)
                        {
                            projectile1.InterceptWalls = true;
                        }
                        if (!projectile2.def.projectile.flyOverhead)
                        {
                            projectile2.InterceptWalls = true;
                        }
                        if (!projectile3.def.projectile.flyOverhead)
                        {
                            projectile3.InterceptWalls = true;
                        }
                        projectile1.Launch(launcher, drawPos, forcedMissTarget, equipment, currentTarget.Thing);
                        projectile2.Launch(launcher, drawPos, forcedMissTarget, equipment, currentTarget.Thing);
                        projectile3.Launch(launcher, drawPos, forcedMissTarget, equipment, currentTarget.Thing);
                        return true;
                    }
                }
            }
            
            // The hit report is computed only when no forced miss was launched.
            ShotReport shotReport = ShotReport.HitReportFor(caster, this, currentTarget);
            // Example: a 0.8 chance not to go wild means a roll above 0.8, about 20 percent, sends
            // all three wild.
            if (Rand.Value > shotReport.ChanceToNotGoWild_IgnoringPosture) //chance to go wild
            {
                if (DebugViewSettings.drawShooting) { MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToWild", -1f); }

                // Each line gets its own call, so the three wild destinations are set
                // independently.
                shootLine.ChangeDestToMissWild();
                shootLine2.ChangeDestToMissWild();
                shootLine3.ChangeDestToMissWild();

                if (currentTarget.HasThing)
                {
                    projectile1.ThingToNeverIntercept = currentTarget.Thing;
                    projectile2.ThingToNeverIntercept = currentTarget.Thing;
                    projectile3.ThingToNeverIntercept = currentTarget.Thing;
                }

                if (!projectile1.def.projectile.flyOverhead)
                {
                    projectile1.InterceptWalls = true;
                }
                if (!projectile2.def.projectile.flyOverhead)
                {
                    projectile2.InterceptWalls = true;
                }
                if (!projectile3.def.projectile.flyOverhead)
                {
                    projectile3.InterceptWalls = true;
                }
                projectile1.Launch(launcher, drawPos, shootLine.Dest, equipment, currentTarget.Thing); 
                projectile2.Launch(launcher, drawPos, shootLine2.Dest, equipment, currentTarget.Thing);
                projectile3.Launch(launcher, drawPos, shootLine3.Dest, equipment, currentTarget.Thing);
                return true;
            }
            // A roll above ChanceToNotHitCover sends the shots into cover, but only for pawn
            // targets; for any other target the roll changes nothing and control reaches the hit
            // path.
            if (Rand.Value > shotReport.ChanceToNotHitCover) //chance to hit cover
            {
                if (DebugViewSettings.drawShooting) { MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToCover", -1f); }

                if (currentTarget.Thing != null && currentTarget.Thing.def.category == ThingCategory.Pawn)
                {
                    // One cover thing is picked and shared by all three projectiles.
                    Thing randomCoverToMissInto = shotReport.GetRandomCoverToMissInto();
                    if (!projectile1.def.projectile.flyOverhead)
                    {
                        projectile1.InterceptWalls = true;
                    }
                    if (!projectile2.def.projectile.flyOverhead)
                    {
                        projectile2.InterceptWalls = true;
                    }
                    if (!projectile3.def.projectile.flyOverhead)
                    {
                        projectile3.InterceptWalls = true;
                    }
                    projectile1.Launch(launcher, drawPos, randomCoverToMissInto, equipment, currentTarget.Thing);
                    projectile2.Launch(launcher, drawPos, randomCoverToMissInto, equipment, currentTarget.Thing);
                    projectile3.Launch(launcher, drawPos, randomCoverToMissInto, equipment, currentTarget.Thing);
                    return true;
                }
            }
            if (DebugViewSettings.drawShooting) { MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToHit", -1f); }
            // Walls intercept on a hit only when the target is a bare cell or a thing with full
            // fillage.
            if (!projectile1.def.projectile.flyOverhead)
            {
                projectile1.InterceptWalls = (!currentTarget.HasThing || currentTarget.Thing.def.Fillage == FillCategory.Full);
            }
            // A thing target is passed whole so the projectile aims at the thing; a cell target
            // uses the line's destination.
            if (currentTarget.Thing != null)
            {
                projectile1.Launch(launcher, drawPos, currentTarget, equipment, currentTarget.Thing);
            }
            else
            {
                projectile1.Launch(launcher, drawPos, shootLine.Dest, equipment, currentTarget.Thing);
            }
            // 2
            if (DebugViewSettings.drawShooting) { MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToHit", -1f); }
            // The second projectile repeats the first one's hit setup with its own shoot line.
            if (!projectile2.def.projectile.flyOverhead)
            {
                projectile2.InterceptWalls = (!currentTarget.HasThing || currentTarget.Thing.def.Fillage == FillCategory.Full);
            }
            if (currentTarget.Thing != null)
            {
                projectile2.Launch(launcher, drawPos, currentTarget, equipment, currentTarget.Thing);
            }
            else
            {
                projectile2.Launch(launcher, drawPos, shootLine2.Dest, equipment, currentTarget.Thing);
            }
            // 3
            if (DebugViewSettings.drawShooting) { MoteMaker.ThrowText(caster.DrawPos, caster.Map, "ToHit", -1f); }
            // The third projectile repeats the same hit setup with its own shoot line.
            if (!projectile3.def.projectile.flyOverhead)
            {
                projectile3.InterceptWalls = (!currentTarget.HasThing || currentTarget.Thing.def.Fillage == FillCategory.Full);
            }
            if (currentTarget.Thing != null)
            {
                projectile3.Launch(launcher, drawPos, currentTarget, equipment, currentTarget.Thing);
            }
            else
            {
                projectile3.Launch(launcher, drawPos, shootLine3.Dest, equipment, currentTarget.Thing);
            }
            // Reaching here means all three projectiles were launched toward the target.
            return true;
        }
    }
}
