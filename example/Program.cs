// Does the host game's part: a map with a shooter and a hostile pawn, the verb made from its class
// name, a cast started at the enemy, then what was launched.
using RimWorld;
using Verse;

Map map = new Map();
ThingDef pawnDef = new ThingDef { thingClass = typeof(Pawn), category = ThingCategory.Pawn };
Pawn shooter = (Pawn)GenSpawn.Spawn(pawnDef, new IntVec3(0, 0, 0), map);
shooter.faction = new Faction();
shooter.skills = new SkillTracker();
Pawn enemy = (Pawn)GenSpawn.Spawn(pawnDef, new IntVec3(10, 0, 0), map);
enemy.faction = new Faction();

Verb verb = (Verb)Activator.CreateInstance(Type.GetType("Verse.Verb_ShootMultiple, MultipleProjectile"));
verb.caster = shooter;
verb.ownerEquipment = new ThingWithComps();
verb.verbProps = new VerbProperties
{
    defaultProjectile = new ThingDef { thingClass = typeof(Projectile), projectile = new ProjectileProperties() },
    burstShotCount = 3,
    forcedMissRadius = 1f,
    accuracy = 0.6f
};
DebugViewSettings.drawShooting = true;
verb.TryStartCastOn(enemy);

string Cell(IntVec3 cell) => $"({cell.x}, {cell.y}, {cell.z})";
string Name(Thing thing) => thing == shooter ? "shooter" : thing == enemy ? "enemy" : "nothing";
foreach (Projectile projectile in map.things.OfType<Projectile>())
{
    Console.WriteLine($"projectile spawned at {Cell(projectile.Position)}, launched by {Name(projectile.launcher)} at {Cell(projectile.target.Cell)}, meant for {Name(projectile.intendedTarget)}");
}
Console.WriteLine($"shooter: ShotsFired {shooter.records.counts[RecordDefOf.ShotsFired]}, Shooting xp {shooter.skills.xp[SkillDefOf.Shooting]}");
