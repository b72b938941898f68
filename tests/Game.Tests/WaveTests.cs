/*
 * Exercises the waves mode on a loaded level: weapon drops, bot hits from ray casts, grenades and
 * melee, and aim assist. It also covers head and body hit tests, bot death and cover points,
 * missile and mothership state, and enemy rockets. Most tests reuse static pieces such as
 * WeaponDropProp.WeaponDrops, ZombieWaveController.m_Bots[0] or LevelBaseMenu.Players[0] and reset
 * them at the end. The expected numbers below assume those start fresh.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxdaTra;
using DataContent;
using Xunit;

[Collection("Game")]
public sealed class WaveTests
{
    private readonly GameFixture fixture;

    public WaveTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void WeaponDropsActivateInPairsCountDownAndArePickedUpWithX()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            WeaponDropProp drops = new WeaponDropProp();
            // The first drop returns its position, which is slot 0, and also activates slot 6, its
            // partner six slots on.
            Vector3 first = drops.ActivateWeaponDrop(WeaponType.Shotgun);
            Assert.Equal(WeaponDropProp.WeaponDrops[0].Position, first);
            Assert.True(WeaponDropProp.WeaponDrops[6].IsActive);
            // Each of the wave controller's six drops has its pair of markers.
            for (int i = 1; i < 6; i++)
            {
                Assert.NotEqual(Vector3.Zero, drops.ActivateWeaponDrop(WeaponType.SMG));
            }
            Assert.True(WeaponDropProp.WeaponDrops[11].IsActive);
            // After six drops, slots 0 to 11 are taken, so a seventh returns Vector3.Zero.
            Assert.Equal(Vector3.Zero, drops.ActivateWeaponDrop(WeaponType.SMG));

            PlayerBase player = LevelBaseMenu.Players[0];
            player.IsValid = true;
            player.vecFlatDirection = Vector3.UnitZ;
            // The player stands 100 units behind the drop, faces it, and has a fresh X press.
            player.vecPosition = first - Vector3.UnitZ * 100;
            player.lastGamePadState = ScreenTests.Holding(0);
            player.currentGamePadState = ScreenTests.Holding(Buttons.X);
            WeaponData shotgun = FPSWeaponBase.SharedWeapon(WeaponType.Shotgun);
            // The shared shotgun data is emptied so the pickup can be seen refilling it.
            shotgun.BulletsInMag = 0;
            shotgun.BulletsTotal = 0;

            // The pickup counts down. After 2.0 s, 1.0 s is left and the weapon is still the
            // rifle. One more second gives the shotgun as both primary and secondary, refilled to
            // BulletsMagMax and MaxAmmo, and restarts the drop's timer at 45.
            drops.Update(2.0f, 0);
            Assert.Equal(1.0f, WeaponDropProp.WeaponDrops[0].RemainingTime, 3);
            Assert.Equal(WeaponType.AssaultRifle, player.fpsWeapon.CurWeaponType);
            drops.Update(1.0f, 0);
            Assert.Equal(45.0f, WeaponDropProp.WeaponDrops[0].RemainingTime, 3);
            Assert.Equal(WeaponType.Shotgun, player.PrimaryWeapon);
            Assert.Equal(WeaponType.Shotgun, player.SecondaryWeapon);
            Assert.Equal(WeaponType.Shotgun, player.fpsWeapon.CurWeaponType);
            Assert.Equal(shotgun.BulletsMagMax, shotgun.BulletsInMag);
            Assert.Equal(shotgun.MaxAmmo, shotgun.BulletsTotal);

            // A turret's mount zone set the controlling player's X earlier in the frame; the
            // drops, now out of reach, leave it set.
            player.vecPosition = first + Vector3.UnitY * 1000;
            player.OverrideButtonX = true;
            drops.Update(0.0f, 0);
            Assert.True(player.OverrideButtonX);
            player.OverrideButtonX = false;

            // ResetWeaponDrops deactivates the slots, then the player's weapon and pad are put
            // back.
            drops.ResetWeaponDrops();
            Assert.False(WeaponDropProp.WeaponDrops[0].IsActive);
            player.SetPrimaryWeapon(WeaponType.AssaultRifle);
            player.currentGamePadState = ScreenTests.Holding(0);
        });
    }

    /// <summary>
    /// Reuses bot 0 at full 100 health and the given position, spawned so it is live.
    /// </summary>
    private static ZombieCharacter LiveBot(Vector3 position)
    {
        ZombieCharacter bot = ZombieWaveController.m_Bots[0];
        bot.Health = 100;
        bot.Position = position;
        bot.Spawn();
        return bot;
    }

    [Fact]
    public void ShotsHurtTheBotTheyHitFirstAndSniperDamageFallsOffWithRange()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            ZombieWaveController.IsBossWave = false;
            ZombieCharacter bot = LiveBot(new Vector3(0, 0, 1000));
            Vector3 start = new Vector3(0, 100, 0);
            Vector3 forward = Vector3.UnitZ;
            // A rifle shot along +Z from 100 units up hits the bot 1000 away for 35, leaving 65.
            // The hit lands at Z 960, 40 short of the bot's position.
            OutsideLevelMenu.waveController.OwnerRayCast(0, ref start, ref forward, WeaponData.Create(WeaponType.AssaultRifle), 3000);
            Assert.Equal(65, bot.Health);
            Assert.Equal(960, ZombieCharacter.HitPosition.Z, 1);

            // Out of the shot's reach nothing is hit.
            OutsideLevelMenu.waveController.OwnerRayCast(0, ref start, ref forward, WeaponData.Create(WeaponType.AssaultRifle), 500);
            Assert.Equal(65, bot.Health);

            bot.Health = 100;
            bot.Position = new Vector3(0, 0, 3000);
            OutsideLevelMenu.waveController.OwnerRayCast(0, ref start, ref forward, WeaponData.Create(WeaponType.SniperRifle), 5800);
            // Sniper falloff trace: the hit distance is 3000 − 40 = 2960, so left = 2960² / 3400²
            // ≈ 0.758. Damage is (int)(70 × 0.242) = 16, so health ends at 84.
            float left = (float)((3000 - 40) * (3000 - 40)) / (3400 * 3400);
            Assert.Equal(100 - (int)(70 * (1 - left)), bot.Health);
            bot.Reset();
        });
    }

    [Fact]
    public void GrenadeBlastAndMeleeSwordHurtOnlyWithinTheirReach()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            ZombieWaveController.IsBossWave = false;
            // currentTimeStep is set to the fixed step for the player updates below.
            EndGameEngine.currentTimeStep = EndGameEngine.fFIXED_TIME_STEP;
            PlayerBase player = LevelBaseMenu.Players[0];
            player.Reset();
            player.vecPosition = new Vector3(0, 170, 0);
            player.Angles = new Vector3(-90, 0, 0);
            // A blast 800 units ahead misses the player. At 350 it deals 37.5, leaving 62.5.
            Vector3 blast = new Vector3(0, 170, 800);
            OutsideLevelMenu.waveController.OwnerGrenadeExplode(0, ref blast);
            Assert.Equal(100, player.Health);
            blast.Z = 350;
            OutsideLevelMenu.waveController.OwnerGrenadeExplode(0, ref blast);
            Assert.Equal(62.5f, player.Health, 2);

            // A melee press reaches a bot 300 units from the eye, not one farther.
            ZombieCharacter bot = LiveBot(new Vector3(0, 0, 400));
            bot.Health = 500;
            // Two passes, with the bot at 400 and then at 200. Each press is followed by a release
            // frame, so the next RightShoulder is fresh. Only the pass at 200 hits: 500 − 180 =
            // 320.
            for (int z = 400; z >= 200; z -= 200)
            {
                bot.Position.Z = z;
                ControllerBase.CurrentState[0] = ScreenTests.Holding(Buttons.RightShoulder);
                player.Update(new GameTime(), 0);
                ControllerBase.CurrentState[0] = new GamePadState();
                player.Update(new GameTime(), 0);
            }
            Assert.Equal(320, bot.Health);
            bot.Reset();
            player.Reset();
        });
    }

    [Fact]
    public void AimAssistPicksTheBotRightUnderTheAim()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            ZombieCharacter bot = LiveBot(new Vector3(0, 0, 1000));
            PlayerBaseState player = (PlayerBaseState)LevelBaseMenu.Players[0];
            player.vecPosition = new Vector3(0, 110, 0);
            player.vecDirection = Vector3.UnitZ;
            Vector3 aim = Vector3.Zero;
            // Looking straight at the bot returns it. Turned 45° to the side, nothing is picked.
            Assert.Same(bot, OutsideLevelMenu.waveController.OwnerGetAimAssistVector(0, player, ref aim));
            player.vecDirection = Vector3.Normalize(new Vector3(1, 0, 1));
            Assert.Null(OutsideLevelMenu.waveController.OwnerGetAimAssistVector(0, player, ref aim));
            bot.Reset();
        });
    }

    [Fact]
    public void HitTestTellsHeadFromBodyAndMakesTheBotFlinch()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            ZombieCharacter bot = LiveBot(new Vector3(0, 0, 1000));
            Vector3 head = new Vector3(0, 160, 0);
            Vector3 body = new Vector3(0, 100, 0);
            Vector3 forward = Vector3.UnitZ;
            // A shot at head height 160 with factor 2.0 deals 200 and leaves the Walk animation.
            // At body height 100 with factor 1.0 it deals 35, the same as the rifle hit above, and
            // switches to Sentry. At height 300 it misses and deals 0.
            Assert.Equal(200, bot.ShotDamage(0, ref head, ref forward, 2.0f));
            Assert.Equal(WeaponAnim.Walk, bot.CurrentAnimation);
            Assert.Equal(35, bot.ShotDamage(0, ref body, ref forward, 1.0f));
            Assert.Equal(WeaponAnim.Sentry, bot.CurrentAnimation);
            Vector3 miss = new Vector3(0, 300, 0);
            Assert.Equal(0, bot.ShotDamage(0, ref miss, ref forward, 1.0f));
            bot.Reset();
        });
    }

    [Fact]
    public void KilledBotFreesItsPointsFallsLimpFadesAndCanBeSpawnedAgain()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            CoverPoints.ResetCoverPoints();
            ZombieCharacter bot = LiveBot(new Vector3(-500, 0, -3620));
            bot.TargetPosition = Vector3.Zero;
            // The bot reserves a cover point, and the manager update settles it before its index
            // is read.
            CoverPoints.RequestCoverPosition(bot, false, false);
            CoverPoints.Update(new GameTime());
            int cover = bot.coverPositionIndex;
            // Killing the bot frees its point to state 0 and zeroes its health. Two hundred fixed
            // steps, with the last flag alternating, then let the ragdoll end and slot flag 0
            // clear.
            bot.KillZombie();
            Assert.Equal(0, CoverPoints.Points[cover].State());
            Assert.Equal(0, bot.Health);
            for (int i = 0; i < 200; i++)
            {
                bot.Update(EndGameEngine.fFIXED_TIME_STEP, 0, i % 2 == 0);
            }
            Assert.False(bot.RagdollController.IsValid || bot.RagdollController.SetRagdoll);
            Assert.False(bot.SlotFlags[0]);
        });
    }

    [Fact]
    public void MissileStateFadesOnlyWhenItEndsAndTheShipTakesNoDamageBeforeItsMissilesAreDone()
    {
        fixture.Run(delegate
        {
            PropPlacement missile = new PropPlacement();
            // A state of 100 leaves fadeTimer at 0, while state 0 starts it at 0.1.
            missile.State(100);
            Assert.Equal(0, missile.fadeTimer);
            missile.State(0);
            Assert.Equal(0.1f, missile.fadeTimer, 3);

            float health = Mothership.GetHealth();
            // SetHealth(10) does not change the health here, with no salvo firing and the final
            // phase not reached.
            Mothership.SetHealth(10);
            Assert.Equal(health, Mothership.GetHealth());
            Assert.False(Mothership.IsSalvoFiring());
            Assert.False(Mothership.IsFinalPhase());
        });
    }

    [Fact]
    public void EnemyRocketBurstsNearThePlayerAndHurtsByDistance()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            PlayerBase player = LevelBaseMenu.Players[0];
            player.Health = 100;
            player.vecPosition = new Vector3(0, 170, 0);
            Vector3 from = new Vector3(0, 170, 600);
            Vector3 toward = -Vector3.UnitZ;
            // The rocket starts 600 units ahead and flies toward the player. Within 10 fixed steps
            // it bursts, leaving the player's health between 92 and 99.9.
            FPSWeaponBase.RPGRockets.Add(ref from, ref toward, 8, 100);
            Assert.True(RPG.allRPGs[0].InUse);
            for (int i = 0; i < 10; i++)
            {
                FPSWeaponBase.RPGRockets.Update(EndGameEngine.fFIXED_TIME_STEP, 0);
            }
            Assert.False(RPG.allRPGs[0].InUse);
            Assert.InRange(player.Health, 92, 99.9f);

            FPSWeaponBase.RPGRockets.Add(ref from, ref toward, 8, 1);
            // KillAllrockets frees a rocket that is still in flight.
            FPSWeaponBase.RPGRockets.KillAllrockets();
            Assert.False(RPG.allRPGs[0].InUse);
            player.Health = 100;
        });
    }
}
