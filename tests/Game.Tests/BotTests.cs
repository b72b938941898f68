/*
 * xUnit tests that drive single zombie bots through the shared loaded level. Each resets the level
 * and the cover and attack-point claims, seeds both random generators, places one player target
 * and then steps the bot with Tick, which also lets CoverPoints settle pending cover requests. The
 * tests check the bot's state changes and how cover, spawn and attack points are claimed and
 * freed. Game state is static and shared, so a test that changes the player or AIBase.Owner puts
 * them back.
 */
using System;
using Microsoft.Xna.Framework;
using IxdaTra;
using DataContent;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel and share one GameFixture, which matters
/// because the level and players they touch are static.
/// </summary>
[Collection("Game")]
public sealed class BotTests
{
    private readonly GameFixture fixture;

    public BotTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Elapsed time is one fixed engine step and total time is zero; CoverPoints.Update is given
    /// this each tick.
    /// </summary>
    private static readonly GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(EndGameEngine.fFIXED_TIME_STEP));

    /// <summary>
    /// Reloads the level and frees every cover and attack point, so no claim survives from an
    /// earlier test. Seeding both generators with 3 makes the bots' random choices repeat from run
    /// to run, and player 0 is healed because another test drops its health to 1.
    /// </summary>
    private void Prepare()
    {
        fixture.LoadLevel();
        CoverPoints.ResetCoverPoints();
        SpawnPoints.ResetAttackPoints();
        AIStateMachine.RandGenerator = new Random(3);
        BaseData.RandGenerator = new Random(3);
        LevelBaseMenu.Players[0].Health = 100;
    }

    /// <summary>
    /// FireResponseTimer is set after Spawn, as the last step, so tests always start with it at
    /// zero whatever Spawn leaves.
    /// </summary>
    private static ZombieCharacter Bot(AIBotStates state, Vector3 position)
    {
        ZombieCharacter bot = new ZombieCharacter(true);
        bot.Health = 100;
        bot.State = state;
        bot.Position = position;
        bot.Direction = Vector3.UnitZ;
        bot.Spawn();
        bot.FireResponseTimer = 0;
        return bot;
    }

    /// <summary>
    /// Leaves exactly one target in the shared list, tied to player 0, so calling this again moves
    /// the only thing a bot can aim at.
    /// </summary>
    private static void Target(Vector3 position)
    {
        BaseData.TagetsList.Clear();
        TargetStructure target = new TargetStructure();
        target.TargetPriority = TargetTypes.PlayerTarget;
        target.Position = position;
        target.Player = LevelBaseMenu.Players[0];
        BaseData.TagetsList.Add(target);
    }

    /// <summary>
    /// One update of the bot as the wave controller runs it, with the cover points'.
    /// </summary>
    private static void Tick(ZombieCharacter bot)
    {
        // The route budget is refilled to 8 each tick, so a budget another test left at 0 or 1
        // can't stop this bot from routing.
        dtStatNavMesh.MaxRoutesThisUpdate = 8;
        bot.Update(EndGameEngine.fFIXED_TIME_STEP, 0, true);
        // Cover asks are settled here, after the bot's update; elsewhere RequestCoverPosition
        // likewise takes effect only at CoverPoints.Update.
        CoverPoints.Update(step);
    }

    private static ZombieCharacter BotInCover(Vector3 target)
    {
        Target(target);
        ZombieCharacter bot = Bot(AIBotStates.COVER_POINT, new Vector3(-500, 0, -3620));
        // Once Update grants cover, the bot is moved straight onto its cover position, so the
        // tests start with a bot already in cover instead of walking it there.
        CoverPoints.RequestCoverPosition(bot, false, false);
        CoverPoints.Update(step);
        bot.Position = bot.coverPosition;
        return bot;
    }

    [Fact]
    public void SpawnedBotWalksItsRouteIntoCoverFacingItsTarget()
    {
        fixture.Run(delegate
        {
            Prepare();
            Target(new Vector3(0, 170, 0));
            // The bot starts about 3536 units across the ground from the target at the origin
            // (2500 on X and on Z).
            ZombieCharacter bot = Bot(AIBotStates.WalkToCover, new Vector3(2500, 0, -2500));
            for (int i = 0; i < 900 && bot.State == AIBotStates.PopOut; i++)
            {
                Tick(bot);
            }
            Assert.Equal(AIBotStates.COVER_POINT, bot.State);
            Assert.True(bot.coverPositionAquired);
            // Y is dropped so only the horizontal gap counts; the bot must stand within 60 units
            // of its cover point.
            Vector3 left = bot.coverPosition - bot.Position;
            left.Y = 0;
            Assert.True(left.Length() < 60);
            // State 1 marks a cover point as held and 0 as free, as the reposition test shows.
            Assert.Equal(1, CoverPoints.Points[bot.coverPositionIndex].State());
            // If both vectors are unit length, a dot product of at least 0.7 puts the cover
            // direction within about 45.6 degrees of the line from the pop-out position toward the
            // target.
            Assert.True(Vector3.Dot(Vector3.Normalize(new Vector3(0, 0, 0) - bot.popoutPosition), bot.coverDirection) >= 0.7f);
        });
    }

    [Fact]
    public void BotInCoverChargesATargetThatComesClose()
    {
        fixture.Run(delegate
        {
            Prepare();
            // The target is 220 units from where the bot was created, at z -3620.
            ZombieCharacter bot = BotInCover(new Vector3(-500, 170, -3400));
            // Captured before the tick, so the check below is made on the cover the bot held even
            // if charging changes its index.
            int cover = bot.coverPositionIndex;
            Tick(bot);
            Assert.Equal(AIBotStates.CHARGE, bot.State);
            Assert.False(bot.Weapon.IsReloading);
            Assert.Equal(0, CoverPoints.Points[cover].State());
        });
    }

    [Fact]
    public void BotInCoverWithoutSightGoesOnTheAttack()
    {
        fixture.Run(delegate
        {
            Prepare();
            // The target is 2280 units beyond where the bot was created.
            ZombieCharacter bot = BotInCover(new Vector3(-500, 170, -5900));
            // Reaching cover it takes the cover pose and keeps it.
            Tick(bot);
            Tick(bot);
            Assert.NotEqual(WeaponAnim.Walk, bot.CurrentAnimation);
            for (int i = 0; i < 500 && bot.State == AIBotStates.COVER_POINT; i++)
            {
                Tick(bot);
            }
            Assert.Equal(AIBotStates.ATTACK_COVER, bot.State);
            Assert.False(bot.coverPositionAquired);
            // A range is checked, not a value, because the bot leaves cover after a varying number
            // of ticks.
            Assert.InRange(bot.attackRollTimer, 2.9f, 6.0f);
        });
    }

    [Fact]
    public void AttackingBotClaimsTheAttackPointNearestItsTargetAndRoutesThere()
    {
        fixture.Run(delegate
        {
            Prepare();
            // The target is about 141 units from attack point 0 at (2500, 0, 3000), being 100 off
            // on both X and Z, so that point is the nearest.
            Target(new Vector3(2400, 170, 3100));
            ZombieCharacter bot = Bot(AIBotStates.Combat, new Vector3(-2500, 0, -2000));
            Tick(bot);
            Assert.Equal(0, bot.SelectedAttackPoint);
            Assert.True(bot.NavMeshCount > 0);
            Vector3 free = Vector3.Zero;
            // With point 0 now claimed by the bot, the nearest free point to the same target is a
            // different one.
            Assert.NotEqual(0, SpawnPoints.GetAttackClosestPoint(ref bot.TargetPosition, ref free));

            // With its target in sight and no roll due, it breaks off to take cover.
            Target(bot.Position + new Vector3(0, 170, 900));
            // A roll timer of 10 keeps any roll out of this single tick, so the state change comes
            // from the target 900 units ahead.
            bot.attackRollTimer = 10;
            bot.Timer = 0;
            Tick(bot);
            Assert.Equal(AIBotStates.Chase2, bot.State);
        });
    }

    [Fact]
    public void CloseBotFiresAndFallsBackWhenItsTargetDrawsAway()
    {
        fixture.Run(delegate
        {
            Prepare();
            Target(new Vector3(3000, 170, 300));
            // The target is 300 units ahead on +Z, the way the bot faces.
            ZombieCharacter bot = Bot(AIBotStates.WALK, new Vector3(3000, 0, 0));
            bot.attackRollTimer = 10;
            PlayerBaseState player = (PlayerBaseState)LevelBaseMenu.Players[0];
            int lives = player.NumberLives;
            // Owner is saved, cleared and restored below; the player is left at 1 health, so one
            // hit kills it and costs a life.
            AIBase owner = AIBase.Owner;
            AIBase.Owner = null;
            player.Health = 1;
            bool fired = false;
            // The flag is collected across ticks, so a shot in any of the 60 counts, whatever
            // shotFired reads at the end.
            for (int i = 0; i < 60; i++)
            {
                Tick(bot);
                fired = fired || bot.Weapon.shotFired;
            }
            Assert.True(fired);
            Assert.Equal(lives - 1, player.NumberLives);
            // Restored before the state check, so if that last assertion fails the shared player
            // is still left as it was found.
            player.NumberLives = lives;
            AIBase.Owner = owner;
            Assert.Equal(AIBotStates.WALK, bot.State);

            // With the target now 2000 units ahead, one tick with Timer at 0 must turn WALK into
            // WAIT_NO_SIGHT.
            Target(new Vector3(3000, 170, 2000));
            bot.Timer = 0;
            Tick(bot);
            Assert.Equal(AIBotStates.WAIT_NO_SIGHT, bot.State);
        });
    }

    [Fact]
    public void RollingBotSlidesAsideThenFiresProneUntilItsTargetIsOutOfRange()
    {
        fixture.Run(delegate
        {
            Prepare();
            Target(new Vector3(3000, 170, 800));
            ZombieCharacter bot = Bot(AIBotStates.Combat, new Vector3(3000, 0, 0));
            // The roll starts at its first frame, wherever the last clip stopped, and ends prone.
            bot.FrameIndex[0] = bot.FrameIndex[1] = 20;
            // The first roll starts and leaves the bot PRONE; a second call returns false while it
            // is prone.
            Assert.True(bot.CombatRoll());
            Assert.Equal(AIBotStates.PRONE, bot.State);
            Assert.False(bot.CombatRoll());
            Vector3 start = bot.Position;
            for (int i = 0; i < 30; i++)
            {
                Tick(bot);
            }
            // The target lies along Z, so a shift of more than 100 units on X is the sideways
            // slide.
            Assert.True(Math.Abs(bot.Position.X - start.X) > 100);
            Assert.Equal(WeaponAnim.Prone_Idle, bot.CurrentAnimation);
            Assert.Equal(AIBotStates.PRONE, bot.State);

            // At 3000 units ahead the prone bot stops firing and waits.
            Target(new Vector3(3000, 170, 3000));
            bot.Timer = 0;
            Tick(bot);
            Assert.Equal(AIBotStates.WAIT_NO_SIGHT, bot.State);
        });
    }

    [Fact]
    public void CoverPointsAreHandedOutOnceFreedAndReset()
    {
        fixture.Run(delegate
        {
            Prepare();
            Target(new Vector3(0, 170, 0));
            // Both bots stand on the same spot, so the second must be handed a different point
            // from the first.
            ZombieCharacter first = Bot(AIBotStates.PopOut, new Vector3(-500, 0, -3000));
            ZombieCharacter second = Bot(AIBotStates.PopOut, new Vector3(-500, 0, -3000));
            Assert.True(CoverPoints.RequestCoverPosition(first, false, true));
            // A second ask from the same bot before Update is refused.
            Assert.False(CoverPoints.RequestCoverPosition(first, false, true));
            Assert.True(CoverPoints.RequestCoverPosition(second, false, true));
            CoverPoints.Update(step);
            Assert.True(first.coverPositionAquired && second.coverPositionAquired);
            Assert.NotEqual(first.coverPositionIndex, second.coverPositionIndex);

            // Repositioning keeps the old cover until another one is granted.
            int old = first.coverPositionIndex;
            // With coverRePosition set, the old point stays held (1) through the request and is
            // freed (0) only when Update grants the new one.
            first.coverRePosition = true;
            CoverPoints.RequestCoverPosition(first, true, false);
            Assert.Equal(1, CoverPoints.Points[old].State());
            CoverPoints.Update(step);
            Assert.Equal(0, CoverPoints.Points[old].State());
            Assert.NotEqual(old, first.coverPositionIndex);
            // With the target 50000 units off on X, the reposition still leaves the bot counted as
            // in cover, unlike the fresh ask in the next test, which fails for such a target.
            first.TargetPosition = new Vector3(50000, 170, 0);
            CoverPoints.RequestCoverPosition(first, true, true);
            CoverPoints.Update(step);
            Assert.True(first.coverPositionAquired);

            // SetOccupiedFlag frees one point by index; ResetCoverPoints then frees all of them.
            CoverPoints.SetOccupiedFlag(second.coverPositionIndex, false);
            Assert.Equal(0, CoverPoints.Points[second.coverPositionIndex].State());
            CoverPoints.ResetCoverPoints();
            for (int i = 0; i < CoverPoints.Points.Count; i++)
            {
                Assert.Equal(0, CoverPoints.Points[i].State());
            }
        });
    }

    [Fact]
    public void AskForCoverFailsWhenNoCoverFacesTheTargetAndWaitsForRouteBudget()
    {
        fixture.Run(delegate
        {
            Prepare();
            // The bot is at the origin and its target is 50000 units off on X, so the ask is
            // expected to come back failed.
            ZombieCharacter bot = Bot(AIBotStates.PopOut, new Vector3(0, 0, 0));
            bot.TargetPosition = new Vector3(50000, 170, 0);
            CoverPoints.RequestCoverPosition(bot, false, true);
            CoverPoints.Update(step);
            Assert.True(bot.coverPositionFailed);
            Assert.False(bot.coverPositionAquired);

            // With a budget of 0 routes the ask stays unanswered through Update; raising the
            // budget to 1 lets the next Update grant it with a route (NavMeshCount above 0).
            dtStatNavMesh.MaxRoutesThisUpdate = 0;
            CoverPoints.RequestCoverPosition(bot, false, false);
            CoverPoints.Update(step);
            Assert.False(bot.coverPositionAquired);
            dtStatNavMesh.MaxRoutesThisUpdate = 1;
            CoverPoints.Update(step);
            Assert.True(bot.coverPositionAquired);
            Assert.True(bot.NavMeshCount > 0);

            // A bot killed while its ask waits is granted nothing.
            CoverPoints.RequestCoverPosition(bot, false, false);
            bot.KillZombie();
            // The budget is set to 1 again so that a refusal here can only come from the kill, not
            // from a spent budget.
            dtStatNavMesh.MaxRoutesThisUpdate = 1;
            CoverPoints.Update(step);
            Assert.False(bot.coverPositionAquired);
        });
    }

    [Fact]
    public void SpawnAndAttackPointsComeFromTheLevelAndClaimsAreFreed()
    {
        fixture.Run(delegate
        {
            Prepare();
            // The level holds 8 attack points and 12 gem points, so attack index 8 is one past the
            // last and returns false.
            Assert.Equal(8, SpawnPoints.GetNumberOfSpawnPoints(SpawnPointType.AttackPoint));
            Assert.Equal(12, SpawnPoints.GetNumberOfSpawnPoints(SpawnPointType.Gem));
            Vector3 position = Vector3.Zero;
            Vector3 direction = Vector3.Zero;
            Assert.True(SpawnPoints.GetSpawnPointAtIndex(SpawnPointType.AttackPoint, ref position, ref direction, 0));
            Assert.Equal(new Vector3(2500, 0, 3000), position);
            Assert.False(SpawnPoints.GetSpawnPointAtIndex(SpawnPointType.AttackPoint, ref position, ref direction, 8));

            Vector3 first = Vector3.Zero;
            // The first call plus 12 more land back on the first position, so gem points are
            // handed out in a repeating cycle over the 12.
            SpawnPoints.GetNextSpawnPoint(SpawnPointType.Gem, ref first, ref direction);
            for (int i = 0; i < 12; i++)
            {
                SpawnPoints.GetNextSpawnPoint(SpawnPointType.Gem, ref position, ref direction);
            }
            Assert.Equal(first, position);

            // This point is about 141 units from attack point 0, which is the nearest while free;
            // ToggleAttackPoint with true claims it, so another point is returned, and false frees
            // it again.
            Vector3 target = new Vector3(2400, 0, 2900);
            Assert.Equal(0, SpawnPoints.GetAttackClosestPoint(ref target, ref position));
            SpawnPoints.ToggleAttackPoint(0, true);
            Assert.NotEqual(0, SpawnPoints.GetAttackClosestPoint(ref target, ref position));
            SpawnPoints.ToggleAttackPoint(0, false);
            Assert.Equal(0, SpawnPoints.GetAttackClosestPoint(ref target, ref position));
        });
    }
}
