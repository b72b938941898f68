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
/// Plain field record with no behavior; every field is public and mutable, so the type holds no
/// invariants of its own.
/// </summary>
public sealed class WeaponState
{
    public bool IsActive;
    public bool IsAiming;
    public bool IsReloading;
    public bool IsSprinting;
    public float AimSpread;
    public float RecoilAmount;
    public float ReloadProgress;
    public WeaponType Kind;
    public Vector3 Position;
    public Vector3 Velocity;
    public float Range;
    public bool IsHolstered;
    public float Cooldown;
    public int AmmoCount;
    public ZombieCharacter Rig;
    /// <summary>
    /// Sensitivity is the only scalar that starts non-zero; every other number starts at zero until
    /// set.
    /// </summary>
    public float Sensitivity = 4f;
    /// <summary>
    /// The three bone arrays each start with two slots, so a rig with more bones needs them
    /// replaced before use.
    /// </summary>
    public Matrix[] BoneTransforms = new Matrix[2];
    public Matrix[] PreviousBoneTransforms = new Matrix[2];
    public Matrix[] SkinTransforms = new Matrix[2];
}
