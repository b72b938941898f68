using DataContent;
using IxdaTra;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Input = Microsoft.Xna.Framework.Input;
using Content = Microsoft.Xna.Framework.Content;
using SkinnedModel;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// One of the boss wave's turrets (DroneSupport.Drones): where its base stands and which way it
/// faces (Angles.Z, in degrees), whether it is in play, near the player, manned or being left, its
/// gunner and the gunner's fire timers, and its world matrices for each of the two views.
/// </summary>
public sealed class WeaponState
{
    public bool IsActive;
    public bool IsPlayerNear;
    public bool IsManned;
    public bool IsDismounting;
    public float AimSpread;
    public float RecoilAmount;
    public float ReloadProgress;
    public WeaponType Kind;
    public Vector3 Angles;
    public Vector3 BasePosition;
    public float SettleTimer;
    public bool IsHolstered;
    public float Cooldown;
    public int MuzzleIndex;
    public ZombieCharacter Gunner;
    /// <summary>
    /// BurstTimer is the only scalar that starts non-zero; every other number starts at zero until
    /// set.
    /// </summary>
    public float BurstTimer = 4f;
    /// <summary>
    /// World matrices for each of the two views: the base, the head with its gunner, and the gun
    /// the player mans.
    /// </summary>
    public Matrix[] BaseWorld = new Matrix[2];
    public Matrix[] HeadWorld = new Matrix[2];
    public Matrix[] MannedWorld = new Matrix[2];
}
