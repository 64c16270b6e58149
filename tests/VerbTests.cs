/*
 * Drives two multi-projectile verbs through the stub map and asserts what each cast leaves behind.
 * xUnit builds a new instance per test, so the constructor gives every test a fresh map with a
 * shooter at (0,0,0) and a hostile enemy at (10,0,0), and the same random stream. Fire notes how
 * many things the map held, starts the cast, and returns only what the cast added. AllAt then
 * checks a burst of three projectiles aimed at one target, while the other asserts read launcher,
 * equipment, interception flags, records and skill xp.
 */
using RimWorld;
using Verse;
using Xunit;

// One class: Rand is static and seeded, so these tests must not run in parallel.
public class VerbTests
{
    private static readonly ThingDef PawnDef = new ThingDef { thingClass = typeof(Pawn), category = ThingCategory.Pawn };
    private static readonly ThingDef Bullet = new ThingDef { thingClass = typeof(Projectile), projectile = new ProjectileProperties() };
    private readonly Map map = new Map();
    private readonly ThingWithComps gun = new ThingWithComps();
    private readonly Pawn shooter, enemy;

    public VerbTests()
    {
        // Reseeding per instance makes wild and forced-miss cells the same whatever test ran
        // first.
        Rand.Seed = 1;
        this.shooter = this.Spawn<Pawn>(PawnDef, 0, 0);
        this.shooter.faction = new Faction();
        this.shooter.skills = new SkillTracker();
        this.enemy = this.Spawn<Pawn>(PawnDef, 10, 0);
        this.enemy.faction = new Faction();
    }

    private T Spawn<T>(ThingDef def, int x, int z) where T : Thing => (T)GenSpawn.Spawn(def, new IntVec3(x, 0, z), this.map);

    /// <summary>
    /// Each verb gets its own VerbProperties, so a test's edits to verbProps stay local, but the
    /// gun and the static Bullet def are shared, so tests replace defaultProjectile instead of
    /// changing Bullet.
    /// </summary>
    private T Make<T>() where T : Verb, new() => new T { caster = this.shooter, ownerEquipment = this.gun, verbProps = new VerbProperties { defaultProjectile = Bullet } };

    private List<Projectile> Fire(Verb verb, LocalTargetInfo target)
    {
        int before = this.map.things.Count;
        verb.TryStartCastOn(target);
        // GenSpawn appends to map.things, so Skip(before) yields exactly what this cast spawned;
        // Cast throws if the cast spawned anything that is not a Projectile.
        return this.map.things.Skip(before).Cast<Projectile>().ToList();
    }

    private static void AllAt(List<Projectile> shots, LocalTargetInfo target)
    {
        Assert.Equal(3, shots.Count);
        // Comparing Thing and Cell together works for both kinds of target: a cell target has a
        // null Thing, and a thing target's Cell is its Position.
        Assert.All(shots, p => Assert.Equal((target.Thing, target.Cell), (p.target.Thing, p.target.Cell)));
    }

    [Fact]
    public void HitLaunchesAllThreeFromTheCasterAtTheTarget()
    {
        List<Projectile> shots = this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), this.enemy);
        AllAt(shots, this.enemy);
        Assert.All(shots, p => Assert.Equal((this.shooter.Position, this.shooter, this.shooter.DrawPos, this.gun, this.enemy),
            (p.Position, p.launcher, p.origin, p.equipment, p.intendedTarget)));
        // Projectiles from the first cast stay on the map, but Fire skips them, so only the
        // cell-targeted burst is checked.
        AllAt(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), new IntVec3(3, 0, 8)), new IntVec3(3, 0, 8));
    }

    [Fact]
    public void ForcedMissSendsAllThreeToOneCellInsideTheRadius()
    {
        Verb_LaunchMultipleProjectile verb = this.Make<Verb_LaunchMultipleProjectile>();
        verb.verbProps.forcedMissRadius = 3f;
        List<Projectile> shots = this.Fire(verb, this.enemy);
        IntVec3 miss = shots[0].target.Cell;
        AllAt(shots, miss);
        Assert.NotEqual(this.enemy.Position, miss);
        // With radius 3 the miss cell must lie within squared distance 3*3 = 9 of the enemy and
        // not on it, hence the band 1 to 9.
        Assert.InRange((miss - this.enemy.Position).LengthHorizontalSquared, 1, 9);
        Assert.All(shots, p => Assert.True(p.ThingToNeverIntercept == this.enemy && p.InterceptWalls));
    }

    [Fact]
    public void WildShotsLandNearButNeverOnTheTarget()
    {
        Verb_LaunchMultipleProjectile verb = this.Make<Verb_LaunchMultipleProjectile>();
        verb.verbProps.accuracy = 0f;
        List<Projectile> shots = this.Fire(verb, this.enemy);
        Assert.Equal(3, shots.Count);
        // The band matches the stub's ShootLine.ChangeDestToMissWild: RadialPattern index 0 is the
        // zero offset and is skipped, and NumCellsInRadius(2) keeps offsets to squared length 2*2
        // = 4.
        Assert.All(shots, p => Assert.InRange((p.target.Cell - this.enemy.Position).LengthHorizontalSquared, 1, 4));
        Assert.All(shots, p => Assert.True(p.ThingToNeverIntercept == this.enemy && p.InterceptWalls && !p.target.HasThing));
    }

    [Fact]
    public void CoverCatchesShotsAtPawnsOnly()
    {
        ThingDef wallDef = new ThingDef { Fillage = FillCategory.Partial, fillPercent = 1f };
        // The wall at (9,0,0) is one cell from the enemy, squared distance 1 <= 2, and fillPercent
        // 1 makes ChanceToNotHitCover 1 * (1 - 1) = 0, so all three shots are expected to hit it.
        Thing cover = this.Spawn<Thing>(wallDef, 9, 0);
        AllAt(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), this.enemy), cover);
        // The crate has the default category None, so though the wall at (9,0,5) is just as close,
        // shots are expected to reach the crate itself.
        Thing crate = this.Spawn<Thing>(new ThingDef(), 9, 6);
        this.Spawn<Thing>(wallDef, 9, 5);
        AllAt(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), crate), crate);
    }

    [Fact]
    public void RefusedShotsSpawnNothing()
    {
        Thing elsewhere = GenSpawn.Spawn(PawnDef, new IntVec3(1, 0, 0), new Map());
        Assert.Empty(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), elsewhere));
        Verb_LaunchMultipleProjectile unloaded = this.Make<Verb_LaunchMultipleProjectile>();
        unloaded.verbProps.defaultProjectile = null;
        Assert.Empty(this.Fire(unloaded, this.enemy));
        // On the line from (0,0,0) to (10,0,0) steps is 10, and i = 5 lands on (5,0,0), so
        // TryFindShootLineFromTo returns false.
        this.Spawn<Thing>(new ThingDef { Fillage = FillCategory.Full }, 5, 0);
        Verb_LaunchMultipleProjectile blocked = this.Make<Verb_LaunchMultipleProjectile>();
        blocked.verbProps.stopBurstWithoutLos = true;
        Assert.Empty(this.Fire(blocked, this.enemy));
        // Without stopBurstWithoutLos the blocked line still launches all three.
        AllAt(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), this.enemy), this.enemy);
    }

    [Fact]
    public void MannedCasterFiresThroughItsPawnAndUsesOneRoundPerShot()
    {
        ThingWithComps turret = this.Spawn<ThingWithComps>(new ThingDef { thingClass = typeof(ThingWithComps) }, 0, 1);
        turret.comps.Add(new CompMannable { ManningPawn = this.shooter });
        CompChangeableProjectile ammo = new CompChangeableProjectile { loadedCount = 5 };
        this.gun.comps.Add(ammo);
        Verb_LaunchMultipleProjectile verb = this.Make<Verb_LaunchMultipleProjectile>();
        verb.caster = turret;
        Assert.All(this.Fire(verb, this.enemy), p => Assert.Equal<(Thing, Thing)>((this.shooter, turret), (p.launcher, p.equipment)));
        // One cast of three projectiles is expected to draw a single round, taking the count from
        // 5 to 4.
        Assert.Equal(4, ammo.loadedCount);
    }

    [Theory]
    [InlineData(1f)]
    [InlineData(0f)]
    public void BurstFiresNineAndCountsEachShotOnce(float accuracy)
    {
        Verb_ShootMultiple verb = this.Make<Verb_ShootMultiple>();
        verb.verbProps.burstShotCount = 3;
        verb.verbProps.accuracy = accuracy;
        // Three shots of three projectiles each give 9, while ShotsFired counts shots, not
        // projectiles, so it reads 3 for either accuracy.
        Assert.Equal(9, this.Fire(verb, this.enemy).Count);
        Assert.Equal(3, this.shooter.records.counts[RecordDefOf.ShotsFired]);
    }

    private class CountedVerb : Verb_ShootMultiple
    {
        public int shots;
        /// <summary>
        /// Counting before delegating shows how many times the burst loop called TryCastShot.
        /// </summary>
        protected override bool TryCastShot() { this.shots++; return base.TryCastShot(); }
    }

    [Fact]
    public void BurstEndsAtTheFirstFailedShotAndCountsNothing()
    {
        this.Spawn<Thing>(new ThingDef { Fillage = FillCategory.Full }, 5, 0);
        CountedVerb verb = this.Make<CountedVerb>();
        verb.verbProps.burstShotCount = 3;
        verb.verbProps.stopBurstWithoutLos = true;
        Assert.Empty(this.Fire(verb, this.enemy));
        // WarmupComplete breaks at the first false, so the burst stops after one call, and no
        // ShotsFired entry is ever created.
        Assert.Equal(1, verb.shots);
        Assert.Empty(this.shooter.records.counts);
    }

    [Theory]
    [InlineData(2, 20f)]
    [InlineData(4, 1f)]
    public void ForcedMissBandsSpareShortShots(int distance, float radius)
    {
        // Both cases keep a forced-miss radius yet expect every projectile to stay on the enemy:
        // one at distance 2 with radius 20, one at distance 4 with radius 1.
        this.enemy.Position = new IntVec3(distance, 0, 0);
        Verb_ShootMultiple verb = this.Make<Verb_ShootMultiple>();
        verb.verbProps.burstShotCount = 3;
        verb.verbProps.forcedMissRadius = radius;
        Assert.All(this.Fire(verb, this.enemy), p => Assert.Equal(this.enemy, p.target.Thing));
    }

    [Fact]
    public void HitInterceptsWallsAtCellsAndFullThingsOnly()
    {
        // A bare cell target expects both InterceptWalls and FreeIntercept, a Full-fill thing
        // expects InterceptWalls, a pawn expects no InterceptWalls, and a flyOverhead projectile
        // expects neither flag.
        Assert.All(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), new IntVec3(0, 0, 5)), p => Assert.True(p.InterceptWalls && p.FreeIntercept));
        Thing full = this.Spawn<Thing>(new ThingDef { Fillage = FillCategory.Full }, 5, 5);
        Assert.All(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), full), p => Assert.True(p.InterceptWalls));
        Assert.All(this.Fire(this.Make<Verb_LaunchMultipleProjectile>(), this.enemy), p => Assert.False(p.InterceptWalls));
        Verb_LaunchMultipleProjectile mortar = this.Make<Verb_LaunchMultipleProjectile>();
        mortar.verbProps.defaultProjectile = new ThingDef { thingClass = typeof(Projectile), projectile = new ProjectileProperties { flyOverhead = true } };
        Assert.All(this.Fire(mortar, new IntVec3(0, 0, 5)), p => Assert.False(p.InterceptWalls || p.FreeIntercept));
    }

    [Theory]
    [InlineData(false, false, 240f)]
    [InlineData(true, false, 6f)]
    [InlineData(false, true, 6f)]
    public void WarmupTeachesShootingByTarget(bool downed, bool friendly, float xp)
    {
        this.enemy.Downed = downed;
        // Reusing the shooter's Faction object makes the stub's HostileTo false, since it compares
        // faction references.
        this.enemy.faction = friendly ? this.shooter.faction : this.enemy.faction;
        this.Fire(this.Make<Verb_ShootMultiple>(), this.enemy);
        // A hostile standing enemy is expected to teach 240, while a downed or friendly one
        // teaches 6.
        Assert.Equal(xp, this.shooter.skills.xp[SkillDefOf.Shooting]);
    }

    [Fact]
    public void CellTargetTeachesSixAndAShooterWithoutSkillsStillFires()
    {
        this.Fire(this.Make<Verb_ShootMultiple>(), new IntVec3(0, 0, 5));
        Assert.Equal(6f, this.shooter.skills.xp[SkillDefOf.Shooting]);
        // With skills null the cast still launches its three projectiles.
        this.shooter.skills = null;
        Assert.Equal(3, this.Fire(this.Make<Verb_ShootMultiple>(), this.enemy).Count);
    }
}
