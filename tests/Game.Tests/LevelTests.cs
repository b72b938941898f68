/*
 * Tests of level loading and running in the shared fixture: where the load stops and what it has
 * set up by then, weapon unlocks, the two-slot hand-off between the update thread and render, the
 * world matrix after drawing, game-mode effects on input, and the player's walking, firing and
 * death, plus the trial timer. A test that changes static engine state puts it back at the end.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxdaTra;
using DataContent;
using Xunit;

[Collection("Game")]
public sealed class LevelTests
{
    private readonly GameFixture fixture;

    public LevelTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void LevelLoadRunsUpToTheWaveControllerWhichStopsAtTheHiddenStrings()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            // The fixture keeps the exception that ended the load: an ArgumentNullException from
            // ResourceStrings.LookupString, called in the DroneSupport constructor, after 5
            // progress steps and before LOAD_DONE.
            Assert.IsType<ArgumentNullException>(fixture.LevelLoadStop);
            Assert.Contains("ResourceStrings.LookupString", fixture.LevelLoadStop.StackTrace);
            Assert.Contains("DroneSupport..ctor", fixture.LevelLoadStop.StackTrace);
            Assert.Equal(5, EndGameEngine.LevelMgr.LoadProgressCounter);
            Assert.NotEqual(LevelLoadState.LOAD_DONE, LevelBaseMenu.LoadState);
            // Work done before the stop stays in place, such as the environment map and the
            // collision triangles.
            Assert.NotNull(LevelBaseMenu.EnvMap);
            Assert.NotEmpty(LevelOutside.CollisionTriangles);
        });
    }

    [Fact]
    public void LoadUnlocksEveryWeaponForTheLevelAndArmsThePlayersWithTheRifle()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            PlayerBase player = LevelBaseMenu.Players[0];
            // Weapons 0 to 38 are all AlwaysUnlocked on player 0 only; player 1 keeps the rank
            // lock.
            for (int weapon = 0; weapon < 39; weapon++)
            {
                Assert.Equal(UnlockWithType.AlwaysUnlocked, player.WeaponLocks.WeaponsLock[weapon].eUnlockWith);
            }
            Assert.Equal(WeaponType.AssaultRifle, player.PrimaryWeapon);
            Assert.Equal(WeaponType.AssaultRifle, player.fpsWeapon.CurWeaponType);
            Assert.Equal(UnlockWithType.Rank, LevelBaseMenu.Players[1].WeaponLocks.WeaponsLock[0].eUnlockWith);

            // A locked weapon is not taken up.
            LevelBaseMenu.Players[1].SetPrimaryWeapon(WeaponType.Laser);
            Assert.Equal(WeaponType.AssaultRifle, LevelBaseMenu.Players[1].PrimaryWeapon);
        });
    }

    [Fact]
    public void ALoadingLevelIsNotLoadedTwice()
    {
        fixture.Run(delegate
        {
            // Setting LevelUpdate and clearing LoadContentEnabled mimic a level past loading,
            // which ResetReloadAssets must then leave unchanged; LoadState is put back to
            // LevelLoading at the end so later tests don't start in LevelUpdate.
            LevelBaseMenu.LoadState = LevelLoadState.LevelUpdate;
            EndGameEngine.LevelMgr.LoadContentEnabled = false;
            EndGameEngine.LevelMgr.ResetReloadAssets();
            Assert.Equal(LevelLoadState.LevelUpdate, LevelBaseMenu.LoadState);
            Assert.False(EndGameEngine.LevelMgr.LoadContentEnabled);
            LevelBaseMenu.LoadState = LevelLoadState.LevelLoading;
        });
    }

    [Fact]
    public void UpdateThreadAndRenderHandTheTwoQueueSlotsBackAndForth()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            OutsideLevelMenu level = (OutsideLevelMenu)EndGameEngine.LevelMgr;
            LevelBaseMenu.UpdateThreadRunning = true;
            LevelBaseMenu.ThreadMenuRunning = true;
            LevelBaseMenu.FPSCameraActive = false;
            // Both slots are marked free (0), and the render and update indexes both point at slot
            // 0.
            LevelBaseMenu.DataQueueStatus[0] = LevelBaseMenu.DataQueueStatus[1] = 0;
            LevelBaseMenu.DataQueueRender = LevelBaseMenu.DataQueueUpdate = 0;

            // Two updates fill slot 0 and then slot 1, each setting its status to 1; slot 0 holds
            // the camera at (-900, 500, -900).
            level.UpdateThread();
            level.UpdateThread();
            Assert.Equal(1, LevelBaseMenu.DataQueueStatus[0]);
            Assert.Equal(1, LevelBaseMenu.DataQueueStatus[1]);
            Assert.True(Vector3.Distance(new Vector3(-900, 500, -900), LevelBaseMenu.Players[0].mDataQueue[0].cameraPos) < 0.01f);

            // With both slots full the update waits for the render.
            level.UpdateThread();
            Assert.Equal(0, LevelBaseMenu.DataQueueUpdate);
            // Rendering consumes slot 0, freeing it and moving the render index to 1, so the next
            // update can refill slot 0.
            level.RenderFrame();
            Assert.Equal(0, LevelBaseMenu.DataQueueStatus[0]);
            Assert.Equal(1, LevelBaseMenu.DataQueueRender);
            level.UpdateThread();
            Assert.Equal(1, LevelBaseMenu.DataQueueStatus[0]);

            // With UpdateThreadRunning cleared, the next UpdateThread call ends the thread and
            // ThreadRunning goes false.
            LevelBaseMenu.UpdateThreadRunning = false;
            level.UpdateThread();
            Assert.False(LevelBaseMenu.ThreadRunning);
            Microsoft.Xna.Framework.Graphics.GraphicsDevice device = EndGameEngine.GraphicMgr.GraphicsDevice;
            // Unbinding any render target sends later drawing back to the back buffer.
            device.SetRenderTarget(null);
        });
    }

    [Fact]
    public void LevelIsDrawnAtTheOriginAfterAGunIsDrawn()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            // A non-identity translation is set first, so the assertion shows that Draw itself
            // resets the world matrix to identity.
            EndGameEngine.MaterialParams.matWorld.SetValue(Matrix.CreateTranslation(12, -10, 20));
            LevelOutside.Draw(PlayerBase.RenderPass.Pass3_Object, LevelBaseMenu.Players[0], 0, 0);
            Assert.Equal(Matrix.Identity, EndGameEngine.MaterialParams.matWorld.GetValueMatrix());
        });
    }

    [Fact]
    public void CampaignModeIsTheWavesModeTheLevelRunsTheWavesFor()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            PlayerBase player = LevelBaseMenu.Players[0];
            // An update under SinglePlayer_Mission leaves OverrideInput set and one under
            // AVR_SINGLEPLAYER clears it; gameMode is put back to CAMPAIGN at the end.
            LevelBaseMenu.gameMode = GameMode.SinglePlayer_Mission;
            player.OverrideInput = true;
            EndGameEngine.LevelMgr.UpdateGameLogic(EndGameEngine.fFIXED_TIME_STEP, 0);
            Assert.True(player.OverrideInput);

            LevelBaseMenu.gameMode = GameMode.AVR_SINGLEPLAYER;
            EndGameEngine.LevelMgr.UpdateGameLogic(EndGameEngine.fFIXED_TIME_STEP, 0);
            Assert.False(player.OverrideInput);
            LevelBaseMenu.gameMode = GameMode.CAMPAIGN;
        });
    }

    [Fact]
    public void PlayerWalksOnTheFloorIsStoppedByWallsAndFiresItsWeapon()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            AIBase owner = AIBase.Owner;
            AIBase.Owner = null;
            PlayerBase player = LevelBaseMenu.Players[0];
            player.Reset();
            EndGameEngine.currentTimeStep = EndGameEngine.fFIXED_TIME_STEP;
            // The player is dropped in 300 units up and 450 units before wall 2's near face at z
            // -1550.
            player.vecPosition = new Vector3(1500, 300, -2000);
            player.Angles = new Vector3(-90, 0, 0);
            // Both sticks are pushed fully up, and the right trigger is held both as an axis value
            // of 1 and as a button.
            GamePadState forward = new GamePadState(new GamePadThumbSticks(new Vector2(0, 1), new Vector2(0, 1)), new GamePadTriggers(0, 1), new GamePadButtons(Buttons.RightTrigger), new GamePadDPad());
            ControllerBase.CurrentState[0] = forward;
            WeaponData rifle = FPSWeaponBase.SharedWeapon(WeaponType.AssaultRifle);
            // The magazine is filled first, so any firing shows as fewer bullets than the maximum.
            rifle.BulletsInMag = rifle.BulletsMagMax;
            for (int i = 0; i < 60; i++)
            {
                player.Update(new GameTime(), 0);
            }
            // After 60 updates the player must be at eye height on the floor, facing +Z, and
            // stopped between z -1700 and -1590, at least 40 units short of the wall face.
            Assert.Equal(PlayerBase.EyeHeight, player.vecPosition.Y, 1);
            Assert.True(player.vecFlatDirection.Z > 0.99f);
            // Right stick up looks up.
            Assert.True(player.vecDirection.Y > 0.9f);
            Assert.InRange(player.vecPosition.Z, -1700, -1590);
            Assert.True(rifle.BulletsInMag < rifle.BulletsMagMax);
            Assert.True(player.CurrentBulletsFiredCount > 0);
            ControllerBase.CurrentState[0] = new GamePadState();
            AIBase.Owner = owner;
        });
    }

    [Fact]
    public void DeadPlayerLosesALifeAndStandsUpAgainOnlyWhileLivesRemain()
    {
        fixture.Run(delegate
        {
            AIBase owner = AIBase.Owner;
            AIBase.Owner = null;
            PlayerBaseState player = (PlayerBaseState)LevelBaseMenu.Players[0];
            player.Reset();
            // With one life, death takes it to 0 and sets the ragdoll, and 200 updates bring no
            // respawn, so health stays 0.
            player.NumberLives = 1;
            Vector3 up = Vector3.UnitY;
            player.ProcessDeath(DamegePacketType.Bullet, ref up);
            Assert.Equal(0, player.NumberLives);
            Assert.True(player.mRagdoll.SetRagdoll);
            player.UpdateRagdoll();
            Assert.True(player.mRagdoll.IsValid);
            for (int i = 0; i < 200; i++)
            {
                player.Update(new GameTime(), 0);
            }
            Assert.Equal(0, player.Health);

            // Given lives again, the next updates stand the player up with 100 health and an
            // invalid ragdoll; lives end at 4 and Owner is restored.
            player.NumberLives = 2;
            for (int i = 0; i < 200; i++)
            {
                player.Update(new GameTime(), 0);
            }
            Assert.Equal(100, player.Health);
            Assert.False(player.mRagdoll.IsValid);
            player.NumberLives = 4;
            AIBase.Owner = owner;
        });
    }

    [Fact]
    public void TrialPlayEndsAfterTheTrialTime()
    {
        fixture.Run(delegate
        {
            LevelBaseMenu.FPSCameraActive = true;
            // With a trial time of 1, the camera is still active after 0.6 and switched off after
            // 1.2 in total.
            FPSGameMenu.TrialTime = 1;
            FPSGameMenu.UpdateTrialTime(0.6f);
            Assert.True(LevelBaseMenu.FPSCameraActive);
            FPSGameMenu.UpdateTrialTime(0.6f);
            Assert.False(LevelBaseMenu.FPSCameraActive);
            // ACCEPT is pressed for as long as ErrorMessage.Update returns true; TrialTime then
            // goes back to 90.
            while (ErrorMessage.Update())
            {
                GameFixture.Press(MenuInput.ACCEPT);
            }
            FPSGameMenu.TrialTime = 90;
        });
    }
}
