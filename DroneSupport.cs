/*
 * Runs the four mountable boss-wave turrets in the static Drones list, together with pools of 16
 * shots and 8 rockets that the player's turret and the enemy-held turrets both fire into. The
 * constructor sets up the shared static state. Update moves every shot and rocket and resolves
 * their hits, and only in an unpaused boss wave does it handle mounting, the seated camera, heat,
 * lock-on, firing and the gunner AI. Update writes the per-view matrices and the lock, heat and
 * charge values that Draw, DrawAlpha and DrawPost read, so it must run first. Because all of this
 * state is static, every instance shares it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxdaTra;
using DataContent;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

public sealed partial class DroneSupport : PropModelBase
{
    /// <summary>
    /// Static, and replaced by each constructor call, so every instance works on the turret set
    /// built most recently.
    /// </summary>
    public static List<WeaponState> Drones;
    static FPSWeaponBase FPSGun;
    static Texture2D sightCircle;
    static Texture2D sightCircleLocked;
    static Texture2D sightCircleFriendly;
    static Texture2D lockOnProfile;
    static Vector3[] muzzleOffsets;
    /// <summary>
    /// Scratch vector whose X carries a fill value from 0 to 0.5 into the scope shader's
    /// vecUVOffset in DrawAlpha.
    /// </summary>
    Vector4 tempVec = Vector4.Zero;
    Matrix recoticleTransform = Matrix.Identity;

    /// <summary>
    /// Loads the prop model, builds the four turrets, fills the shot and rocket pools, loads the
    /// HUD marker textures and records which model bones are muzzles. All of these live in static
    /// fields, so constructing a second instance resets the state shared by every instance.
    /// </summary>
    public DroneSupport()
    {
        base.Load(ResourceStrings.LookupString(2105197447));
        // The count is fixed at four, and the base position set in the loop is a placeholder that
        // the lines after the loop overwrite for every turret.
        int droneCount = 4;
        Drones = new List<WeaponState>(droneCount);
        for (int i = 0; i < droneCount; i++)
        {
            WeaponState drone = new WeaponState();
            drone.BasePosition = new Vector3(-360f, 180f, 866f);
            drone.IsActive = false;
            drone.IsPlayerNear = false;
            drone.IsManned = false;
            drone.IsDismounting = false;
            drone.ReloadProgress = 0f;
            // Random.Next excludes its upper bound, so the kind is drawn from SMG up to, but not
            // including, MA5D.
            drone.Kind = (WeaponType)EndGameEngine.randGenerator.Next((int)WeaponType.SMG, (int)WeaponType.MA5D);
            // Starting value of the head-settling countdown that Update runs after this turret's
            // gunner dies.
            drone.SettleTimer = 2f;
            // Each turret owns its own gunner. While the gunner's Health is above zero, Update
            // aims and fires the turret at the player and Draw renders the gunner.
            drone.Gunner = new ZombieCharacter(true);
            drone.Gunner.Reset();
            Drones.Add(drone);
        }
        // The turrets sit in pairs at X -345 and 310, Z 860 and -400. The two at Z 860 share one
        // set of angles and the two at -400 share the opposite set. Angles.Z is the yaw the player
        // takes on mounting: -90 for the Z 860 pair and 90 for the -400 pair.
        Drones[0].BasePosition = new Vector3(-345f, 180f, 860f);
        Drones[0].Angles = new Vector3(-250f, 70f, -90f);
        Drones[1].BasePosition = new Vector3(-345f, 180f, -400f);
        Drones[1].Angles = new Vector3(-70f, 250f, 90f);
        Drones[2].BasePosition = new Vector3(310f, 180f, 860f);
        Drones[2].Angles = new Vector3(-250f, 70f, -90f);
        Drones[3].BasePosition = new Vector3(310f, 180f, -400f);
        Drones[3].Angles = new Vector3(-70f, 250f, 90f);

        FPSGun = new FPSWeaponBase();
        FPSGun.LoadContent(0);
        FPSGun.Owner = null;

        muzzleOffsets = new Vector3[6];
        muzzleOffsets[0] = new Vector3(-3f, 0f, -20f);
        muzzleOffsets[1] = new Vector3(-3f, 0f, -20f);
        muzzleOffsets[2] = new Vector3(-3f, 0f, -26f);
        muzzleOffsets[3] = new Vector3(-3f, 0f, -40f);
        muzzleOffsets[4] = new Vector3(-3f, 0f, -30f);
        muzzleOffsets[5] = new Vector3(-3f, 0f, -20f);

        // These 16 shot slots are shared by the player's turret and the enemy turrets, and a slot
        // is free while InFlight is false.
        for (int i = 0; i < 16; i++)
        {
            lasers[i] = new MotionState();
            lasers[i].InFlight = false;
            lasers[i].FromPlayer = false;
        }

        // Every rocket slot gets a cue up front, so Sound is never null when Update checks
        // IsDisposed or IsPlaying on an idle or live rocket. A Target of -1 means the rocket has
        // no lock.
        for (int i = 0; i < 8; i++)
        {
            rockets[i] = new SoundEmitter();
            rockets[i].InFlight = false;
            rockets[i].Target = -1;
            rockets[i].Sound = EndGameEngine.SoundBnk.GetCue("Player_Rpg");
        }

        sightCircle = EndGameEngine.GameAssetMgr.Load<Texture2D>(ResourceStrings.LookupString(2105197480));
        sightCircleLocked = EndGameEngine.GameAssetMgr.Load<Texture2D>(ResourceStrings.LookupString(2105197509));
        sightCircleFriendly = EndGameEngine.GameAssetMgr.Load<Texture2D>(ResourceStrings.LookupString(2105197539));
        lockOnProfile = EndGameEngine.GameAssetMgr.Load<Texture2D>(ResourceStrings.LookupString(2105197564));

        // Each mesh whose name contains the looked-up string takes the next muzzleIndexBones slot,
        // in mesh order. The array holds four entries, so more than four matching meshes would
        // overrun it, and the muzzle cycles in Update only use indices 0 to 3.
        int boneSlot = 0;
        for (int k = 0; k < propModel.Meshes.Count; k++)
        {
            if (propModel.Meshes[k].Name.Contains(ResourceStrings.LookupString(2105197343)))
            {
                muzzleIndexBones[boneSlot] = propModel.Meshes[k].ParentBone.Index;
                boneSlot++;
            }
        }

        // Clearing every slot means DrawPost shows no lock markers until the first left-trigger
        // scan fills them.
        for (int k = 0; k < MaxTargetLock; k++)
        {
            lockInfos[k] = default(CursorState);
        }
    }

    /// <summary>
    /// Cleared and recomputed on every unpaused boss-wave Update; it is true while any turret is
    /// manned or in its dismount frame.
    /// </summary>
    public static bool AnyDroneActive = false;
    static MotionState[] lasers = new MotionState[16];
    static SoundEmitter[] rockets = new SoundEmitter[8];

    /// <summary>
    /// lockInfos takes its size from this value when the type initialises.
    /// </summary>
    static int MaxTargetLock = 5;

    static CursorState[] lockInfos = new CursorState[MaxTargetLock];
    static Cue turretSound = null;
    /// <summary>
    /// Holds only the latest enemy shot cue, which is stopped and disposed before the next enemy
    /// shot starts a new one, so at most one such cue plays at a time.
    /// </summary>
    static Cue turretShoot = null;

    /// <summary>
    /// Rebuilt every manned frame: the world positions of the four muzzle bones, and four reference
    /// points near the seat. A player shot's direction runs from vecMuzzleLights[i] through
    /// vecMuzzleFlashPositions[i].
    /// </summary>
    static Vector3[] vecMuzzleFlashPositions = new Vector3[4];
    static Vector3[] vecMuzzleLights = new Vector3[4];

    /// <summary>
    /// Model bone indices of the muzzle meshes, filled by the constructor in mesh order.
    /// </summary>
    static int[] muzzleIndexBones = new int[4];

    static Color activeColor = Color.Yellow;
    static Color activeColor1 = Color.Yellow;

    static Vector3 tempPos = Vector3.Zero;
    static Vector3 tempNormal = Vector3.Zero;
    static Vector3 targetNormal = Vector3.Zero;
    static Vector3 targetPos = Vector3.Zero;
    static Vector3 currentUp = Vector3.Zero;
    static Vector3 currentForward = Vector3.Zero;

    /// <summary>
    /// Lock-on progress from 0 to 2. It rises while the aim ray crosses a target, and the first
    /// time it reaches 2 it sets lockedTarget. DrawPost reads it for the gauge and the marker
    /// colour.
    /// </summary>
    static float aimTimer = 0;
    /// <summary>
    /// Fire cooldown in seconds. Update subtracts timeDelta every manned frame, and each player
    /// shot or rocket sets it to 0.1.
    /// </summary>
    static float muzzleFlashTimer = 0;
    /// <summary>
    /// Turret heat. Each rapid-fire shot adds to it, and it decays every unpaused boss-wave frame
    /// even when no turret is manned. DrawAlpha's heat ring and Draw's mesh UV values read it.
    /// </summary>
    static float heatParticleTimer = 0;

    static bool overheated = false;
    /// <summary>
    /// Starts at 1, so the first rocket becomes available after one frame of recharge. Nothing caps
    /// it until firing a rocket resets it to 0, and DrawAlpha clamps it for display.
    /// </summary>
    static float rpgCharge = 1;

    static Vector3 toGun = Vector3.Zero;
    static Vector3 addedTargetPos = Vector3.Zero;
    static Vector3 addedPos = Vector3.Zero;
    static Matrix muzzleMatrix = Matrix.Identity;
    /// <summary>
    /// Current muzzle for the player's turret, cycling 0 to 3 on every firing tick.
    /// </summary>
    static int muzzleIndex = 0;
    /// <summary>
    /// Lock committed when aimTimer reaches 2: -1 for none, a Mothership.Missiles index, or 255 for
    /// the boss aim point. A rocket launched now copies it into its Target.
    /// </summary>
    static int lockedTarget = -1;
    /// <summary>
    /// Target under the aim ray while a lock builds, with the same encoding as lockedTarget.
    /// DrawPost marks it.
    /// </summary>
    static int aimTarget = -1;
    /// <summary>
    /// Target of the most recently processed homing rocket in flight. DrawPost uses it to draw that
    /// target's lock marker in red.
    /// </summary>
    static int rpgTarget = -1;
    static Cue lockSound = null;
    /// <summary>
    /// Shared by all unlocked rockets. Each one subtracts 0.03 per frame, so with two unlocked
    /// rockets the timer runs down twice as fast, and both drift toward the same offset.
    /// </summary>
    static float wanderTimer = 0;
    static Vector3 wanderOffset = Vector3.Zero;
    static Matrix[] packedMatrices = new Matrix[2];
    /// <summary>
    /// One segment reused for every ray cast in Update. Each use sets every field it relies on
    /// before PreComputeParameters, then reads hitDistance after the cast.
    /// </summary>
    static IntersectSegmentParams tempSegment = new IntersectSegmentParams();

    /// <summary>
    /// Muzzle that emits heat smoke this frame, cycling 0 to 3.
    /// </summary>
    static int heatMeleeI = 0;

    static Vector2 recoilInterpolator = Vector2.Zero;
    static float lockingSoundLerper = 0;
    static float matrixInterpolator = 0;

    static Vector3 gunForward = Vector3.Zero;
    static Vector3 addedTargetForward = Vector3.Zero;
    static Vector3 tempVec3 = Vector3.Zero;
    static Matrix headMatrix = Matrix.Identity;
    static Matrix preMuzzleMat = Matrix.Identity;

    /// <summary>
    /// At rest the gun model sits recoilInter along the camera's forward and curAngle along its up.
    /// angleX and projInterp start at these rest values, a recoil kick moves them, and they ease
    /// back to them.
    /// </summary>
    static float curAngle = -135.3f;
    static float recoilInter = 80f;

    static float angleX = -113.3f;
    static float projInterp = 80f;

    static Matrix tempGunWorld = Matrix.Identity;
    static Vector2 tempVec2 = Vector2.Zero;

    static Vector4 vecBonusTime = Vector4.Zero;
    static Vector4 vecMaxAlpha = Vector4.Zero;
    static Matrix tempUV = Matrix.Identity;

    static Vector2 vec2GaugeMeasure = Vector2.Zero;

    /// <summary>
    /// Used as the origin of the shadow copy of HUD text, which shifts the dark copy below and to
    /// the right of the coloured one drawn over it.
    /// </summary>
    static Vector2 animVector = new Vector2(-2, -2);

    static Rectangle recticleScreenPos = new Rectangle();
    static Rectangle recticleScreenPos2 = new Rectangle();
    /// <summary>
    /// Text colour and shadow colour for the MANUAL GUNNER prompt.
    /// </summary>
    static Color gaugeColor = new Color(218, 184, 139);
    static Color gaugeColor2 = new Color(92, 46, 22);

    static Vector3 vecRotatedPosition = Vector3.Zero;
    static Vector3 vecProjected = Vector3.Zero;
    static Vector2 vec2ProjectedW2 = Vector2.Zero;
    static Vector2 vec2ProjectedW = Vector2.Zero;

    /// <summary>
    /// 32-pixel marker rectangle. Its corner is set 16 pixels up and left of a target's screen
    /// position, so the marker is centred on the target.
    /// </summary>
    static Rectangle recticleScreenPosMG = new Rectangle( 0, 0, 32, 32); 

    /// <summary>
    /// Called with a view id that selects per-view matrices and is passed to every ray cast.
    /// Projectiles always advance, while turret control and enemy fire run only in an unpaused boss
    /// wave. Whatever it writes to the BaseWorld, HeadWorld and MannedWorld entries for id is what
    /// the draw methods use for that view.
    /// </summary>
    public override void Update (float timeDelta, int id)
    {
        // Only the controlling player can use turrets, feel their fire or hear their volume
        // falloff.
        PlayerBase tempCurrentPlayer = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value];
        // Cleared every frame and set again only while the player stands in a mount zone, so the
        // X-button override lasts exactly as long as the prompt.
        tempCurrentPlayer.OverrideButtonX = false;

        Vector3 didHit;
        // An in-flight shot is tested in order against enemy RPGs (player shots only), the world
        // ahead, the player, the boss and then the missiles. Any branch that clears InFlight keeps
        // the later branches from drawing its tracer this frame.
        for (int i = 0; i < 16; i ++)
        {
            if (lasers[i].InFlight)
            {
                if (lasers[i].Life > 0f)
                {
                    bool hitRpg = false;
                    // Enemy rockets live in RPG.allRPGs. The break means one shot destroys at most
                    // one of them.
                    for (int k = 0; k < RPG.MaxNumberRPGs; k++)
                    {
                        if (lasers[i].FromPlayer && RPG.allRPGs[k].InUse && RPG.allRPGs[k].Life > 0f)
                        {
                            didHit = RPG.allRPGs[k].Position - lasers[i].Origin;
                            // Player shots within 140 units of a live enemy RPG destroy it; its
                            // cue is stopped and disposed once, guarded by IsDisposed.
                            if (didHit.LengthSquared() < 140f * 140f)
                            {
                                RPG.allRPGs[k].InUse = false;
                                RPG.allRPGs[k].Life = -1f;
                                if (!RPG.allRPGs[k].RPGSound.IsDisposed)
                                {
                                    RPG.allRPGs[k].RPGSound.Stop(AudioStopOptions.Immediate);
                                    RPG.allRPGs[k].RPGSound.Dispose();
                                }
                                lasers[i].InFlight = false;
                                particles.SpawnGrenadeExplosion(lasers[i].Origin, 0.5f);
                                hitRpg = true;
                                break;
                            }
                        }
                    }

                    // Only shots that did not hit an RPG go on to test the world, the player, the
                    // boss and missiles.
                    if (!hitRpg)
                    {
                        tempSegment.OnlyWalkable = true;
                        tempSegment.SegmentDirection = lasers[i].Heading;
                        // The world test reaches 180 units ahead, a little past the 170-unit step
                        // the shot takes at the end of the frame, so a surface between frames is
                        // not skipped.
                        tempSegment.SegmentLength = 180;
                        tempSegment.SegmentStart = lasers[i].Origin;
                        tempSegment.SegmentEnd = tempSegment.SegmentStart + lasers[i].Heading * tempSegment.SegmentLength;
                        tempSegment.PreComputeParameters();
                        // A result of MaterialType.None means nothing was hit. Any other material
                        // means tempSegment.hitDistance holds the distance along the segment.
                        MaterialType mT = LevelOutside.RayCast(id, ref tempSegment, true);
                        if (mT != MaterialType.None)
                        {
                            lasers[i].InFlight = false;
                            // Pull the impact point back 80 along the heading and down 60 so the
                            // explosion sits in front of the surface.
                            lasers[i].Origin += lasers[i].Heading * (tempSegment.hitDistance - 80);
                            lasers[i].Origin.Y -= 60f;
                            particles.SpawnGrenadeExplosion(lasers[i].Origin, 0.3f);

                            // FromTurret marks shots from unmanned turrets; only those deal splash
                            // damage to the player.
                            if (lasers[i].FromTurret && tempCurrentPlayer.Health > 0f)
                            {
                                didHit = tempCurrentPlayer.vecPosition - lasers[i].Origin;
                                float fun = didHit.LengthSquared();

                                // Falloff from squared distance: at 300 units away fun =
                                // 90000/360000 = 0.25, so damage is (1 - 0.25) * 10 = 7.5; at 600
                                // or more no damage is dealt.
                                if (fun < 360000f) //less than 600 units away
                                {
                                    fun = 1f - (fun / 360000f);
                                    fun *= 10f;
                                    tempCurrentPlayer.Health -= fun;
                                    // Death triggers only when Health drops below zero, not when
                                    // it reaches exactly zero.
                                    if (tempCurrentPlayer.Health < 0f)
                                    {
                                        didHit = Vector3.UnitY;
                                        tempCurrentPlayer.ProcessDeath(DamegePacketType.Ship, ref didHit);
                                    }
                                }
                            }
                        }
                        else
                        {
                            int dmgHit = 0;
                            if (tempCurrentPlayer.Health > 0f )
                            {
                                didHit = lasers[i].Origin - tempCurrentPlayer.vecPosition;
                                // Player ray test only within 170 units (28900 = 170 squared); a
                                // hit does half its raycast damage.
                                if (didHit.LengthSquared() < 28900f)
                                {
                                    DamegePacketType dpPack = DamegePacketType.Ship;
                                    // A positive return is the damage dealt, and zero means the
                                    // shot missed the player.
                                    dmgHit = tempCurrentPlayer.RayCast(lasers[i].Origin, ref lasers[i].Heading, ref dpPack, 1f);
                                }
                            }
                            if (dmgHit > 0)
                            {
                                tempCurrentPlayer.Health -= (float)dmgHit * (0.5f);
                                if (tempCurrentPlayer.Health < 0f)
                                {
                                    // Only a killing hit ends the shot here. A non-lethal hit
                                    // leaves it in flight, but because it skips the else branch,
                                    // it draws no tracer and runs no boss or missile test this
                                    // frame.
                                    lasers[i].InFlight = false;
                                    didHit = Vector3.UnitY;
                                    tempCurrentPlayer.ProcessDeath(DamegePacketType.Ship, ref didHit);
                                }
                            }
                            else
                            {
                                Ray lineForArms = new Ray(lasers[i].Origin, lasers[i].Heading);
                                float forArms = ZombieWaveController.BossShip.IntersectHitSphere(lineForArms, id);
                                // Cheap sphere test first, then the box test; only a box hit
                                // closer than 80 counts and takes 0.05 boss health.
                                if (forArms < 80f)
                                {
                                    forArms = ZombieWaveController.BossShip.IntersectHitBox(lineForArms, id);
                                    if (forArms < 80f)
                                    {
                                        lasers[i].InFlight = false;
                                        particles.SpawnGrenadeExplosion(
                                            lasers[i].Origin + lasers[i].Heading * forArms, 1.5f);
                                        Mothership.SetHealth(Mothership.GetHealth() - 0.05f);
                                    }
                                }
                                // Each shot within 450 units of a missile removes one point of its
                                // State; reaching 0 spawns the big explosion.
                                for (int k = 0; k < Mothership.MissileCount; k++)
                                {
                                    if (Mothership.Missiles[k].State() > 0)
                                    {
                                        // Missile distance is measured from a point 70 units ahead
                                        // of the shot along its heading, not from the shot's own
                                        // origin.
                                        tempPos = lasers[i].Origin + lasers[i].Heading * 70;
                                        didHit = Mothership.Missiles[k].position - tempPos;
                                        // The loop has no break, so one shot takes a point from
                                        // every live missile within 450 units of that point.
                                        if (didHit.LengthSquared() < 450 * 450)
                                        {
                                            lasers[i].InFlight = false;
                                            PropPlacement missile = Mothership.Missiles[k];
                                            missile.State(missile.State() - 1);
                                            if (Mothership.Missiles[k].State() <= 0)
                                            {
                                                particles.SpawnShipExplosion(
                                                    Mothership.Missiles[k].position, 4.0f);
                                            }
                                            else
                                            { particles.SpawnGrenadeExplosion(lasers[i].Origin, 0.2f); }
                                        }
                                    }
                                }
                                // Only shots still in flight after every hit test draw a tracer;
                                // player shots (FromPlayer) also add a point light.
                                if (lasers[i].InFlight)
                                {
                                    activeColor = Color.Yellow;
                                    particles.SpawnTurretParticle(ref lasers[i].Origin, ref lasers[i].Heading,
                                        activeColor, lasers[i].FromPlayer);
                                    if (lasers[i].FromPlayer)
                                    {
                                        LevelBaseMenu.PointLights.AddDynamicPointLight(
                                            ref lasers[i].Origin, ref activeColor, 800, 2000, id);
                                    }
                                }
                            }
                        }

                        // Life is the remaining lifetime of the shot (1.5 at launch); the shot
                        // steps 170 units per frame.
                        lasers[i].Life -= timeDelta;
                        // Assuming 30 frames per second, a Life of 1.5 lasts about 45 steps, which
                        // is roughly 7650 units of travel.
                        lasers[i].Origin += lasers[i].Heading * 170;
                    }
                }
                else
                {
                    // An expired shot is freed without an explosion.
                    lasers[i].InFlight = false;
                }
            }
        }

        // Becomes true when any live rocket has a target, and it decides below whether rpgTarget
        // is kept.
        bool hadRP = false;
        for (int i = 0; i < 8; i++)
        {
            if (rockets[i].InFlight)
            {
                if (rockets[i].Life > 0f)
                {
                    // Stays None unless the late-life world test below runs, so a young rocket
                    // never collides with the world.
                    MaterialType rayT = MaterialType.None;

                    // Rocket speed (Speed) ramps by 0.7 per frame from 20 at launch up to 160
                    // units per frame.
                    if (rockets[i].Speed < 160f)
                    { rockets[i].Speed += 0.7f; }
                    if (rockets[i].Homing < 0.15f)
                    { rockets[i].Homing += 0.001f; }

                    if (rockets[i].Target >= 0)
                    {
                        hadRP = true;
                        rpgTarget = rockets[i].Target;
                        // Target 255 means the rocket homes on the boss aim point; any other
                        // non-negative value indexes Mothership.Missiles; -1 means no target.
                        if (rockets[i].Target == 255)
                        { targetPos = ZombieWaveController.BossShip.GetAimPoint(id); }
                        else { targetPos = Mothership.Missiles[rockets[i].Target].position; }
                        targetNormal = targetPos - rockets[i].Location;
                        targetNormal.Normalize();
                        // Lerp on vectors scaled by 100 then renormalise; Homing grows by 0.001 per
                        // frame up to 0.15, so homing turns sharper the longer the rocket flies.
                        rockets[i].Direction =
                            Vector3.Lerp(rockets[i].Direction * 100f, targetNormal * 100f, rockets[i].Homing);
                        rockets[i].Direction.Normalize();
                    }
                    else
                    {
                        // Unlocked rockets drift: every 0.5 of wanderTimer (about 17 frames) a
                        // random offset of up to ±270 per axis is chosen and blended in.
                        wanderTimer -= 0.03f;
                        // Unlocked rockets also burn out faster, losing 0.01 of Life per frame
                        // on top of the elapsed time.
                        rockets[i].Life -= 0.01f;
                        // Unlike the capped step above, this increase has no limit, so an unlocked
                        // rocket's Homing keeps growing by 0.002 per frame for as long as it
                        // flies.
                        rockets[i].Homing += 0.002f;
                        if (wanderTimer < 0)
                        {
                            wanderTimer = 0.5f;
                            wanderOffset.X = (float)(EndGameEngine.randGenerator.NextDouble() - 0.5) * 540f;
                            wanderOffset.Y = (float)(EndGameEngine.randGenerator.NextDouble() - 0.5) * 540f;
                            wanderOffset.Z = (float)(EndGameEngine.randGenerator.NextDouble() - 0.5) * 540f;
                        }

                        // The pull point is 1000 units ahead plus the wander offset. A 270-unit
                        // offset on one axis bends the target direction by about 15 degrees.
                        targetNormal = rockets[i].Direction * 1000 + wanderOffset;
                        rockets[i].Direction = Vector3.Lerp
                            (rockets[i].Direction * 1000, targetNormal, rockets[i].Homing);
                        rockets[i].Direction.Normalize();
                    }

                    // Life starts at 8 and is only reduced by elapsed time, so world collision
                    // is tested only near the end of a rocket's life, after about 6.5 seconds.
                    if (rockets[i].Life < 1.425f)
                    {
                        // Unlike the shot test, this cast is made with OnlyWalkable off.
                        tempSegment.OnlyWalkable = false;
                        tempSegment.SegmentDirection = rockets[i].Direction;
                        // Ray length is the distance travelled this frame plus 20, so a fast
                        // rocket cannot tunnel through geometry between frames.
                        tempSegment.SegmentLength = rockets[i].Speed + 20;
                        tempSegment.SegmentStart = rockets[i].Location;
                        tempSegment.SegmentEnd = rockets[i].Location + rockets[i].Direction * tempSegment.SegmentLength;
                        tempSegment.PreComputeParameters();
                        rayT = LevelOutside.RayCast(id, ref tempSegment, true);
                    }

                    // A world hit moves the blast point 80 back along the path and 60 down, as for
                    // shots, then DetonateRpg runs with 1 and a grenade explosion spawns there.
                    if (rayT != MaterialType.None)
                    {
                        rockets[i].InFlight = false;
                        rockets[i].Location +=
                            rockets[i].Direction * (tempSegment.hitDistance - 80f);
                        rockets[i].Location.Y -= 60f;
                        DetonateRpg(i, 1f);
                        particles.SpawnGrenadeExplosion(rockets[i].Location, 0.5f);
                    }
                    else
                    {
                        // The proximity test uses the position after this frame's move, so a hit
                        // is caught before the rocket passes its target.
                        tempPos = rockets[i].Location + rockets[i].Direction * rockets[i].Speed;
                        if (rockets[i].Target >= 0)
                        {
                            didHit = targetPos - tempPos;
                            // Rocket proximity hit within 200 units of its target; a missile is
                            // destroyed outright, while the boss loses 4 health.
                            if (didHit.LengthSquared() < 200f * 200f)
                            {
                                rockets[i].InFlight = false;
                                DetonateRpg(i, 4f);
                                particles.SpawnShipExplosion(rockets[i].Location, 4.0f);

                                if (rockets[i].Target != 255)
                                {
                                    // Setting State to 0 removes the missile from every later hit
                                    // test and lock scan, since those only consider State above 0.
                                    Mothership.Missiles[rockets[i].Target].State(0);
                                }
                                else
                                { Mothership.SetHealth(Mothership.GetHealth() - (4f)); }
                            }
                        }

                        if (rockets[i].InFlight)
                        {
                            particles.SpawnSmallRPGTrial(ref rockets[i].Location, ref rockets[i].Direction);
                            if (rockets[i].Sound.IsPlaying)
                            {
                                float friendy = (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition -
                                    rockets[i].Location).LengthSquared();
                                // Volume scales with squared distance to the player; at 1000 units
                                // friendy = 1000000/500000 = 2, so "vol" is 20000.
                                friendy /= 500000f;
                                rockets[i].Sound.SetVariable("vol", friendy * 10000f);
                            }
                        }
                    }

                    // Elapsed time is taken after the tests. Assuming 30 frames per second, a
                    // locked rocket's Life of 8 lasts about 240 frames unless it hits something
                    // first.
                    rockets[i].Life -= timeDelta;
                    rockets[i].Location += rockets[i].Direction * rockets[i].Speed;
                }
                else
                {
                    // The cue is not stopped here. On the next frame the idle branch below stops
                    // and disposes it.
                    rockets[i].InFlight = false;
                }
            }
            else if (!rockets[i].Sound.IsDisposed)
            {
                rockets[i].Sound.Stop(AudioStopOptions.Immediate);
                rockets[i].Sound.Dispose();
            }
        }

        // rpgTarget is only kept while some homing rocket is live, so the HUD lock marker clears
        // when none is.
        if (!hadRP)
        { rpgTarget = -1; }

        // Projectiles above keep simulating while paused or outside the boss wave; turret control
        // and firing below do not.
        if (IsPaused() || !ZombieWaveController.IsBossWave)
        { return; }

        // Heat above 2 locks out rapid fire until heat decays back to 0, at 0.015 per frame, which
        // is about 134 frames from 2.
        if (heatParticleTimer > 2)
            overheated = true;
        // Decay runs on every unpaused boss-wave frame, whether or not a turret is manned.
        heatParticleTimer -= 0.015f;
        if (heatParticleTimer < 0)
        {
            overheated = false;
            heatParticleTimer = 0;
        }
        // Rocket charge refills at 0.0025 per frame, so about 400 frames from 0 to the firing
        // threshold of 1.
        rpgCharge += 0.0025f;

        // Cleared here and set again by any manned or dismounting turret in the loop below.
        AnyDroneActive = false;
        // Each turret takes exactly one branch: the seated player's controls, or the unmanned
        // branch with the mount prompt, base pose and gunner.
        foreach (WeaponState t in Drones)
        {
            // IsManned means the player is mounted on this turret; IsDismounting marks the one
            // frame of dismounting.
            if (t.IsManned || t.IsDismounting)
            {
                AnyDroneActive = true;
                // While seated, the player's own movement, right trigger and projection are
                // overridden, and the zoom narrows when the player is sighted.
                t.IsPlayerNear = false;
                tempCurrentPlayer.OverridePosition = true;
                tempCurrentPlayer.OverrideButtonTriggerRight = true;
                tempCurrentPlayer.OverrideProjection = tempCurrentPlayer.isSighted[id];
                tempCurrentPlayer.ZoomOverride = tempCurrentPlayer.isSighted[id] ?
                    0.76624215f : MathHelper.PiOver4;

                // Pitch-up limit depends on yaw: at the turret's yaw centre TempHEMuli is 15 + 1 *
                // 20 = 35 degrees; 80 degrees off it is 15 + 0.5 * 20 = 25, and 160 off it is 15.
                float TempHEMuli = 1 - Math.Abs(t.Angles.Z - tempCurrentPlayer.Angles.X) / 160f;
                TempHEMuli = 15f + TempHEMuli * 20f;
                if (tempCurrentPlayer.Angles.Y > TempHEMuli)
                { tempCurrentPlayer.Angles.Y = TempHEMuli; }
                // Looking down is clamped at -60 degrees whatever the yaw.
                if (tempCurrentPlayer.Angles.Y < -60f)
                { tempCurrentPlayer.Angles.Y = -60f; }

                Matrix TempPosRot = Matrix.Identity;
                Matrix interPolRot = Matrix.Identity;
                Vector3 TempNormal = Vector3.Zero;
                Vector3 TempNormal3 = Vector3.Zero;
                Vector3 TempNormal2 = Vector3.Zero;

                Matrix.CreateRotationY(MathHelper.ToRadians(tempCurrentPlayer.Angles.X), out TempPosRot);
                TempNormal2 = Vector3.UnitY;
                // Yaw around Y, then pitch around the axis perpendicular to Y and the yawed X
                // axis, to get the aim direction.
                Matrix.CreateFromAxisAngle(ref TempNormal2, MathHelper.ToRadians(tempCurrentPlayer.Angles.X), out TempPosRot);
                TempNormal = Vector3.UnitX;
                Vector3.Transform(ref TempNormal, ref TempPosRot, out TempNormal);

                // Crossing Y with the yawed X axis gives a horizontal axis at right angles to the
                // aim. Pitch turns about it, and it is crossed again with the aim direction below
                // to build the camera's up vector.
                Vector3.Cross(ref TempNormal2, ref TempNormal, out TempNormal3);

                Matrix.CreateFromAxisAngle(ref TempNormal3, MathHelper.ToRadians(tempCurrentPlayer.Angles.Y), out interPolRot);
                Vector3.Transform(ref TempNormal, ref interPolRot, out TempNormal);
                TempNormal.Normalize();

                // The seat is 120 units above the turret base, and the camera eases toward it.
                addedTargetPos = t.BasePosition;
                addedTargetPos.Y += 120f;

                // Dismount frame: the player is placed 280 units behind the turret base and the
                // flag is cleared, so this runs once.
                if (t.IsDismounting)
                {
                    t.IsDismounting = false;
                    tempCurrentPlayer.Angles.X = t.Angles.Z + 90f;
                    tempCurrentPlayer.Angles.Y = 0;
                    // After normalising, only the sign of the base's Z remains, so the drop point
                    // moves 280 units toward Z 0. A base at Z 860 sets the player down at Z 580,
                    // 20 units below the base height, facing 90 degrees round from the turret's
                    // yaw.
                    tempNormal = t.BasePosition;
                    
                    tempNormal.X = 0;
                    tempNormal.Y = 0;
                    tempNormal.Normalize();

                    addedTargetPos = t.BasePosition;
                    addedTargetPos.Y -= 20f;
                    addedTargetPos += tempNormal * -280f;
                }

                // X pressed on this frame only (edge detect against last frame's state) leaves the
                // turret.
                if ((tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.X))
                    && (!tempCurrentPlayer.lastGamePadState.IsButtonDown(Buttons.X)))
                {
                    t.IsPlayerNear = false;
                    t.IsManned = false;
                    // Setting IsDismounting keeps this turret in the manned branch for one more
                    // frame. That frame repeats the drop pose, runs the overrides and easing once
                    // more, then clears the flag.
                    t.IsDismounting = true;

                    tempCurrentPlayer.Angles.X = t.Angles.Z + 90f;
                    tempCurrentPlayer.Angles.Y = 0;
                    tempNormal = t.BasePosition;

                    tempNormal.X = 0;
                    tempNormal.Y = 0;
                    tempNormal.Normalize();

                    addedTargetPos = t.BasePosition;
                    addedTargetPos.Y -= 20f;
                    addedTargetPos += tempNormal * -280f;
                }

                // The camera eases 20% per frame toward its seat; recoil nudges addedPos, angleX
                // and projInterp, which then spring back.
                addedPos = Vector3.Lerp(addedPos, addedTargetPos, 0.2f);
                angleX = MathHelper.Lerp(angleX, curAngle, 0.5f);
                projInterp = MathHelper.Lerp(projInterp, recoilInter, 0.5f);

                // The eased seat position and the aim direction replace the player's own position
                // and view, so the camera follows addedPos rather than the player's movement.
                tempCurrentPlayer.OverridePos = addedPos;
                tempCurrentPlayer.OverrideDir = TempNormal;
                tempCurrentPlayer.OverrideUp = Vector3.Cross(TempNormal, TempNormal3);
                tempCurrentPlayer.vecPosition = addedPos;
                tempCurrentPlayer.vecDirection = TempNormal;

                for (int i = 0; i < 4; i++)
                {
                    // Gun model hangs off the inverted view matrix, offset forward by projInterp
                    // and up by angleX, so recoil moves it.
                    muzzleMatrix = Matrix.Invert(tempCurrentPlayer.mDataQueue[id].view);
                    muzzleMatrix.Translation = tempCurrentPlayer.mDataQueue[id].cameraPos + (muzzleMatrix.Forward * projInterp) +
                        (muzzleMatrix.Up * angleX);
                    
                    // Each muzzle bone is transformed by the recoiling gun matrix, so shots leave
                    // from where the drawn barrels are.
                    vecMuzzleFlashPositions[i] = (propTransforms[muzzleIndexBones[i]] * muzzleMatrix).Translation;

                    // Offsets from the seat: muzzle 0 goes right 10 and down 16, muzzle 1 left 10
                    // and down 16, muzzle 2 right 10 and down 30, and muzzle 3 left 10 and down
                    // 30.
                    vecMuzzleLights[i] = addedPos;

                    // Light points sit ±10 right and 16 or 30 down of the seat; fire direction
                    // runs from them through the muzzle bone.
                    if (i == 0 || i == 2)
                    {
                        vecMuzzleLights[i] += muzzleMatrix.Right * 10f;
                    }
                    else
                    {
                        vecMuzzleLights[i] += muzzleMatrix.Right * -10f;
                    }

                    if (i == 0 || i == 1)
                    {
                        vecMuzzleLights[i] -= muzzleMatrix.Up * 16f;
                    }
                    else
                    {
                        vecMuzzleLights[i] -= muzzleMatrix.Up * 30f;
                    }
                }

                // Holding the left trigger refreshes the on-screen lock markers every frame, and
                // releasing it clears them all.
                if (tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.LeftTrigger))
                {
                    for (int i = 0; i < MaxTargetLock; i ++)
                    {
                        bool foundIt = false;
                        Vector3 projected = Vector3.Zero;
                        Vector3 targetWorld = Vector3.Zero;
                        Vector2 screenPos = Vector2.Zero;
                        Vector2 groundDelta = Vector2.Zero;
                        // The last lock slot is reserved for the boss aim point; slots 0 to
                        // MaxTargetLock - 2 mirror Mothership.Missiles by index, so MaxTargetLock
                        // - 1 must not exceed the missile array size.
                        if (i == MaxTargetLock - 1)
                        {
                            foundIt = true;
                            targetWorld = ZombieWaveController.BossShip.GetAimPoint(id);
                        }
                        else if (Mothership.Missiles[i].State() > 0)
                        {
                            foundIt = true;
                            targetWorld = Mothership.Missiles[i].position;
                        }

                        if (foundIt)
                        {
                            // Ground-plane dot product skips targets behind the player, which
                            // Viewport.Project would otherwise mirror onto the screen.
                            groundDelta.X = targetWorld.X - tempCurrentPlayer.vecPosition.X;
                            groundDelta.Y = targetWorld.Z - tempCurrentPlayer.vecPosition.Z;
                            float facing = (groundDelta.X * tempCurrentPlayer.vecDirection.X) +
                                (groundDelta.Y * tempCurrentPlayer.vecDirection.Z);

                            if (facing > 0)
                            {
                                projected = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport.Project(
                                    targetWorld, tempCurrentPlayer.mDataQueue[id].projection,
                                    tempCurrentPlayer.mDataQueue[id].view, Matrix.Identity
                                    );
                                // Subtracting the player's viewport origin makes marker positions
                                // relative to that player's viewport, which DrawPost uses
                                // directly.
                                screenPos = new Vector2(
                                    projected.X - tempCurrentPlayer.vpViewPort.X,
                                    projected.Y - tempCurrentPlayer.vpViewPort.Y
                                    );

                                lockInfos[i].Active = true;
                                lockInfos[i].Position = screenPos;
                            }
                            else
                            {
                                lockInfos[i].Active = false;
                            }
                        }
                        else
                        {
                            lockInfos[i].Active = false;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < MaxTargetLock; i ++)
                    {
                        lockInfos[i].Active = false;
                    }
                }

                // The cooldown keeps counting down while the triggers are up, so a fire tick runs
                // as soon as a trigger is pressed after a pause.
                muzzleFlashTimer -= timeDelta;
                if (tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.RightTrigger) ||
                    tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.LeftTrigger))
                {
                    // muzzleFlashTimer gates every fire action to one per 0.1 seconds.
                    if (muzzleFlashTimer < 0)
                    {
                        // Every fire tick uses the muzzle currently in the cycle for both its
                        // position and its direction.
                        Vector3 muzzlePos = vecMuzzleFlashPositions[muzzleIndex];
                        Vector3 fireDir = Vector3.Normalize(muzzlePos - vecMuzzleLights[muzzleIndex]);

                        // Lock scanning needs the left trigger and a charge of at least 1.
                        // Otherwise the else branch clears the lock on every fire tick, so firing
                        // with the right trigger alone always drops any lock.
                        if (rpgCharge >= 1f && (tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.LeftTrigger)))
                        {
                            Ray tempRayT = new Ray(muzzlePos, fireDir);
                            BoundingSphere boundSphere = new BoundingSphere();
                            // Lock-on builds while the ray from the muzzle passes within 500 of a
                            // target: about 60 frames at 0.0334 per frame to reach 2.
                            if (aimTimer < 2f)
                            {
                                // Tracks the nearest hit along the ray, so the candidate closest
                                // to the muzzle becomes aimTarget. It stays at MaxValue when
                                // nothing is crossed.
                                float foundLength = Single.MaxValue;
                                for (int i = 0; i < Mothership.MissileCount; i++)
                                {
                                    if (Mothership.Missiles[i].State() > 0)
                                    {
                                        boundSphere.Center = Mothership.Missiles[i].position;
                                        boundSphere.Radius = 500f;
                                        // Returns null on a miss, and 0 when the ray starts inside
                                        // the sphere.
                                        Nullable<float> result = tempRayT.Intersects(boundSphere);
                                        if (result.HasValue && result.Value < foundLength)
                                        {
                                            foundLength = result.Value;
                                            aimTarget = i;
                                            // The lock tone starts only when aimTimer is exactly
                                            // 0, that is, at the start of a fresh lock.
                                            if (aimTimer == 0)
                                            {
                                                // At most one lock tone plays: any existing cue is
                                                // stopped and disposed, then a fresh cue is fetched
                                                // and started.
                                                if (lockSound == null)
                                                {
                                                    lockSound = EndGameEngine.SoundBnk.GetCue("Player_Lock_Breaker_Act");
                                                }
                                                else if (!lockSound.IsDisposed)
                                                {
                                                    lockSound.Stop(AudioStopOptions.Immediate);
                                                    lockSound.Dispose();
                                                }
                                                lockSound = EndGameEngine.SoundBnk.GetCue("Player_Lock_Breaker_Act");
                                                lockSound.Play();
                                            }
                                            aimTimer += 0.0334f;
                                            if (aimTimer >= 2)
                                            {
                                                // The completion sound plays on the tick that
                                                // reaches 2. break only leaves the missile scan, so
                                                // the boss block below still runs and, if its hit is
                                                // nearer, takes over aimTarget and lockedTarget.
                                                EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105197393)).Play();
                                                lockedTarget = i;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The boss aim point is a lock candidate only during a salvo; a
                                // nearer hit overrides a missile, with target 255.
                                if (Mothership.IsSalvoFiring())
                                {
                                    boundSphere.Center = ZombieWaveController.BossShip.GetAimPoint(id);
                                    boundSphere.Radius = 500f;
                                    Nullable<float> result = tempRayT.Intersects(boundSphere);
                                    if (result.HasValue && result.Value < foundLength)
                                    {
                                        foundLength = result.Value;
                                        aimTarget = 255;
                                        if (aimTimer == 0)
                                        {
                                            if (lockSound == null)
                                            {
                                                lockSound = EndGameEngine.SoundBnk.GetCue("Player_Lock_Breaker_Act");
                                            }
                                            else if (!lockSound.IsDisposed)
                                            {
                                                lockSound.Stop(AudioStopOptions.Immediate);
                                                lockSound.Dispose();
                                            }
                                            lockSound = EndGameEngine.SoundBnk.GetCue("Player_Lock_Breaker_Act");
                                            lockSound.Play();
                                        }
                                        aimTimer += 0.0334f;
                                        if (aimTimer >= 2)
                                        {
                                            EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105197393)).Play();
                                            lockedTarget = 255;
                                        }
                                    }
                                }
                                // With nothing under the ray, a partial lock bleeds off at 0.08
                                // per frame and is clamped at 0.
                                if (aimTimer < 2 && foundLength == Single.MaxValue)
                                {
                                    aimTimer -= 0.08f;
                                    if (aimTimer < 0)
                                    { aimTimer = 0; }
                                }
                            }
                        }
                        else
                        {
                            // Runs on every fire tick without the left trigger or without a full
                            // charge, and resets the lock to nothing.
                            aimTimer = 0;
                            lockedTarget = -1;
                            aimTarget = -1;
                        }

                        // Rapid fire needs the right trigger alone and no overheat; each shot adds
                        // 0.11 heat, so about 19 shots reach the overheat level of 2.
                        if ((!overheated) && (!tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.LeftTrigger)) &&
                            tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.RightTrigger))
                        {
                            // Heat is added before a free slot is looked for, so a shot that finds
                            // all 16 slots busy still heats the gun.
                            heatParticleTimer += 0.11f;

                            // Takes the first free shot slot of the 16 shared with enemy turrets;
                            // if all are busy, nothing is fired.
                            for (int i = 0; i < 16; i++)
                            {
                                if (!lasers[i].InFlight)
                                {
                                    // Recoil: the seat moves back 10 along the aim, the gun drops
                                    // 1 and pulls back 5, and the lerps earlier in this branch
                                    // return each value over the next frames.
                                    muzzleFlashTimer = 0.1f;
                                    addedPos -= TempNormal * 10f;
                                    angleX -= 1f;
                                    projInterp -= 5f;
                                    particles.SpawnTurretMuzzleFlash(ref muzzlePos, ref fireDir);
                                    EndGameEngine.SoundBnk.GetCue("Player_Turret_Shot").Play();
                                    ControllerBase.SetVibration(EndGameEngine.controllingPlayer.Value, 0.125f, 0.125f, 0.7f, 0.7f);
                                    lasers[i].InFlight = true;
                                    lasers[i].FromPlayer = true;
                                    lasers[i].FromTurret = false;
                                    lasers[i].Life = 1.5f;
                                    // Shots start 80 units past the muzzle along the fire
                                    // direction.
                                    lasers[i].Origin = muzzlePos + (fireDir * 80);
                                    lasers[i].Heading = fireDir;
                                    break;
                                }
                            }
                        }

                        // The rocket needs both triggers and charge above 1; the first free slot
                        // of 8 takes it and charge resets to 0.
                        if (rpgCharge > 1 &&
                            tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.LeftTrigger) &&
                            tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.RightTrigger))
                        {
                            for (int i = 0; i < 8; i ++)
                            {
                                if (!rockets[i].InFlight)
                                {
                                    // Emptying the charge also ends lock scanning. Below 1, the
                                    // next fire tick takes the reset branch and clears aimTimer
                                    // and the lock.
                                    rpgCharge = 0f;
                                    muzzleFlashTimer = 0.1f;
                                    addedPos -= TempNormal * 10f;
                                    angleX -= 1f;
                                    projInterp -= 5f;

                                    ControllerBase.SetVibration(EndGameEngine.controllingPlayer.Value, 0.125f, 0.125f, 0.7f, 0.7f);
                                    rockets[i].InFlight = true;
                                    rockets[i].Life = 8f;
                                    rockets[i].Speed = 20;
                                    rockets[i].Homing = 0;
                                    // Launches with the current lock (-1, a missile index or 255);
                                    // an unlocked rocket wanders instead of homing.
                                    rockets[i].Target = lockedTarget;
                                    rockets[i].Location = muzzlePos;
                                    rockets[i].Direction = fireDir;

                                    EndGameEngine.SoundBnk.GetCue("Player_RPG_Start").Play();
                                    // The slot's old cue is stopped and disposed before a new one
                                    // is fetched, so each rocket slot owns one cue.
                                    if (!rockets[i].Sound.IsDisposed)
                                    {
                                        rockets[i].Sound.Stop(AudioStopOptions.Immediate);
                                        rockets[i].Sound.Dispose();
                                    }
                                    rockets[i].Sound = EndGameEngine.SoundBnk.GetCue("Player_Rpg");
                                    rockets[i].Sound.Play();
                                    break;
                                }
                            }
                        }
                        // Shots and rockets cycle through the four muzzles in turn.
                        muzzleIndex++;
                        if (muzzleIndex > 3)
                        { muzzleIndex = 0; }
                    }
                }
                else
                {
                    // Releasing both triggers clears any lock in progress or committed.
                    aimTimer = 0;
                    lockedTarget = -1;
                    aimTarget = -1;
                }

                // Above half the overheat level the muzzles smoke, one muzzle per frame in turn.
                if (heatParticleTimer > 1)
                {
                    // Smoke starts once heat passes 1 and stops when it falls back to 1 or below.
                    particles.SpawnMuzzleHeat(ref vecMuzzleFlashPositions[heatMeleeI], 1.25f);
                    heatMeleeI++;
                    if (heatMeleeI > 3)
                    { heatMeleeI = 0; }
                }

                // The inverted view matrix is the camera's world pose, which the gun's axes lag
                // behind.
                preMuzzleMat = Matrix.Invert(tempCurrentPlayer.mDataQueue[id].view);

                // Gun orientation lags the camera by lerping its axes 75% per frame; the axes are
                // not re-orthonormalised.
                headMatrix.Forward = Vector3.Lerp(headMatrix.Forward, preMuzzleMat.Forward, 0.75f);
                headMatrix.Right = Vector3.Lerp(headMatrix.Right, preMuzzleMat.Right, 0.75f);
                headMatrix.Up = Vector3.Lerp(headMatrix.Up, preMuzzleMat.Up, 0.75f);
                // The translation uses the lagged axes, so the gun drifts behind a fast turn as
                // well as recoiling.
                headMatrix.Translation = tempCurrentPlayer.mDataQueue[id].cameraPos + 
                    (headMatrix.Forward * projInterp) + (headMatrix.Up * angleX);

                // Draw renders a manned turret with MannedWorld instead of HeadWorld.
                t.MannedWorld[id] = headMatrix;

                // While manned, only the head's Right, Up and Translation are rewritten and its
                // Forward is kept. This pose matters once the turret is drawn unmanned again, from
                // the dismount frame on.
                tempNormal = tempCurrentPlayer.vecPosition;
                tempNormal.Y -= 90f;
                tempNormal -= t.BasePosition;
                tempNormal.Normalize();

                t.HeadWorld[id].Right = Vector3.Normalize(Vector3.Cross(tempNormal, Vector3.UnitY));
                t.HeadWorld[id].Up = Vector3.Normalize(Vector3.Cross(matWorld[id].Right, tempNormal));

                t.HeadWorld[id].Translation = t.BasePosition;
            }
            else
            {
                // Mount zone: within 100 units vertically and, on the ground plane, within 80
                // units of the base or of a point 40 units toward negative Z from it. Mounting is
                // barred in the late final phase.
                toGun = t.BasePosition - tempCurrentPlayer.vecPosition;
                if (Math.Abs(toGun.Y) < 100f && !Mothership.IsLateFinalPhase())
                {
                    toGun.Y = 0.0f;
                    float gunDistance = toGun.LengthSquared();
                    // Second proximity test 40 units off along Z widens the mount zone toward one
                    // side of the turret.
                    if (gunDistance >= 80f * 80f)
                    {
                        toGun.Z -= 40;
                        gunDistance = toGun.LengthSquared();
                    }

                    if (gunDistance < 80f * 80f)
                    {
                        t.IsPlayerNear = true;
                        tempCurrentPlayer.OverrideButtonX = true;
                        // Inside 60 units the player is pushed out, harder the closer they stand.
                        if (gunDistance < 60 * 60)
                        {
                            // Example: at 30 units gunDistance is 900, the factor is 1 - 900/3600
                            // = 0.75, and the player moves 22.5 units away from the base in one
                            // frame.
                            tempCurrentPlayer.vecPosition -= toGun *
                                (1f - ((gunDistance) / (60f * 60f)));
                        }

                        // Mounting snaps the camera straight to the seat (120 above the base) with
                        // no easing; break leaves the drone loop for this frame.
                        if ((tempCurrentPlayer.currentGamePadState.IsButtonDown(Buttons.X))
                            && !tempCurrentPlayer.lastGamePadState.IsButtonDown(Buttons.X))
                        {
                            t.IsManned = true;
                            tempCurrentPlayer.OverrideButtonTriggerRight = true;
                            tempCurrentPlayer.Angles.X = t.Angles.Z;
                            tempCurrentPlayer.Angles.Y = -10f;
                            // Seeding headMatrix from the current camera pose means the gun's lag
                            // lerp starts where the camera already is.
                            headMatrix = Matrix.Invert(tempCurrentPlayer.mDataQueue[id].view);
                            addedTargetPos = t.BasePosition;
                            addedTargetPos.Y += 120f;
                            addedPos = addedTargetPos;
                            // Leaving the loop means no later turret gets its pose, gunner or fire
                            // update this frame.
                            break;
                        }
                    }
                    else
                    {
                        t.IsPlayerNear = false;
                    }
                }
                else
                {
                    t.IsPlayerNear = false;
                }

                // The base faces along positive or negative Z by the sign of its Z, the same
                // direction used for dismounting. BaseWorld is rebuilt on every unmanned frame.
                tempNormal.X = 0;
                tempNormal.Y = 0.0f;
                tempNormal.Z = t.BasePosition.Z;
                tempNormal.Normalize();

                t.BaseWorld[id] = Matrix.Identity;
                t.BaseWorld[id].Forward = tempNormal;
                t.BaseWorld[id].Up = Vector3.UnitY;
                t.BaseWorld[id].Right = Vector3.Cross(tempNormal, Vector3.UnitY);
                t.BaseWorld[id].Translation = t.BasePosition;

                if (t.Gunner.Health <= 0)
                {
                    // Dead turret head settles over about 60 frames (SettleTimer 2 / 0.0334) back
                    // to upright, then copies the base pose.
                    t.SettleTimer -= 0.0334f;
                    if (t.SettleTimer > 0)
                    {
                        // Both vectors are scaled by 100, so the 5-unit threshold means the head's
                        // Up is within 0.05 of unit Y.
                        didHit = (t.HeadWorld[id].Up * 100f) - (Vector3.UnitY * 100f);
                        if (didHit.LengthSquared() > 5f * 5f)
                        {
                            // Up moves 20% of the way toward Y each frame, and Forward is rebuilt
                            // from it to stay at right angles to Right.
                            t.HeadWorld[id].Up = Vector3.Normalize(Vector3.Lerp(t.HeadWorld[id].Up * 100f, Vector3.UnitY * 100f, 0.2f));
                            t.HeadWorld[id].Forward = Vector3.Normalize(Vector3.Cross(t.HeadWorld[id].Up, t.HeadWorld[id].Right));
                        }
                        else
                        {
                            t.HeadWorld[id].Up = Vector3.UnitY;
                            Vector3 settleForward = t.BaseWorld[id].Forward;

                            // If the head faces away from the base, the blend target is skewed so
                            // the lerp does not pass through a zero vector.
                            if (Vector3.Dot(t.HeadWorld[id].Forward, settleForward) < 0)
                            {
                                float swap = settleForward.Z * 0.8f;
                                settleForward.Z = settleForward.Z * 0.2f;
                                settleForward.X = swap;
                            }
                            t.HeadWorld[id].Forward = Vector3.Normalize(Vector3.Lerp(t.HeadWorld[id].Forward * 100f,
                                settleForward * 100f, 0.2f));
                            t.HeadWorld[id].Right = Vector3.Normalize(Vector3.Cross(t.HeadWorld[id].Forward, Vector3.UnitY));
                        }
                    }
                    else
                    {
                        // Once the countdown ends, the head copies the base pose exactly.
                        t.HeadWorld[id] = t.BaseWorld[id];
                    }

                    // In the late final phase a transporter effect spawns at a dead turret's base
                    // every frame.
                    if (Mothership.IsLateFinalPhase())
                    { particles.SpawnTransporter(ref t.BasePosition); }
                }
                else
                {
                    Matrix animRoot = Matrix.Identity;
                    t.Gunner.AnimPlayer.Update(EndGameEngine.currentEleapsedTime.ElapsedGameTime, ref animRoot, id, 1f);

                    // Assumes exactly two view ids, 0 and 1; each view's frame runs half a frame
                    // ahead of the other's, which keeps both rig views advancing.
                    int otherId = (id == 1) ? 0 : 1;

                    // Frame index wraps to 0 at the animation texture height, and each wrap counts
                    // one loop.
                    t.Gunner.FrameIndex[id] = t.Gunner.FrameIndex[otherId] + 0.5f;
                    if (t.Gunner.FrameIndex[id] >= t.Gunner.AnimTexture.Height)
                    {
                        t.Gunner.FrameIndex[id] = 0;
                        t.Gunner.CurrentFrameLoopCount++;
                    }

                    // The head aims at a point 90 units below the player's position. Right and Up
                    // are then rebuilt by cross products so the frame stays orthonormal, with Up
                    // near Y.
                    tempNormal = tempCurrentPlayer.vecPosition;
                    tempNormal.Y -= 90f;
                    tempNormal -= t.BasePosition;
                    tempNormal.Normalize();

                    t.HeadWorld[id] = Matrix.Identity;
                    t.HeadWorld[id].Forward = tempNormal;
                    t.HeadWorld[id].Up = Vector3.UnitY;
                    t.HeadWorld[id].Right = Vector3.Normalize(Vector3.Cross(t.HeadWorld[id].Forward, t.HeadWorld[id].Up));
                    t.HeadWorld[id].Up = Vector3.Normalize(Vector3.Cross(t.HeadWorld[id].Right, t.HeadWorld[id].Forward));
                    t.HeadWorld[id].Translation = t.BasePosition;

                    // Negating both Forward and Right turns the frame 180 degrees about Up. Moving
                    // along the new Forward places the gunner 100 units from the head on the side
                    // away from the player.
                    tempGunWorld = t.HeadWorld[id];
                    tempGunWorld.Forward = tempGunWorld.Forward * -1f;
                    tempGunWorld.Right = tempGunWorld.Right * -1f;
                    tempGunWorld.Translation = tempGunWorld.Translation + tempGunWorld.Forward * 100f;

                    t.Gunner.BoneMatrices[id] = tempGunWorld;

                    // These timers step by a fixed 0.0334 per call, independent of timeDelta.
                    t.BurstTimer -= 0.0334f;
                    t.Cooldown -= 0.0334f;

                    // Enemy fire needs both Cooldown and BurstTimer below zero; bursts are spaced
                    // 0.18 apart.
                    if (t.Cooldown < 0f && t.BurstTimer < 0f)
                    {
                        // Bursts: BurstTimer runs from 0 to -2 over about 60 frames with a shot
                        // about every 6 frames, roughly 11 shots. Holstering then sets it to 2,
                        // which pauses fire for about 60 frames.
                        t.Cooldown = 0.18f;
                        // Once BurstTimer falls below -2, the turret holsters and pauses; the
                        // next clear shot unholsters it with a 1.2 delay.
                        if (t.BurstTimer < -2.0f)
                        {
                            t.IsHolstered = true;
                            t.BurstTimer = 2.0f;
                        }

                        // Each turret cycles its own MuzzleIndex, independent of the player's
                        // muzzleIndex.
                        Vector3 droneMuzzle = (propTransforms[muzzleIndexBones[t.MuzzleIndex]] * t.HeadWorld[id]).Translation;

                        // The sight line aims 40 units above the player's position, starts 25
                        // units above the muzzle, and reaches 200 units past the player.
                        tempNormal = tempCurrentPlayer.vecPosition;
                        tempNormal.Y += 40;
                        tempNormal -= droneMuzzle;
                        float playerDistance = tempNormal.Length();
                        tempNormal.Normalize();

                        tempSegment.OnlyWalkable = true;
                        tempSegment.SegmentDirection = tempNormal;
                        tempSegment.SegmentLength = playerDistance + 200f;
                        tempSegment.SegmentStart = droneMuzzle;
                        tempSegment.SegmentStart.Y += 25f;
                        tempSegment.SegmentEnd = tempSegment.SegmentStart + tempNormal * tempSegment.SegmentLength;
                        tempSegment.PreComputeParameters();
                        LevelOutside.RayCast(id, ref tempSegment, true);

                        // Fires only when the world ray reaches past the player, so there is line
                        // of sight.
                        if (tempSegment.hitDistance > playerDistance)
                        {
                            if (t.IsHolstered)
                            {
                                t.IsHolstered = false;
                                t.Cooldown = 1.2f;
                            }
                            else
                            {
                                // The shot aims from the base at a point 100 units below the
                                // player's position, not along the sight line.
                                Vector3 shotDir = tempCurrentPlayer.vecPosition;
                                shotDir.Y -= 100;
                                shotDir -= t.BasePosition;
                                shotDir.Normalize();
                                // The first free slot takes the shot. If all 16 are busy, nothing
                                // fires, but the muzzle still advances.
                                for (int i = 0; i < 16; i++)
                                {
                                    if (!lasers[i].InFlight)
                                    {
                                        particles.SpawnTurretMuzzleFlash(ref droneMuzzle, ref shotDir);
                                        didHit = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - droneMuzzle;
                                        // Shot volume grows with squared distance to the player;
                                        // at 500 units soundT = 250000/500000 = 0.5, so "vol" is
                                        // set to 5000.
                                        float soundT = didHit.LengthSquared() / 500000f;

                                        if (turretShoot != null)
                                        {
                                            turretShoot.Stop(AudioStopOptions.Immediate);
                                            turretShoot.Dispose();
                                        }
                                        turretShoot = EndGameEngine.SoundBnk.GetCue("Player_Turret_Shot");
                                        turretShoot.Play();
                                        turretShoot.SetVariable("vol", soundT * 10000f);
                                        lasers[i].InFlight = true;
                                        lasers[i].FromPlayer = false;
                                        lasers[i].FromTurret = true;
                                        lasers[i].Life = 1.5f;
                                        lasers[i].Origin = droneMuzzle + shotDir * 80;
                                        lasers[i].Heading = shotDir;
                                        break;
                                    }
                                }

                                t.MuzzleIndex ++;
                                if (t.MuzzleIndex > 3)
                                { t.MuzzleIndex = 0; }
                            }
                        }
                    }
                }

                // The gunner's bounding box is refreshed for every unmanned turret, alive or dead.
                t.Gunner.UpdateBoundingBox(id);
            }
        }
    }

    /// <summary>
    /// Draws each turret with the matrices Update stored for this view. A manned turret shows only
    /// its turret mesh on MannedWorld. An active unmanned turret shows its head and clip meshes,
    /// its gunner while alive and its ragdoll while valid.
    /// </summary>
    public override void Draw(PlayerBase passedPlayer, int id)
    {
        // Nothing is drawn only when hidden by the menu and also in the final phase.
        if (IsHiddenByMenu() && Mothership.IsFinalPhase())
        { return; }

        matViewProj = passedPlayer.mDataQueue[id].view * passedPlayer.mDataQueue[id].projection;

        // The eye position always comes from player 0, 20 units above that player's position,
        // whichever player is being drawn.
        eyePosition.X = LevelBaseMenu.Players[0].vecPosition.X;
        eyePosition.Y = LevelBaseMenu.Players[0].vecPosition.Y + 20;
        eyePosition.Z = LevelBaseMenu.Players[0].vecPosition.Z;

        foreach (WeaponState e in Drones)
        {
            if (e.IsManned)
            {
                for (int k = 0; k < propModel.Meshes.Count; k++)
                {
                    if (propModel.Meshes[k].Name.Contains("TurretMesh"))
                    {
                        drawMesh = propModel.Meshes[k];
                        for (int i = 0; i < drawMesh.MeshParts.Count; i++)
                        {
                            drawMeshPart = drawMesh.MeshParts[i];
                            drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(drawMeshPart.VertexBuffer, drawMeshPart.VertexOffset);
                            drawMeshPart.Effect.GraphicsDevice.Indices = drawMeshPart.IndexBuffer;
                            ((PropEffectParams)drawMeshPart.Tag).eyePosition.SetValue(eyePosition);
                            ((PropEffectParams)drawMeshPart.Tag).matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] * e.MannedWorld[id]);
                            ((PropEffectParams)drawMeshPart.Tag).matViewProj.SetValue(matViewProj);
                            tempVec2.X = 90;
                            // Heat, scaled by 0.3, goes to the shader in Y.
                            tempVec2.Y = heatParticleTimer * 0.3f;
                            drawMeshPart.Effect.Parameters["vecUVOffsetTime"].SetValue(tempVec2);
                            drawMeshPart.Effect.CurrentTechnique.Passes[0].Apply();
                            drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                drawMeshPart.NumVertices, drawMeshPart.StartIndex, drawMeshPart.PrimitiveCount);
                        }
                    }
                }
            }
            else if (e.IsActive)
            {
                for (int k = 0; k < propModel.Meshes.Count; k++)
                {
                    if (propModel.Meshes[k].Name.Contains("TurretMesh") ||
                        propModel.Meshes[k].Name.Contains("GunClipMesh"))
                    {
                        drawMesh = propModel.Meshes[k];
                        for (int i = 0; i < drawMesh.MeshParts.Count; i++)
                        {
                            drawMeshPart = drawMesh.MeshParts[i];
                            drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(drawMeshPart.VertexBuffer, drawMeshPart.VertexOffset);
                            drawMeshPart.Effect.GraphicsDevice.Indices = drawMeshPart.IndexBuffer;
                            ((PropEffectParams)drawMeshPart.Tag).eyePosition.SetValue(eyePosition);
                         
                            tempVec2.X = 100000;
                            tempVec2.Y = 0;

                            drawMeshPart.Effect.Parameters["vecUVOffsetTime"].SetValue(tempVec2);

                            // The turret mesh follows the aiming head, while the gun clip mesh
                            // stays on the fixed base pose.
                            if (propModel.Meshes[k].Name.Contains("TurretMesh"))
                            { ((PropEffectParams)drawMeshPart.Tag).matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] * e.HeadWorld[id]); }
                            else
                            { ((PropEffectParams)drawMeshPart.Tag).matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] * e.BaseWorld[id]); }

                            ((PropEffectParams)drawMeshPart.Tag).matViewProj.SetValue(matViewProj);
                            drawMeshPart.Effect.CurrentTechnique.Passes[0].Apply();
                            drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                drawMeshPart.NumVertices, drawMeshPart.StartIndex, drawMeshPart.PrimitiveCount);
                        }
                    }
                }

                // The gunner is drawn only while alive, and its ragdoll is drawn whenever the
                // controller reports it valid, so both can appear on the same frame.
                if (e.Gunner.Health > 0)
                {
                    ZombieCharacter.CloakInCover = false;
                    e.Gunner.SlotFlags[id] = true;
                    e.Gunner.SetupModelEffect(passedPlayer, id, 0);
                    e.Gunner.Draw(passedPlayer, id);
                }

                if (e.Gunner.RagdollController.IsValid)
                { e.Gunner.DrawRagdoll(id, passedPlayer); }
            }
        }
    }

    /// <summary>
    /// Draws the scope rings of a manned turret in front of the camera. Each "Circle" mesh selects
    /// its shader pass by name and gets a fill value from lock state, rocket charge or heat.
    /// </summary>
    public override void DrawAlpha(PlayerBase passedPlayer, int id)
    {
        matViewProj = passedPlayer.mDataQueue[id].view * passedPlayer.mDataQueue[id].projection;
        foreach (WeaponState e in Drones)
        {
            if (e.IsManned)
            {
                matWorld[id] = Matrix.Identity;
                gunForward.X = 0;
                gunForward.Y = 0;
                gunForward.Z = e.BasePosition.Z;
                gunForward.Normalize();
                matWorld[id].Forward = gunForward;
                matWorld[id].Up = Vector3.UnitY;
                matWorld[id].Right = Vector3.Cross(matWorld[id].Forward, matWorld[id].Up);
                matWorld[id].Translation = e.BasePosition;

                headMatrix = Matrix.Invert(passedPlayer.mDataQueue[id].view);
                // The rings use the rest offsets, not the recoiling ones, so they hold still while
                // the gun kicks. When sighted they sit 10 further forward and 1 higher: 90 forward
                // and -134.3 up instead of 80 and -135.3.
                float upOffset = passedPlayer.isSighted[id] ? curAngle + 1f : curAngle;
                float forwardOffset = passedPlayer.isSighted[id] ? recoilInter + 10f : recoilInter;
                headMatrix.Translation = passedPlayer.mDataQueue[id].cameraPos + headMatrix.Forward * forwardOffset + headMatrix.Up * upOffset;

                for (int k = 0; k < propModel.Meshes.Count; k++)
                {
                    if (propModel.Meshes[k].Name.Contains("Circle"))
                    {
                        drawMesh = propModel.Meshes[k];
                        for (int i = 0; i < drawMesh.MeshParts.Count; i++)
                        {
                            drawMeshPart = drawMesh.MeshParts[i];
                            // Alpha blending without depth writes and with culling off, so the
                            // rings show from both sides over the gun model.
                            drawMeshPart.Effect.GraphicsDevice.BlendState = BlendState.NonPremultiplied;
                            EndGameEngine.GraphicMgr.GraphicsDevice.DepthStencilState = EndGameEngine.DepthNoWrite;
                            drawMeshPart.Effect.GraphicsDevice.RasterizerState = EndGameEngine.RasterCullNone;

                            drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(drawMeshPart.VertexBuffer, drawMeshPart.VertexOffset);
                            drawMeshPart.Effect.GraphicsDevice.Indices = drawMeshPart.IndexBuffer;

                            eyePosition.X = LevelBaseMenu.Players[0].vecPosition.X;
                            eyePosition.Y = LevelBaseMenu.Players[0].vecPosition.Y + 20;
                            eyePosition.Z = LevelBaseMenu.Players[0].vecPosition.Z;
                            ((PropEffectParams)drawMeshPart.Tag).eyePosition.SetValue(eyePosition);
                            ((PropEffectParams)drawMeshPart.Tag).matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] *
                                headMatrix);
                            ((PropEffectParams)drawMeshPart.Tag).matViewProj.SetValue(matViewProj);

                            // Scope pass choice: 15 for lock rings, 16 for the rocket charge ring
                            // (charge clamped to 1, then halved), 17 for heat (clamped 0 to 2,
                            // times 0.25).
                            if (propModel.Meshes[k].Name.Contains("CircleLocked_") ||
                                propModel.Meshes[k].Name.Contains("CircleLockedBound_"))
                            {
                                drawMeshPart.Effect.CurrentTechnique.Passes[15].Apply();
                            }
                            else if (propModel.Meshes[k].Name.Contains("CircleFriendly_"))
                            {
                                // Example: a charge of 0.6 gives 0.3, and any charge of 1 or more
                                // gives the full 0.5.
                                tempVec.X = rpgCharge;
                                tempVec.X = (tempVec.X < 1 ? tempVec.X : 1f) * 0.5f;
                                ((PropEffectParams)drawMeshPart.Tag).vecUVOffset.SetValue(tempVec);
                                drawMeshPart.Effect.CurrentTechnique.Passes[16].Apply();
                            }
                            else
                            {
                                // Example: a heat of 1.5 gives 0.375, and any heat of 2 or more
                                // gives the full 0.5.
                                tempVec.X = heatParticleTimer;
                                if (tempVec.X < 0)
                                { tempVec.X = 0; }
                                if (tempVec.X > 2)
                                { tempVec.X = 2f; }
                                tempVec.X *= 0.25f;
                                ((PropEffectParams)drawMeshPart.Tag).vecUVOffset.SetValue(tempVec);
                                drawMeshPart.Effect.CurrentTechnique.Passes[17].Apply();
                            }
                            drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                drawMeshPart.NumVertices, drawMeshPart.StartIndex, drawMeshPart.PrimitiveCount);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the 2D turret HUD for this player's viewport. A manned turret shows the lock-on panel,
    /// the lock gauge and target markers. A turret the player stands next to shows the X-button
    /// MANUAL GUNNER prompt.
    /// </summary>
    public override void DrawPost(PlayerBase passedPlayer, int id)
    {
        // Scale for all HUD text, also applied to the width measurements used to centre it.
        float rInterpolater = 1.5f;
        Viewport vp = passedPlayer.vpViewPort;

        // The HUD is skipped while another camera override owns the view.
        if (!passedPlayer.OverrideCamera)
        {
            for(int i = 0; i < Drones.Count; i ++)
            {
                if (Drones[i].IsManned)
                {
                    vec2GaugeMeasure.X = vp.TitleSafeArea.Center.X;
                    vec2GaugeMeasure.Y = vp.TitleSafeArea.Center.Y + 160;
                    vec2GaugeMeasure.X -= Menu.defaultFont.MeasureString(ResourceStrings.LookupString(2105197296)).X * 0.5f * rInterpolater;
                    recticleScreenPos.X = (int)vec2GaugeMeasure.X + (int)(Menu.defaultFont.MeasureString("0").X * rInterpolater) - 2;
                    recticleScreenPos.Y = (int)vec2GaugeMeasure.Y - 4;
                    recticleScreenPos.Width = 38;
                    recticleScreenPos.Height = 38;

                    Menu.spriteBatch.Begin();

                    // The lock-on panel image is 488 by 100 pixels, placed at the title-safe left
                    // edge, 64 pixels below the vertical centre.
                    recticleScreenPos.X = vp.TitleSafeArea.Left;
                    recticleScreenPos.Y = vp.TitleSafeArea.Center.Y + 64;
                    recticleScreenPos.Width = 488;
                    recticleScreenPos.Height = 100;
                    Menu.spriteBatch.Draw(lockOnProfile, recticleScreenPos, Color.White);

                    float heatInterpolator;
                    // The gauge and its label appear only while the left trigger is held.
                    if (passedPlayer.currentGamePadState.IsButtonDown(Buttons.LeftTrigger))
                    {
                        heatInterpolator = (aimTimer > 0f ? aimTimer : 0);
                        // Clamped to 0 to 2, which keeps the red fill inside the black bar.
                        heatInterpolator = heatInterpolator < 2 ? heatInterpolator : 2;
                        vec2GaugeMeasure.X = vp.TitleSafeArea.Center.X - Menu.defaultFont.MeasureString("INTERNAL OVERHEAT").X * 0.5f * rInterpolater;
                        vec2GaugeMeasure.Y = vp.TitleSafeArea.Bottom - 72;

                        Menu.spriteBatch.DrawString(Menu.defaultFont,
                            "INTERNAL OVERHEAT", vec2GaugeMeasure, Color.Black, 0, animVector, rInterpolater, SpriteEffects.None, 0);
                        Menu.spriteBatch.DrawString(Menu.defaultFont,
                            "INTERNAL OVERHEAT", vec2GaugeMeasure, Color.Red, 0, Vector2.Zero, rInterpolater, SpriteEffects.None, 0);

                        recticleScreenPos2.X = vp.TitleSafeArea.Center.X - 160;
                        recticleScreenPos2.Y = vp.TitleSafeArea.Bottom - 40;
                        recticleScreenPos2.Width = 320;
                        recticleScreenPos2.Height = 24;

                        Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, recticleScreenPos2, Color.Black);
                        recticleScreenPos2.X += 2;
                        recticleScreenPos2.Y += 2;
                        // The lock gauge fills 158 pixels per unit of aimTimer, so at the full
                        // value of 2 it fills the 316-pixel inner width.
                        recticleScreenPos2.Width = (int)(158 * heatInterpolator);
                        recticleScreenPos2.Height = 20;
                        Menu.spriteBatch.Draw(LevelBaseMenu.texWhite, recticleScreenPos2, Color.Red);
                    }

                    // While a lock is building, only the aimed target is marked: yellow while
                    // building, red once locked; otherwise every visible lock slot is drawn.
                    if (aimTimer > 0 && aimTarget >= 0)
                    {
                        recticleScreenPosMG = new Rectangle(0, 0, 32, 32);

                        if (aimTarget == 255)
                        {
                            vecRotatedPosition = ZombieWaveController.BossShip.GetAimPoint(id);
                            vec2ProjectedW.X = vecRotatedPosition.X - passedPlayer.vecPosition.X;
                            vec2ProjectedW.Y = vecRotatedPosition.Z - passedPlayer.vecPosition.Z;
                        }
                        else
                        {
                            vec2ProjectedW.X = Mothership.Missiles[aimTarget].position.X - passedPlayer.vecPosition.X;
                            vec2ProjectedW.Y = Mothership.Missiles[aimTarget].position.Z - passedPlayer.vecPosition.Z;
                        }
                        // The same ground-plane facing test as the lock scan in Update, so targets
                        // behind the player get no marker.
                        float facing = 
                            vec2ProjectedW.X * passedPlayer.vecDirection.X + vec2ProjectedW.Y * passedPlayer.vecDirection.Z;
                        if (facing > 0)
                        {
                            if (aimTarget == 255)
                            {
                                vecProjected = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport.Project(vecRotatedPosition,
                                    passedPlayer.mDataQueue[id].projection, passedPlayer.mDataQueue[id].view, Matrix.Identity);
                            }
                            else
                            {
                                vecProjected = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport.Project(Mothership.Missiles[aimTarget].position,
                                    passedPlayer.mDataQueue[id].projection, passedPlayer.mDataQueue[id].view, Matrix.Identity);
                            }
                            vec2ProjectedW2 = new Vector2(vecProjected.X - passedPlayer.vpViewPort.X,
                                vecProjected.Y - passedPlayer.vpViewPort.Y);

                            // Yellow marker while the lock builds, red once aimTimer reaches 2.
                            if (aimTimer < 2)
                            {
                                recticleScreenPosMG.X = (int)(vec2ProjectedW2.X - 16);
                                recticleScreenPosMG.Y = (int)(vec2ProjectedW2.Y - 16);
                                Menu.spriteBatch.Draw(sightCircle, recticleScreenPosMG, Color.Yellow);
                            }
                            else
                            {
                                recticleScreenPosMG.X = (int)(vec2ProjectedW2.X - 16);
                                recticleScreenPosMG.Y = (int)(vec2ProjectedW2.Y - 16);
                                Menu.spriteBatch.Draw(sightCircleLocked, recticleScreenPosMG, Color.Red);
                            }
                        }
                    }
                    else
                    {
                        recticleScreenPosMG = new Rectangle(0, 0, 32, 32);
                        // Slots filled by the lock scan in Update. The target of a live homing
                        // rocket is drawn red, every other active slot yellow.
                        for (int k = 0; k < MaxTargetLock; k ++)
                        {
                            if (lockInfos[k].Active)
                            {
                                recticleScreenPosMG.X = (int)(lockInfos[k].Position.X - 16);
                                recticleScreenPosMG.Y = (int)(lockInfos[k].Position.Y - 16);
                                // Index 255 marks the boss aim point; it maps to the last lock
                                // slot (MaxTargetLock - 1), which is always the boss entry in the
                                // lock list.
                                if ((rpgTarget == k) || (rpgTarget == 255 && k == MaxTargetLock - 1))
                                {
                                    Menu.spriteBatch.Draw(sightCircleLocked, recticleScreenPosMG, Color.Red);
                                }
                                else
                                {
                                    Menu.spriteBatch.Draw(sightCircleFriendly, recticleScreenPosMG, Color.Yellow);
                                }
                            }
                        }
                    }

                    Menu.spriteBatch.End();
                }
                else if (Drones[i].IsPlayerNear)
                {
                    vec2GaugeMeasure.X = vp.TitleSafeArea.Center.X;
                    vec2GaugeMeasure.Y = vp.TitleSafeArea.Center.Y + 48;
                    // Shifting left by half the scaled text width centres the prompt, 48 pixels
                    // below the title-safe centre.
                    vec2GaugeMeasure.X -= Menu.defaultFont.MeasureString("MANUAL GUNNER").X * 0.5f * rInterpolater;
                    // The 38-pixel X-button icon sits one scaled "0" width right of the text
                    // start, less 2 pixels, and 4 pixels above it.
                    recticleScreenPos.X = (int)vec2GaugeMeasure.X + (int)(Menu.defaultFont.MeasureString("0").X * rInterpolater) - 2;
                    recticleScreenPos.Y = (int)vec2GaugeMeasure.Y - 4;
                    recticleScreenPos.Width = 38;
                    recticleScreenPos.Height = 38;

                    Menu.spriteBatch.Begin();
                    Menu.spriteBatch.Draw(Menu.xButton, recticleScreenPos, Color.White);
                    Menu.spriteBatch.DrawString(Menu.defaultFont,
                        "MANUAL GUNNER", vec2GaugeMeasure, gaugeColor2, 0, animVector, rInterpolater, SpriteEffects.None, 0);
                    Menu.spriteBatch.DrawString(Menu.defaultFont,
                        "MANUAL GUNNER", vec2GaugeMeasure, gaugeColor, 0, Vector2.Zero, rInterpolater, SpriteEffects.None, 0);
                    
                    Menu.spriteBatch.End();
                }
            }               
        }
    }
}
