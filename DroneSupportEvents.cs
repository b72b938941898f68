using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using IxdaTra;
using DataContent;

/// <summary>
/// The boss wave's turrets: what the wave controller asks of them (reset, bring into
/// play, hits from the players' shots, grenades and blades, the player's death, the intro
/// camera's hand-over).
/// </summary>
public sealed partial class DroneSupport
{
    /// <summary>
    /// Reach of a player rocket's blast at scale 1, and of a grenade's.
    /// </summary>
    const float RocketBlastRadius = 400f;
    const float GrenadeBlastRadius = 500f;

    /// <summary>
    /// Resets the turrets: nobody mans them, their gunners are down, no shot or rocket flies
    /// and the heat, charge and lock start afresh.
    /// </summary>
    public void ResetTurrets()
    {
        foreach (WeaponState t in Drones)
        {
            t.IsActive = false;
            t.IsPlayerNear = false;
            t.IsManned = false;
            t.IsDismounting = false;
            t.IsHolstered = false;
            t.SettleTimer = 2f;
            t.MuzzleIndex = 0;
            t.Gunner.Reset();
        }
        for (int i = 0; i < 16; i++)
        {
            lasers[i].InFlight = false;
        }
        for (int i = 0; i < 8; i++)
        {
            rockets[i].InFlight = false;
        }
        AnyDroneActive = false;
        overheated = false;
        heatParticleTimer = 0;
        rpgCharge = 1;
        aimTimer = 0;
        lockedTarget = -1;
        aimTarget = -1;
        rpgTarget = -1;
    }

    /// <summary>
    /// Brings the turrets into play with a gunner on each, who waits a moment before firing.
    /// </summary>
    public void StartTurrets()
    {
        foreach (WeaponState t in Drones)
        {
            t.IsActive = true;
            t.Gunner.Health = 100;
            t.Gunner.Spawn();
            t.Gunner.Position = t.BasePosition;
            t.Cooldown = 1.2f;
            t.BurstTimer = 2.0f;
        }
    }

    /// <summary>
    /// A player's shot in the boss wave: the first turret gunner it hits is hurt.
    /// </summary>
    public void RayCast(int player, ref Vector3 Start, ref Vector3 Direction, WeaponClass weap, float distance)
    {
        foreach (WeaponState t in Drones)
        {
            if (t.IsActive && t.Gunner.Health > 0)
            {
                int damage = t.Gunner.ShotDamage(player, ref Start, ref Direction, 1f);
                if (damage > 0)
                {
                    HurtGunner(t, damage);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A grenade's blast hurts every gunner in reach, more the closer it is.
    /// </summary>
    public void GrenadeExplode(int playerIndex, ref Vector3 detonatePos)
    {
        BlastGunners(detonatePos, GrenadeBlastRadius, 150f);
    }

    /// <summary>
    /// A blade swung at a gunner within 300 units in front of the player cuts it down.
    /// </summary>
    public void PlayerAttackSword(int playerIndex, ref Vector3 swordPos, ref Vector3 swordDir)
    {
        foreach (WeaponState t in Drones)
        {
            Vector3 toGunner = t.Gunner.Position - swordPos;
            if (t.IsActive && t.Gunner.Health > 0 && toGunner.LengthSquared() < 300f * 300f && Vector3.Dot(toGunner, swordDir) > 0)
            {
                HurtGunner(t, 180);
                return;
            }
        }
    }

    /// <summary>
    /// A dying player leaves the turret they manned.
    /// </summary>
    public void PlayerDeath(PlayerBase player)
    {
        EndBlockPlayer(player);
    }

    /// <summary>
    /// As the intro camera hands back, the player is turned to face along the ghost direction,
    /// towards the side the ship flies on.
    /// </summary>
    public void TurnPlayerTo(Vector3 ghost, PlayerBase player, int playerIndex)
    {
        player.Angles.X = MathHelper.ToDegrees((float)Math.Atan2(-ghost.Z, ghost.X));
        player.Angles.Y = 0;
        player.vecDirection = ghost;
    }

    /// <summary>
    /// True once the boss wave is over: the ship has come through its salvo into its final
    /// phase. A downed ship ends the game through its crash instead.
    /// </summary>
    public bool IsBossWaveDone()
    {
        return Mothership.IsFinalPhase();
    }

    /// <summary>
    /// Silences the turrets: the turret and lock tones and every rocket in flight.
    /// </summary>
    public void StopSounds()
    {
        StopCue(turretSound);
        StopCue(turretShoot);
        StopCue(lockSound);
        for (int i = 0; i < 8; i++)
        {
            rockets[i].InFlight = false;
            StopCue(rockets[i].Sound);
        }
    }

    /// <summary>
    /// True while the boss intro's camera may follow the ship: a single player boss wave with
    /// nobody on a turret.
    /// </summary>
    public bool CanFollowShip()
    {
        return ZombieWaveController.IsBossWave && IsSinglePlayer() && !AnyDroneActive;
    }

    bool IsPaused()
    {
        return LevelBaseMenu.IsPaused();
    }

    /// <summary>
    /// True while a card or the menus cover the level.
    /// </summary>
    bool IsHiddenByMenu()
    {
        return ZombieWaveController.WaveIntro.IsActive || !LevelBaseMenu.FPSCameraActive;
    }

    public bool IsSinglePlayer()
    {
        int players = 0;
        for (int i = 0; i < 4; i++)
        {
            if (LevelBaseMenu.Players[i].IsValid)
            {
                players++;
            }
        }
        return players == 1 && EGENetWork.networkSession == null;
    }

    /// <summary>
    /// Lets the player (the controlling one when null) off any turret and gives back their own
    /// movement, trigger and view.
    /// </summary>
    public void EndBlockPlayer(PlayerBase player)
    {
        if (player == null)
        {
            player = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value];
        }
        foreach (WeaponState t in Drones)
        {
            t.IsManned = false;
            t.IsDismounting = false;
        }
        AnyDroneActive = false;
        player.OverridePosition = false;
        player.OverrideButtonTriggerRight = false;
        player.OverrideProjection = false;
    }

    /// <summary>
    /// The player's rocket in slot i has burst: its sound stops and its blast reaches gunners
    /// up to scale times the blast radius.
    /// </summary>
    void DetonateRpg(int i, float scale)
    {
        StopCue(rockets[i].Sound);
        BlastGunners(rockets[i].Location, RocketBlastRadius * scale, 200f);
    }

    void BlastGunners(Vector3 centre, float radius, float damage)
    {
        foreach (WeaponState t in Drones)
        {
            float distanceSqr = (t.Gunner.Position - centre).LengthSquared();
            if (t.IsActive && t.Gunner.Health > 0 && distanceSqr < radius * radius)
            {
                HurtGunner(t, (int)(damage * (1f - distanceSqr / (radius * radius))));
            }
        }
    }

    static void HurtGunner(WeaponState t, int damage)
    {
        t.Gunner.Health -= damage;
        if (t.Gunner.Health <= 0)
        {
            t.Gunner.KillZombie();
        }
    }

    static void StopCue(Cue cue)
    {
        if (cue != null && !cue.IsDisposed)
        {
            cue.Stop(AudioStopOptions.Immediate);
            cue.Dispose();
        }
    }
}
