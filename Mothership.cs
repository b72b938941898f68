/*
 * Runs a boss ship that circles the world origin. In the single-player boss wave it plays a
 * scripted entrance, launches four guided torpedoes, and then fires rocket volleys. Once its
 * health reaches zero it plays a crash sequence that ends in game over. Update moves the ship, the
 * torpedoes, the point light and the script clock once per call. Draw renders the ship and the
 * torpedoes, and DrawPost renders the screen fades, banners and the health bar from the same
 * shared timers. Nearly all state is static and shared by every instance. ResetState, ResetTimer
 * and ResetHealth must run before a new attempt. SetHealth has no effect until the rocket phase
 * has begun.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using IxdaTra;
using DataContent;


/// <summary>
/// Static fields hold the position, timers, flags and the torpedo pool, so a second instance shares
/// them with the first. Its constructor also overwrites shipPosition and every Missiles entry.
/// </summary>
public sealed class Mothership : PropModelBase
{
    /// <summary>
    /// Countdown between explosion bursts, used by SpawnCloud and UpdateCrash. Each subtracts a
    /// fixed step per call and reloads it with a random value once it goes negative.
    /// </summary>
    float fDustCloudSpawn = 0;
    /// <summary>
    /// Stage from 0 to 3 within the four-shot rocket volley in UpdateWeapons.
    /// </summary>
    int iShootRotateCounter = 0;
    /// <summary>
    /// Volley clock for UpdateWeapons. It is set to 6 when the rocket phase begins and to 14 after
    /// each completed volley.
    /// </summary>
    float fShootTimer = 0;
    /// <summary>
    /// Scratch values that IntersectHitBox rewrites on every call.
    /// </summary>
    Ray rayTemp = new Ray();
    Matrix transformShip = Matrix.Identity;
    Matrix transformInverse = Matrix.Identity;
    BoundingBox boundingBox = new BoundingBox();
    /// <summary>
    /// Set on every mesh effect at load time. It is also the distance by which the point light and
    /// the rocket spawn point are pulled from the ship toward the player.
    /// </summary>
    float pointLightDistance = 5500;
    float pointLightRadius = 1250;
    Color pointLightColor = Color.LightBlue;
    /// <summary>
    /// Last computed point-light position and direction, returned by GetAimPoint and
    /// GetAimDirection. They hold meaningful values only after Update or UpdateCrash has run.
    /// </summary>
    Vector3 vecEyeActual = Vector3.Zero;
    Vector3 vecLookAtActual = Vector3.Zero;
    Vector3 fVec3Temp = Vector3.Zero;
    Vector3 vecTarget = Vector3.Zero;
    /// <summary>
    /// Scratch colour and positions for the DrawPost text. Shadows are drawn 2 pixels right and 2
    /// pixels down from the main text.
    /// </summary>
    Color TextRGB = new Color();
    Vector2 pTextPos = Vector2.Zero;
    Vector2 pShadowOffset = new Vector2(2, 2);
    Rectangle pRect = new Rectangle();
    /// <summary>
    /// Per-update travel distance while crashing. It starts at 22, grows by 0.005 each crash update
    /// and is restored by ResetState.
    /// </summary>
    float fBaseVel3 = 22;

    public Mothership()
    {
        base.Load(ResourceStrings.LookupString(2105199121));
        // Static initializers have run before this constructor, so the ship starts at (10000,
        // 7500, 0) on its orbit, heading along +Z.
        shipPosition.X = fBaseX;
        shipPosition.Y = fBaseY;
        shipPosition.Z = 0;
        fBaseVel = Vector3.UnitZ;

        // Scans the ship meshes once to find the parts the rest of the class indexes. Any index
        // left at -1 is later used directly in IntersectHitSphere, IntersectHitBox, Update and
        // UpdateWeapons, so the model must supply each match.
        for (int i = 0; i < propModel.Meshes.Count; i++)
        {
            PropModelBase.drawMesh = propModel.Meshes[i];

            for (int iMesh = 0; iMesh < PropModelBase.drawMesh.MeshParts.Count; iMesh++)
            {
                PropModelBase.drawMesh.MeshParts[iMesh].Effect.Parameters[ResourceStrings.LookupString(2105199154)].SetValue(pointLightDistance);
            }

            // The light and turret tests use Contains, so the last matching mesh wins. The weapon
            // test needs an exact name. iTurret stores a mesh index, while the other two store
            // bone indices.
            if (PropModelBase.drawMesh.Name.Contains(ResourceStrings.LookupString(2105199172)))
            {
                iLightBone = PropModelBase.drawMesh.ParentBone.Index;
            }
            if (PropModelBase.drawMesh.Name.Contains(ResourceStrings.LookupString(2105199211)))
            {
                iTurret = i;
            }
            if (PropModelBase.drawMesh.Name == ResourceStrings.LookupString(2105199227))
            {
                iWeaponBone = PropModelBase.drawMesh.ParentBone.Index;
            }
        }

        // Builds the four-slot torpedo pool in the idle state, and each slot loads its own model.
        // The random rotation in [-0.5, 0.5) later picks the turn direction by its sign and sets
        // the exit threshold in UpdateTorpedoes.
        for (int i = 0; i < MissileCount; i++)
        {
            Missiles[i] = new PropPlacement();
            Missiles[i].State(-255);
            Missiles[i].missileState = MissileState.Launch;
            Missiles[i].depth = 0;
            Missiles[i].opacity = 0;
            Missiles[i].index = 0;
            Missiles[i].rotation = (float)(EndGameEngine.randGenerator.NextDouble() - 0.5);
            Missiles[i].model = new PropModelBase();
            Missiles[i].model.Load(ResourceStrings.LookupString(2105197812));
        }

        // Only missile 0's model is scanned, and its bone indices serve every slot because all
        // slots load the same asset. The first matching mesh sets iTorpedoBone1, and every later
        // match overwrites iTorpedoBone2.
        for (int i = 0; i < Missiles[0].model.propModel.Meshes.Count; i++)
        {
            ModelMesh missileMesh = Missiles[0].model.propModel.Meshes[i];
            if (missileMesh.Name.Contains(ResourceStrings.LookupString(2105197343)))
            {
                if (iTorpedoBone1 < 0)
                {
                    iTorpedoBone1 = missileMesh.ParentBone.Index;
                }
                else
                {
                    iTorpedoBone2 = missileMesh.ParentBone.Index;
                }
            }
        }
    }

    /// <summary>
    /// Orbit radius measured from the world Y axis, and orbit altitude.
    /// </summary>
    static float fBaseX = 10000;
    static float fBaseY = 7500;
    static Vector3 fTTemp = Vector3.Zero;
    static Vector3 vSmokeVelocity = Vector3.Zero;
    /// <summary>
    /// World position shared with other classes and advanced by every Update or UpdateCrash call.
    /// </summary>
    public static Vector3 shipPosition = Vector3.Zero;
    /// <summary>
    /// Unit heading of the ship. It seeds torpedo direction, rocket direction and smoke velocity.
    /// </summary>
    static Vector3 fBaseVel = Vector3.Zero;

    /// <summary>
    /// Script clock. It counts down by fT only during the single-player boss wave, and the phase
    /// chain in Update and the overlays in DrawPost key off its value.
    /// </summary>
    public static float phaseTimer = 16;
    /// <summary>
    /// One-shot flags so each wave banner is shown once. ResetState clears them.
    /// </summary>
    static bool bWarnText = false;
    static bool bDamagedText = false;
    static bool bETAText = false;
    /// <summary>
    /// Incremented when the rocket phase starts. The final-phase queries require it to equal
    /// exactly 1.
    /// </summary>
    static int iExploding = 0;

    /// <summary>
    /// Becomes true once the torpedo run finishes. Until then SetHealth discards every value.
    /// </summary>
    static bool bReachImperial = false;

    /// <summary>
    /// Set to 90 when the rocket phase starts and reduced by fT afterwards. The window (0, 85)
    /// drives IsSalvoFiring, the banner and the health bar. Values below -6 and -10 drive the late
    /// and final phase queries.
    /// </summary>
    static float fRadarRot = 0;
    static float fRadarRotTopSpeed = 90;
    /// <summary>
    /// Only one explosion cue is kept. The previous one is stopped and disposed before a new one
    /// replaces it.
    /// </summary>
    static Microsoft.Xna.Framework.Audio.Cue csEngineExplosion = null;

    /// <summary>
    /// Static initializers run in textual order, so MissileCount is 4 when the array is sized.
    /// Changing it later does not resize Missiles.
    /// </summary>
    public static int MissileCount = 4;
    public static PropPlacement[] Missiles = new PropPlacement[MissileCount];
    static int iTorpedoBone1 = -1;
    static int iTorpedoBone2 = -1;
    static int iLightBone = -1;
    static int iTurret = -1;
    static int iWeaponBone = -1;

    /// <summary>
    /// fShootDelay is the crash countdown's starting value. fShootNext holds that countdown, which
    /// is -1 while the ship is alive.
    /// </summary>
    static float fShootDelay = 18;
    static float fShootNext = -1;
    /// <summary>
    /// The health bar in DrawPost treats this as a 0–100 value.
    /// </summary>
    static float fHealth = 100;
    static BoundingSphere boundingSphere = new BoundingSphere();
    static Microsoft.Xna.Framework.Audio.Cue csShip = null;

    /// <summary>
    /// Sequence counter for the rotating mesh. It becomes 1 when the mesh swings out and 2 when it
    /// swings back, so each swing plays its sound once.
    /// </summary>
    static int iFlash = 0;
    /// <summary>
    /// Angle about world Up for the rotating mesh in Draw, kept within [-1.5708, 0].
    /// </summary>
    static float fStarDestroyerRot = 0;
    static Vector3 vSeparation = Vector3.Zero;
    /// <summary>
    /// Extra per-mesh rotation that Draw applies before the bone transform.
    /// </summary>
    static Matrix m_world = Matrix.Identity;
    static Vector3 vMissileTemp = Vector3.Zero;



    public static float GetHealth()
    {
        return fHealth;
    }

    /// <summary>
    /// No clamping is done. While the rocket phase is active, every call with a value at or below
    /// zero sets the crash countdown to fShootDelay again.
    /// </summary>
    public static void SetHealth(float fHP)
    {
        if (bReachImperial == true)
        {
            fHealth = fHP;

            // On the first drop to zero or below the death countdown starts at 18. The player is
            // unblocked and the camera is forced to a 45-degree zoom for the crash.
            if (fHealth <= 0)
            {
                fShootNext = fShootDelay;
                ZombieWaveController.Turrets.EndBlockPlayer(null);

                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera = true;
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].zoomCamOverride = MathHelper.PiOver4;
            }
        }
    }

    /// <summary>
    /// Because fRadarRot starts at 90 and falls, this stays false for the first 5 units of
    /// accumulated fT after the rocket phase starts. It returns true until the value reaches 0.
    /// </summary>
    public static bool IsSalvoFiring()
    {
        if ((fRadarRot > 0) && (fRadarRot < fRadarRotTopSpeed - 5))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Takes no action. The matching query works its answer out from fRadarRot, bReachImperial and
    /// iExploding.
    /// </summary>
    public static void SetEnabledFlag(bool bSet)
    {
        return;
    }

    /// <summary>
    /// fRadarRot only falls, so it passes -6 before -10. IsLateFinalPhase therefore turns true
    /// before this method does.
    /// </summary>
    public static bool IsFinalPhase()
    {
        if ((bReachImperial == true) && (fRadarRot < -10) && (iExploding == 1))
        {
            return true;
        }

        return false;
    }

    public static void SetFinalPhaseFlag(bool bSet)
    {
        return;
    }

    public static bool IsLateFinalPhase()
    {
        if ((bReachImperial == true) && (fRadarRot < -6) && (iExploding == 1))
        {
            return true;
        }

        return false;
    }

    public static void SetLateFlag(bool bSet)
    {
        return;
    }

    /// <summary>
    /// iPlayer is used as a torpedo slot index here, so it must be between 0 and MissileCount - 1.
    /// </summary>
    public static void GetMissilePosition(int iPlayer, ref Vector3 vTorpedoPos)
    {
        vTorpedoPos = Missiles[iPlayer].position;
    }

    /// <summary>
    /// Both aim getters ignore iPlayer and return the light position and direction from the most
    /// recent Update or UpdateCrash.
    /// </summary>
    public Vector3 GetAimPoint(int iPlayer)
    {
        return vecEyeActual;
    }

    public Vector3 GetAimDirection(int iPlayer)
    {
        return vecLookAtActual;
    }

    /// <summary>
    /// Moves the turret mesh's bounding sphere into world space through its bone and this player's
    /// world matrix, then enlarges it by 10%. It returns the ray distance, or float.MaxValue on a
    /// miss. The result is written into the shared static boundingSphere.
    /// </summary>
    public float IntersectHitSphere(Ray rPRay, int iPlayer)
    {
        ModelMesh aMesh = propModel.Meshes[iTurret];
        boundingSphere = aMesh.BoundingSphere;
        boundingSphere = boundingSphere.Transform(propTransforms[aMesh.ParentBone.Index] * matWorld[iPlayer]);
        boundingSphere.Radius *= 1.1f;

        float? fDistance = rPRay.Intersects(boundingSphere);
        if (fDistance != null)
        {
            return (float)fDistance;
        }
        return float.MaxValue;
    }

    /// <summary>
    /// Tests the ray against a fixed box in the turret mesh's own space instead of moving the box
    /// into world space. The ray position goes through the full inverse transform, and the
    /// direction goes through the inverse with its translation removed. The returned distance is
    /// measured in that local space, not in world units.
    /// </summary>
    public float IntersectHitBox(Ray rPRay, int iPlayer)
    {
        ModelMesh aMesh = propModel.Meshes[iTurret];
        transformShip = propTransforms[aMesh.ParentBone.Index] * matWorld[iPlayer];
        transformInverse = Matrix.Invert(transformShip);
        rayTemp.Position = Vector3.Transform(rPRay.Position, transformInverse);
        transformInverse.Translation = Vector3.Zero;
        rayTemp.Direction = Vector3.Normalize(Vector3.Transform(rPRay.Direction, transformInverse));
        // Local extents of the hit box: 44 wide, 80 tall and 8 deep, centred on the turret bone.
        boundingBox.Min.X = -22;
        boundingBox.Min.Y = -40;
        boundingBox.Min.Z = -4;
        boundingBox.Max.X = 22;
        boundingBox.Max.Y = 40;
        boundingBox.Max.Z = 4;

        float? fDistance = rayTemp.Intersects(boundingBox);

        if (fDistance != null)
        {
            return (float)fDistance;
        }
        return float.MaxValue;
    }

    /// <summary>
    /// Every call advances the shared orbit and timers, so calling it for several iPlayer values in
    /// one frame moves the ship once per call.
    /// </summary>
    public override void Update(float fT, int iPlayer)
    {
        // A downed ship gets no new engine cue; the crash stops the one it has.
        if (((csShip == null) || (csShip.IsDisposed == true)) && (GetHealth() > 0))
        {
            csShip = EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105198986));
            csShip.Play();
        }


        if (GetHealth() <= 0)
        {
            // Example: from 18 the countdown falls 0.03 per call, so it reaches 0 after about 600
            // calls and shows the final banner once.
            fShootNext -= 0.03f;
            if ((fShootNext < 0) && (bETAText == false))
            {
                bETAText = true;
                ZombieWaveController.WaveIntro.TextureIndex = 5;
                ZombieWaveController.WaveIntro.Timer = 1;
                ZombieWaveController.WaveIntro.State = GameMenuScreenCls.GMSCState.ShowingTimed;
            }

            UpdateCrash(iPlayer);

            FPSWeaponBase.RPGRockets.KillAllrockets();
            return;
        }

        // Steps the ship along a circle around the Y axis. It moves ahead along the heading, drops
        // Y, rescales to radius fBaseX, restores altitude fBaseY, and takes the new heading from
        // the old and new positions.
        matWorld[iPlayer] = Matrix.Identity;

        // Single player uses a larger step of 28 until phaseTimer drops to 7.
        if ((ZombieWaveController.Turrets.IsSinglePlayer() == true) && (phaseTimer > 7))
        {
            fTTemp = shipPosition + (fBaseVel * 28);
        }
        else
        {
            fTTemp = shipPosition + (fBaseVel * 22);
        }

        // Example: from (10000, 7500, 0) heading +Z, the step gives (10000, 0, 22). Rescaling to
        // 10000 gives about (9999.98, 0, 22), and restoring altitude gives Y 7500.
        fTTemp.Y = 0;
        fTTemp.Normalize();
        fTTemp *= fBaseX;
        fTTemp.Y = fBaseY;
        fBaseVel = fTTemp - shipPosition;
        fBaseVel.Normalize();

        shipPosition = fTTemp;

        // Forward and world Up fix the orientation. Right is their cross product, so the ship
        // stays level while alive.
        matWorld[iPlayer].Forward = fBaseVel;
        matWorld[iPlayer].Up = Vector3.Up;
        fTTemp = Vector3.Cross(matWorld[iPlayer].Forward, matWorld[iPlayer].Up);
        fTTemp.Normalize();
        matWorld[iPlayer].Right = fTTemp;
        matWorld[iPlayer].Translation = shipPosition;

        // Damage smoke starts below 80 health.
        if (GetHealth() < 80)
        {
            SpawnCloud(iPlayer);
        }

        // Places the point light on the line from the light bone toward the player, between 5500
        // and 5600 units from the bone. The random extra distance makes it flicker.
        float fLightDistance = pointLightDistance + ((float)EndGameEngine.randGenerator.NextDouble() * 100);
        vecEyeActual = (propTransforms[iLightBone] * matWorld[iPlayer]).Translation;
        vecLookAtActual = Vector3.Normalize(vecEyeActual - LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition);
        vecEyeActual -= vecLookAtActual * fLightDistance;

        LevelBaseMenu.PointLights.AddDynamicPointLight(ref vecEyeActual, ref pointLightColor, pointLightRadius, 2000, iPlayer);

        // Script for the single-player boss wave. The if–else chain below is tested from the
        // lowest threshold upward, so each branch owns the interval between its threshold and the
        // one before it.
        if ((ZombieWaveController.IsBossWave == true) && (ZombieWaveController.Turrets.IsSinglePlayer() == true))
        {
            phaseTimer -= fT;
            fRadarRot -= fT;
            if ((bWarnText == false) && (ZombieWaveController.Turrets.IsSinglePlayer() == true) && (phaseTimer < 12))
            {
                bWarnText = true;
                ZombieWaveController.WaveIntro.TextureIndex = 3;
                ZombieWaveController.WaveIntro.State = GameMenuScreenCls.GMSCState.Showing;
            }

            // Rocket phase: shows the damage banner once, then fires volleys while fRadarRot stays
            // above 0.
            if ((bReachImperial == true) && (fRadarRot > 0))
            {
                if (bDamagedText == false)
                {
                    bDamagedText = true;
                    ZombieWaveController.WaveIntro.TextureIndex = 4;
                    ZombieWaveController.WaveIntro.State = GameMenuScreenCls.GMSCState.Showing;
                }
                UpdateWeapons(iPlayer);
            }

            // The rocket phase begins only after phaseTimer passes -1 and every torpedo slot is
            // idle. This sets the volley clock to 6, arms fRadarRot at 90 and clears live rockets.
            if ((bReachImperial == false) && (phaseTimer < -1))
            {
                bool bTorpedoDone = true;
                for (int i = 0; i < MissileCount; i++)
                {
                    if (Missiles[i].State() > 0)
                    {
                        bTorpedoDone = false;
                        break;
                    }
                }

                if (bTorpedoDone == true)
                {
                    fShootTimer = 6;
                    iExploding++;
                    bReachImperial = true;
                    fRadarRot = fRadarRotTopSpeed;
                    FPSWeaponBase.RPGRockets.KillAllrockets();
                }
            }
            else if (phaseTimer < 2)
            {
                // Below 2, the rotating mesh swings back toward 0 by 0.02 per call, and the second
                // sound plays once.
                if (iFlash == 1)
                {
                    iFlash++;
                    EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105199004)).Play();
                }
                fStarDestroyerRot += 0.02f;
                if (fStarDestroyerRot > 0)
                {
                    fStarDestroyerRot = 0;
                }
            }
            else if (phaseTimer < 3)
            {
                // Example: the torpedo branches run as phaseTimer falls through 6, 5, 4 and 3, so
                // slots launch in the order 3, 2, 1, 0. ShootTorpedo runs on every call in its
                // window but fires a slot only while that slot is idle.
                ShootTorpedo(0, iPlayer);
            }
            else if (phaseTimer < 4)
            {
                ShootTorpedo(1, iPlayer);
            }
            else if (phaseTimer < 5)
            {
                ShootTorpedo(2, iPlayer);
            }
            else if (phaseTimer < 6)
            {
                ShootTorpedo(3, iPlayer);
            }
            else if (phaseTimer < 8)
            {
                // While the ship's Z lies between -4000 and 4000, phaseTimer is held at 8, which
                // pauses the script until the orbit carries it out of that band. Otherwise the
                // rotating mesh swings toward -1.5708 and the first sound plays once.
                if ((shipPosition.Z > -4000) && (shipPosition.Z < 4000))
                {
                    phaseTimer = 8;
                }
                else
                {
                    if (iFlash == 0)
                    {
                        iFlash++;
                        EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105199004)).Play();
                    }
                    fStarDestroyerRot -= 0.02f;
                    if (fStarDestroyerRot < -1.5708f)
                    {
                        fStarDestroyerRot = -1.5708f;
                    }
                }
            }
        }

        // A launched torpedo first drops by its width, which starts at 140 and shrinks by 5% per
        // call. The total fall can never exceed 2800. After 21 calls the width is below 50 and
        // guided flight begins, while the fall keeps shrinking.
        for (int i = 0; i < MissileCount; i++)
        {
            if (Missiles[i].State() > 0)
            {
                Missiles[i].position.Y -= Missiles[i].width;
                Missiles[i].width *= 0.95f;

                if (Missiles[i].width < 50)
                {
                    UpdateTorpedoes(Missiles[i], iPlayer);
                    // Guided torpedoes closer than 650 units (422500 is 650 squared) are pushed
                    // apart by the fraction 1 - d²/650². Example: at 325 apart the factor is 0.75,
                    // so each moves 243.75 units away.
                    for (int j = 0; j < MissileCount; j++)
                    {
                        if ((i != j) && (Missiles[j].State() > 0))
                        {
                            vSeparation = Missiles[i].position - Missiles[j].position;
                            float fDistance = vSeparation.LengthSquared();
                            if (fDistance < 422500)
                            {
                                fDistance = 1 - (fDistance / 422500);
                                Missiles[i].position += vSeparation * fDistance;
                                Missiles[j].position -= vSeparation * fDistance;
                            }
                        }
                    }
                }
            }
        }


        // Single player hands the camera to the script while phaseTimer is between 1 and 14, and
        // returns it during the last unit before 0.
        if (ZombieWaveController.Turrets.IsSinglePlayer() == true)
        {
            if ((phaseTimer > 1) && (phaseTimer < 14))
            {
                ZombieWaveController.CameraOverrideEnabled = false;
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera = true;
            }
            else if ((phaseTimer > 0) && (phaseTimer <= 1))
            {
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera = false;
            }
        }
    }

    /// <summary>
    /// Launches slot iIndex from the iIndex-th mesh whose name matches, counted in mesh order.
    /// Nothing launches if the slot is active or the model has fewer matches.
    /// </summary>
    void ShootTorpedo(int iIndex, int iPlayer)
    {
        if (Missiles[iIndex].State() <= 0)
        {
            int iCurrentIndex = 0;
            for (int i = 0; i < propModel.Meshes.Count; i++)
            {
                PropModelBase.drawMesh = propModel.Meshes[i];

                if (PropModelBase.drawMesh.Name.Contains(ResourceStrings.LookupString(2105199031)))
                {
                    if (iCurrentIndex == iIndex)
                    {
                        Matrix mhTransport = propTransforms[PropModelBase.drawMesh.ParentBone.Index] * matWorld[iPlayer];
                        Missiles[iIndex].State(100);
                        Missiles[iIndex].width = 140;
                        Missiles[iIndex].position = mhTransport.Translation;
                        Missiles[iIndex].direction = fBaseVel;
                        // scale holds the torpedo's side vector, which the turn logic and Draw use
                        // as Right.
                        Missiles[iIndex].scale = Vector3.Cross(Missiles[iIndex].direction, Vector3.Up);
                        // World-space waypoint for the Approach state. X is -3600, -1300, 1000 or
                        // 3300 by slot, Y is 5000, and Z is 15000 on the ship's side of the orbit.
                        Missiles[iIndex].offset.X = -3600 + (iIndex * 2300);
                        Missiles[iIndex].offset.Y = 5000;
                        if (shipPosition.Z > 0)
                        {
                            Missiles[iIndex].offset.Z = 15000;
                        }
                        else
                        {
                            Missiles[iIndex].offset.Z = -15000;
                        }
                        return;
                    }
                    else
                    {
                        iCurrentIndex++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fires one rocket per stage as fShootTimer falls below 3, 2, 1 and then 0. Reaching 0 resets
    /// the timer to 14. The checks run from the highest stage down, so one call advances at most
    /// one stage.
    /// </summary>
    void UpdateWeapons(int iPlayer)
    {
        bool doFiring = false;

        fShootTimer -= 0.0334f;
        if ((fShootTimer <= 0) && (iShootRotateCounter == 3))
        {
            iShootRotateCounter = 0;
            fShootTimer = 14;
            doFiring = true;
        }

        if ((fShootTimer < 1) && (iShootRotateCounter == 2))
        {
            iShootRotateCounter++;
            doFiring = true;
        }
        if ((fShootTimer < 2) && (iShootRotateCounter == 1))
        {
            iShootRotateCounter++;
            doFiring = true;
        }
        if ((fShootTimer < 3) && (iShootRotateCounter == 0))
        {
            iShootRotateCounter++;
            doFiring = true;
        }

        if (doFiring == true)
        {
            // Rockets start 5500 units from the weapon bone toward the player and aim 80 units
            // below the player's position.
            fVec3Temp = (propTransforms[iWeaponBone] * matWorld[iPlayer]).Translation;
            fVec3Temp -= Vector3.Normalize(fVec3Temp - LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition) * pointLightDistance;

            vecTarget = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition;
            vecTarget.Y -= 80;
            FPSWeaponBase.RPGRockets.Add(ref fVec3Temp, ref fBaseVel, 8, 40, ref vecTarget, true);
        }
    }

    /// <summary>
    /// Emits smoke and random explosions around the light position, offset 100 units to the side.
    /// It does so only when that point is inside this player's view frustum.
    /// </summary>
    void SpawnCloud(int iPlayer)
    {
        fTTemp = GetAimPoint(iPlayer);

        fTTemp += Vector3.Cross(fBaseVel, Vector3.UnitY) * 100;
        if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].bFrustum[iPlayer].Contains(fTTemp) != ContainmentType.Disjoint)
        {
            // Explosion intensity rises as health falls: 1 at 60 or more, 2 below 60, 3 below 40
            // and 4 below 20.
            float fDSIntensity = 1;
            if (GetHealth() < 20)
            {
                fDSIntensity = 4;
            }
            else if (GetHealth() < 40)
            {
                fDSIntensity = 3;
            }
            else if (GetHealth() < 60)
            {
                fDSIntensity = 2;
            }

            vSmokeVelocity = fBaseVel * 22;
            if (GetHealth() > 40)
            {
                particles.SpawnShipEngineDamage(ref fTTemp, ref vSmokeVelocity, 1);
            }
            else
            {
                particles.SpawnShipEngineDamage(ref fTTemp, ref vSmokeVelocity, 2);
            }

            // Bursts start below 60 health. The reload value lies in [0.2, 1.2), so about 30% of
            // bursts exceed 0.9 and, below 40 health, become large explosions.
            fDustCloudSpawn -= 0.034f;
            if ((fDustCloudSpawn < 0) && (GetHealth() < 60))
            {
                fDustCloudSpawn = (float)EndGameEngine.randGenerator.NextDouble() + 0.2f;

                fTTemp += Vector3.Cross(fBaseVel, Vector3.UnitY) * 200;
                fTTemp += fBaseVel * ((float)EndGameEngine.randGenerator.NextDouble() - 0.5f) * 2000;
                fTTemp.Y += ((float)EndGameEngine.randGenerator.NextDouble() - 0.5f) * 1000;

                if ((fDustCloudSpawn > 0.9f) && (GetHealth() < 40))
                {
                    particles.SpawnShipExplosion(fTTemp, fDSIntensity);

                    // The cue variable equals the squared distance to the player divided by 100.
                    // Example: at 1000 units it is 10000.
                    float fVol = (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - fTTemp).LengthSquared() / 500000;
                    if (csEngineExplosion != null)
                    {
                        csEngineExplosion.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                        csEngineExplosion.Dispose();
                    }

                    csEngineExplosion = EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105197188));
                    csEngineExplosion.Play();
                    csEngineExplosion.SetVariable(ResourceStrings.LookupString(2105197354), fVol * 5000);
                }
                else
                {
                    particles.SpawnShipExplosionSmall(fTTemp, fDSIntensity * 0.5f);
                }

                // Above 20 health, an extra 0.5 is added to the reload, so bursts come less often.
                if (GetHealth() > 20)
                {
                    fDustCloudSpawn += 0.5f;
                }
            }
        }
    }

    /// <summary>
    /// Draws the ship meshes except two name-matched groups, then draws active or fading torpedoes.
    /// Every mesh part's Tag must be a PropEffectParams.
    /// </summary>
    public override void Draw(PlayerBase pView, int iPlayer)
    {
        PropModelBase.matViewProj = pView.mDataQueue[iPlayer].view * pView.mDataQueue[iPlayer].projection;

        for (int i = 0; i < propModel.Meshes.Count; i++)
        {
            PropModelBase.drawMesh = propModel.Meshes[i];

            if ((PropModelBase.drawMesh.Name.Contains(ResourceStrings.LookupString(2105199031)) == false) && (PropModelBase.drawMesh.Name.Contains(ResourceStrings.LookupString(2105199041)) == false))
            {
                // The name-matched mesh gets the fStarDestroyerRot turn about Up, applied before
                // its bone transform, so it turns in the mesh's own frame.
                if (PropModelBase.drawMesh.Name.Contains(ResourceStrings.LookupString(2105199053)) == true)
                {
                    m_world = Matrix.CreateFromAxisAngle(Vector3.Up, fStarDestroyerRot);
                }
                else
                {
                    m_world = Matrix.Identity;
                }

                for (int iMesh = 0; iMesh < PropModelBase.drawMesh.MeshParts.Count; iMesh++)
                {
                    PropModelBase.drawMeshPart = PropModelBase.drawMesh.MeshParts[iMesh];
                    PropModelBase.drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(PropModelBase.drawMeshPart.VertexBuffer, PropModelBase.drawMeshPart.VertexOffset);
                    PropModelBase.drawMeshPart.Effect.GraphicsDevice.Indices = PropModelBase.drawMeshPart.IndexBuffer;

                    // The camera position is recovered by transposing the view matrix, which
                    // inverts its rotation, and applying that to the negated view translation.
                    Vector3 vecEye = Vector3.Transform(-pView.mDataQueue[iPlayer].view.Translation, Matrix.Transpose(pView.mDataQueue[iPlayer].view));

                    ((PropEffectParams)PropModelBase.drawMeshPart.Tag).eyePosition.SetValue(vecEye);
                    ((PropEffectParams)PropModelBase.drawMeshPart.Tag).matWorld.SetValue(m_world * propTransforms[PropModelBase.drawMesh.ParentBone.Index] * matWorld[iPlayer]);
                    ((PropEffectParams)PropModelBase.drawMeshPart.Tag).matViewProj.SetValue(PropModelBase.matViewProj);

                    PropModelBase.drawMeshPart.Effect.CurrentTechnique.Passes[0].Apply();
                    PropModelBase.drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                        0, 0, PropModelBase.drawMeshPart.NumVertices, PropModelBase.drawMeshPart.StartIndex, PropModelBase.drawMeshPart.PrimitiveCount);
                }
            }
        }

        for (int i = 0; i < MissileCount; i++)
        {
            if ((Missiles[i].State() > 0) || (Missiles[i].fadeTimer > 0))
            {
                // fadeTimer falls by 0.03 on every Draw, so the fade speed follows the draw rate.
                // While it is positive, the model is scaled by 1 + (0.1 - fadeTimer). Example:
                // 0.05 gives 1.05.
                Missiles[i].fadeTimer -= 0.03f;
                if (Missiles[i].fadeTimer > 0)
                {
                    Missiles[i].model.matWorld[iPlayer] = Matrix.Identity;
                    Missiles[i].model.matWorld[iPlayer].Forward = Missiles[i].direction;
                    Missiles[i].model.matWorld[iPlayer].Up = Vector3.Up;
                    Missiles[i].model.matWorld[iPlayer].Right = Missiles[i].scale;
                    Missiles[i].model.matWorld[iPlayer] *= Matrix.CreateScale(1 + (0.1f - Missiles[i].fadeTimer));
                }
                else
                {
                    Missiles[i].model.matWorld[iPlayer] = Matrix.Identity;
                    Missiles[i].model.matWorld[iPlayer].Forward = Missiles[i].direction;
                    Missiles[i].model.matWorld[iPlayer].Up = Vector3.Up;
                    Missiles[i].model.matWorld[iPlayer].Right = Missiles[i].scale;
                }

                Missiles[i].model.matWorld[iPlayer].Translation = Missiles[i].position;
                for (int j = 0; j < Missiles[i].model.propModel.Meshes.Count; j++)
                {
                    ModelMesh rocketMesh = Missiles[i].model.propModel.Meshes[j];
                    // Skips the meshes that mark the firing bones and one other name-matched mesh.
                    if ((rocketMesh.Name.Contains(ResourceStrings.LookupString(2105197343)) == true) || (rocketMesh.Name.Contains(ResourceStrings.LookupString(2105199571)) == true))
                    {
                        continue;
                    }
                    for (int iMesh = 0; iMesh < rocketMesh.MeshParts.Count; iMesh++)
                    {
                        ModelMeshPart rocketPart = rocketMesh.MeshParts[iMesh];

                        Vector3 vecEye = Vector3.Zero;
                        vecEye.X = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.X;
                        // Lighting for torpedoes uses the player's position raised by 20 units as
                        // the eye.
                        vecEye.Y = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.Y + 20;
                        vecEye.Z = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.Z;

                        ((PropEffectParams)rocketPart.Tag).eyePosition.SetValue(vecEye);
                        ((PropEffectParams)rocketPart.Tag).matWorld.SetValue(Missiles[i].model.propTransforms[rocketMesh.ParentBone.Index] * Missiles[i].model.matWorld[iPlayer]);
                        ((PropEffectParams)rocketPart.Tag).matViewProj.SetValue(PropModelBase.matViewProj);
                        ((PropEffectParams)rocketPart.Tag).vecMuzzleFlash.SetValue(particles.MuzzleFlash());

                        rocketPart.Effect.GraphicsDevice.SetVertexBuffer(rocketPart.VertexBuffer, rocketPart.VertexOffset);
                        rocketPart.Effect.GraphicsDevice.Indices = rocketPart.IndexBuffer;

                        rocketPart.Effect.CurrentTechnique.Passes[0].Apply();
                        rocketPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                            rocketPart.NumVertices, rocketPart.StartIndex, rocketPart.PrimitiveCount);
                    }
                }
            }
        }
    }

    public override void DrawPost(PlayerBase pView, int iPlayer)
    {
        Viewport vp = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport;

        // Crash overlays, timed by fShootNext falling from 18.
        if (GetHealth() <= 0)
        {
            float fScale = 2.2f;
            string sWarnText = ResourceStrings.LookupString(2105199071);
            string sWarnText2 = ResourceStrings.LookupString(2105199088);
            pTextPos.X = vp.TitleSafeArea.Center.X - (Menu.defaultFont.MeasureString(sWarnText).X * 0.5f * fScale);
            pTextPos.Y = vp.TitleSafeArea.Top + 160;

            Vector2 pTextPos2 = Vector2.Zero;
            pTextPos2.X = vp.TitleSafeArea.Center.X - (Menu.defaultFont.MeasureString(sWarnText2).X * 0.5f * fScale);
            pTextPos2.Y = vp.TitleSafeArea.Top + 210;

            Menu.spriteBatch.Begin();

            // The warning text fades in as fShootNext falls from 12 to 11. It stays hidden for
            // roughly the first 200 updates after death.
            float Fa = fShootDelay - 6 - fShootNext;
            Fa = (Fa > 1) ? 1 : Fa;
            Fa = (Fa < 0) ? 0 : Fa;
            TextRGB.R = (TextRGB.G = (TextRGB.B = 0));

            TextRGB.A = (byte)(255 * Fa);
            Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos + pShadowOffset, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);
            Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText2, pTextPos2 + pShadowOffset, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);

            // RGB is scaled by alpha because SpriteBatch's default blend in XNA 4 expects
            // premultiplied colour.
            TextRGB.A = (byte)(255 * Fa);
            TextRGB.R = (byte)(218 * Fa);
            TextRGB.G = (byte)(184 * Fa);
            TextRGB.B = (byte)(139 * Fa);
            Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);
            Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText2, pTextPos2, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);

            // The black overlay clears as fShootNext falls from 18 to 16 and darkens again from 1
            // to 0.
            if (fShootNext > 1)
            {
                Fa = (fShootNext - (fShootDelay - 2)) * 0.5f;
            }
            else
            {
                Fa = 1 - fShootNext;
            }

            Fa = (Fa > 1) ? 1 : Fa;
            Fa = (Fa < 0) ? 0 : Fa;
            TextRGB.R = (TextRGB.G = (TextRGB.B = 0));

            TextRGB.A = (byte)(255 * Fa);
            Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, vp.Bounds, TextRGB);

            if (fShootNext < 0)
            {
                fScale = 2.5f;
                sWarnText = ResourceStrings.LookupString(2105198863);
                pTextPos.X = vp.TitleSafeArea.Center.X - (Menu.defaultFont.MeasureString(sWarnText).X * 0.5f * fScale);
                pTextPos.Y = vp.TitleSafeArea.Top + 160;

                // The final banner stays at full strength until fShootNext reaches -1, then fades
                // out by -2.
                Fa = 2 - (fShootNext * -1);
                Fa = (Fa > 1) ? 1 : Fa;
                Fa = (Fa < 0) ? 0 : Fa;

                TextRGB.R = TextRGB.G = TextRGB.B = TextRGB.A = (byte)(255 * Fa);
                Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);
            }
            Menu.spriteBatch.End();
        }
        else
        {
            // Intro overlays are driven by phaseTimer counting down from 16.
            if ((ZombieWaveController.Turrets.IsSinglePlayer() == true) && (phaseTimer > 5))
            {
                if (phaseTimer > 12)
                {
                    // Example: the black screen fades in between 15 and 14, holds through 13, and
                    // fades out by 12.
                    float Fa = phaseTimer - 12;
                    if (phaseTimer > 13)
                    {
                        Fa = 15 - phaseTimer;
                    }
                    Fa = (Fa > 1) ? 1 : Fa;
                    Fa = (Fa < 0) ? 0 : Fa;

                    Menu.spriteBatch.Begin();
                    TextRGB.R = (TextRGB.G = (TextRGB.B = 0));
                    TextRGB.A = (byte)(255 * Fa);
                    Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, vp.Bounds, TextRGB);

                    Menu.spriteBatch.End();
                }

                if ((phaseTimer > 5) && (phaseTimer < 10))
                {
                    float fScale = 2;
                    string sWarnText = ResourceStrings.LookupString(2105198873);
                    pTextPos.X = vp.TitleSafeArea.Center.X - (Menu.defaultFont.MeasureString(sWarnText).X * 0.5f * fScale);
                    pTextPos.Y = vp.TitleSafeArea.Top + 160;

                    float Fa = 0;
                    // The warning fades in from 10 to 9, stays full while held at 8, and fades out
                    // from 6 to 5.
                    if (phaseTimer >= 8)
                    {
                        Fa = 10 - phaseTimer;
                    }
                    else
                    {
                        Fa = phaseTimer - 5;
                    }
                    Fa = (Fa > 1) ? 1 : Fa;
                    Fa = (Fa < 0) ? 0 : Fa;

                    Menu.spriteBatch.Begin();
                    TextRGB.R = (TextRGB.G = (TextRGB.B = 0));
                    TextRGB.A = (byte)(255 * Fa);
                    Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos + pShadowOffset, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);

                    TextRGB.A = (byte)(255 * Fa);
                    TextRGB.R = (byte)(218 * Fa);
                    TextRGB.G = (byte)(184 * Fa);
                    TextRGB.B = (byte)(139 * Fa);
                    Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);

                    Menu.spriteBatch.End();
                }
            }

            if ((fRadarRot > 0) && (fRadarRot < fRadarRotTopSpeed - 5))
            {
                // The volley banner is shown while fRadarRot lies between 74 and 85, fading out
                // during its last unit.
                if (fRadarRot > fRadarRotTopSpeed - 16)
                {
                    float fScale = 2;
                    string sWarnText = ResourceStrings.LookupString(2105198898);
                    pTextPos.X = vp.TitleSafeArea.Center.X - (Menu.defaultFont.MeasureString(sWarnText).X * 0.5f * fScale);
                    pTextPos.Y = vp.TitleSafeArea.Top + 160;

                    float Fa = 0;
                    Fa = fRadarRot - (fRadarRotTopSpeed - 16);
                    Fa = (Fa > 1) ? 1 : Fa;
                    Fa = (Fa < 0) ? 0 : Fa;

                    Menu.spriteBatch.Begin();
                    TextRGB.R = (TextRGB.G = (TextRGB.B = 0));
                    TextRGB.A = (byte)(255 * Fa);
                    Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos + pShadowOffset, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);

                    TextRGB.A = (byte)(255 * Fa);
                    TextRGB.R = (byte)(218 * Fa);
                    TextRGB.G = (byte)(184 * Fa);
                    TextRGB.B = (byte)(139 * Fa);
                    Menu.spriteBatch.DrawString(Menu.defaultFont, sWarnText, pTextPos, TextRGB, 0f, Vector2.Zero, fScale, SpriteEffects.None, 1);

                    Menu.spriteBatch.End();
                }

                // A 400×24 black frame at the top centre of the safe area. The red fill inside is
                // 396 × health / 100 pixels wide, so 50 health gives 198.
                if (fHealth > 0)
                {
                    pRect.X = vp.TitleSafeArea.Center.X - 200;
                    pRect.Y = vp.TitleSafeArea.Top;
                    pRect.Width = 400;
                    pRect.Height = 24;

                    Menu.spriteBatch.Begin();

                    Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, pRect, Color.Black);
                    pRect.X += 2;
                    pRect.Y += 2;
                    pRect.Width = (int)(396 * (fHealth / 100));
                    pRect.Height = 20;

                    Menu.spriteBatch.Draw(LevelBaseMenu.texWhite, pRect, Color.Red);

                    Menu.spriteBatch.End();
                }
            }
        }
    }

    public void ResetHealth()
    {
        fHealth = 100;
    }

    /// <summary>
    /// Starts the intro script's countdown over.
    /// </summary>
    public void ResetTimer()
    {
        phaseTimer = 16;
    }

    /// <summary>
    /// Restores script flags, timers and the torpedo pool, then stops the engine cue. Health is
    /// left to ResetHealth, and ship position, heading and the swing angle keep their current
    /// values.
    /// </summary>
    public void ResetState()
    {
        bWarnText = false;
        bDamagedText = false;
        bETAText = false;
        iFlash = 0;
        fShootNext = -1;
        fBaseVel3 = 22;
        iExploding = 0;

        phaseTimer = 16;
        bReachImperial = false;
        fRadarRot = 0;
        fRadarRotTopSpeed = 90;

        for (int i = 0; i < MissileCount; i++)
        {
            Missiles[i].State(-255);
            Missiles[i].missileState = MissileState.Launch;
            Missiles[i].depth = 0;
            Missiles[i].opacity = 0;
            Missiles[i].index = 0;
        }
        StopAmbientCue();
    }

    /// <summary>
    /// Torpedo flight moves through Launch, then Approach, then Attack. Attack can drop back to
    /// Approach. The state blocks are separate ifs, so a switch lets the next block run in the same
    /// call and move the torpedo a second time.
    /// </summary>
    void UpdateTorpedoes(PropPlacement tTarg, int iPlayer)
    {
        if (tTarg.missileState == MissileState.Launch)
        {

            if (tTarg.depth < 64)
            {
                tTarg.depth += 0.5f;
            }

            // Adding ±2 times the side vector to 100 times the heading turns it about 1.15 degrees
            // per call. The sign of rotation fixes the turn direction.
            if (tTarg.rotation > 0)
            {
                vMissileTemp = tTarg.scale * -2;
            }
            else
            {
                vMissileTemp = tTarg.scale * 2;
            }
            tTarg.direction = (tTarg.direction * 100) + vMissileTemp;
            tTarg.direction.Normalize();

            tTarg.position += tTarg.direction * tTarg.depth;
            tTarg.scale = Vector3.Cross(tTarg.direction, Vector3.UnitY);

            vMissileTemp = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - tTarg.position;
            vMissileTemp.Y = 0;
            vMissileTemp.Normalize();
            // The torpedo leaves Launch once it points nearly straight away from the player. The
            // threshold is between 0.98 and 0.998 depending on rotation.
            float fOffset = (tTarg.rotation + 0.5f) * 0.018f;
            fOffset += 0.98f;

            if (Vector3.Dot(vMissileTemp, tTarg.direction) < -fOffset)
            {
                tTarg.missileState = MissileState.Approach;
            }
        }

        if (tTarg.missileState == MissileState.Approach)
        {
            if (tTarg.depth < 75)
            {
                tTarg.depth += 1.0f;
            }

            // While the waypoint is behind, the torpedo keeps circling and flattens its climb.
            // Beyond 200 units it steers 10% toward the waypoint. Within 200 units it attacks,
            // with opacity reused as a firing countdown from 4 and index counting shots fired.
            vMissileTemp = tTarg.offset - tTarg.position;
            if (Vector3.Dot(vMissileTemp, tTarg.direction) < 0)
            {
                if (tTarg.rotation > 0)
                {
                    vMissileTemp = tTarg.scale * -2;
                }
                else
                {
                    vMissileTemp = tTarg.scale * 2;
                }
                tTarg.direction = (tTarg.direction * 100) + vMissileTemp;
                tTarg.direction.Y *= 0.96f;
                tTarg.direction.Normalize();
            }
            else if (vMissileTemp.LengthSquared() > 40000)
            {
                vMissileTemp.Normalize();
                tTarg.direction = Vector3.Lerp(tTarg.direction * 100, vMissileTemp * 100, 0.1f);
                tTarg.direction.Normalize();
            }
            else
            {
                tTarg.missileState = MissileState.Attack;
                tTarg.opacity = 4;
                tTarg.index = 0;
            }

            tTarg.position += tTarg.direction * tTarg.depth;
            tTarg.scale = Vector3.Cross(tTarg.direction, Vector3.UnitY);
        }

        if (tTarg.missileState == MissileState.Attack)
        {
            // Attack speed settles into the band from 48 to 56.
            if (tTarg.depth < 48)
            {
                tTarg.depth += 1.0f;
            }
            if (tTarg.depth > 56)
            {
                tTarg.depth -= 1.0f;
            }

            vMissileTemp = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - tTarg.position;

            if (Vector3.Dot(vMissileTemp, tTarg.direction) < 0)
            {
                if (tTarg.rotation > 0)
                {
                    vMissileTemp = tTarg.scale * -2;
                }
                else
                {
                    vMissileTemp = tTarg.scale * 2;
                }
                tTarg.direction = (tTarg.direction * 100) + vMissileTemp;
                tTarg.direction.Normalize();
            }
            else
            {
                vMissileTemp = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition;
                // Steers toward a point 4000 units above the player's ground position.
                vMissileTemp.Y = 4000;
                vMissileTemp -= tTarg.position;
                if (vMissileTemp.LengthSquared() < 100000000)  // But within 10k units.
                {
                    vMissileTemp = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - tTarg.position;
                    tTarg.opacity -= 0.0334f;
                    // Below 2200 altitude the torpedo returns to Approach. Reaching the waypoint
                    // again resets its countdown, so it can fire another pair.
                    if (tTarg.position.Y < 2200)
                    {
                        tTarg.missileState = MissileState.Approach;
                    }
                    else
                    {
                        // Fires from the first firing bone once opacity drops below 2, about 60
                        // calls, and from the second below 1, 30 calls later. The bone positions
                        // use the matrix the last Draw stored.
                        if ((tTarg.opacity < 2) && (tTarg.index == 0))
                        {
                            tTarg.index++;
                            Vector3 vCheckPos = (tTarg.model.propTransforms[iTorpedoBone1] * tTarg.model.matWorld[iPlayer]).Translation;
                            FPSWeaponBase.RPGRockets.Add(ref vCheckPos, ref tTarg.direction, 4, 100);
                        }
                        else if ((tTarg.opacity < 1) && (tTarg.index == 1))
                        {
                            tTarg.index++;
                            Vector3 vCheckPos3 = (tTarg.model.propTransforms[iTorpedoBone2] * tTarg.model.matWorld[iPlayer]).Translation;
                            FPSWeaponBase.RPGRockets.Add(ref vCheckPos3, ref tTarg.direction, 4, 100);
                        }
                    }
                }

                vMissileTemp.Normalize();
                tTarg.direction = Vector3.Lerp(tTarg.direction * 100, vMissileTemp * 100, 0.1f);
                tTarg.direction.Normalize();
            }

            tTarg.position += tTarg.direction * tTarg.depth;
            tTarg.scale = Vector3.Cross(tTarg.direction, Vector3.UnitY);
        }
    }

    /// <summary>
    /// The crash dive tilts the heading down 0.001 per call and speeds up 0.005 per call.
    /// </summary>
    void UpdateCrash(int iPlayer)
    {
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera = true;

        matWorld[iPlayer] = Matrix.Identity;
        fBaseVel.Y -= 0.001f;
        fBaseVel.Normalize();
        fBaseVel3 += 0.005f;
        shipPosition += fBaseVel * fBaseVel3;
        matWorld[iPlayer].Forward = fBaseVel;
        // Up is rebuilt from Right and Forward because Forward is no longer level.
        fTTemp = Vector3.Cross(matWorld[iPlayer].Forward, Vector3.UnitY);
        fTTemp.Normalize();
        matWorld[iPlayer].Right = fTTemp;
        fTTemp = Vector3.Cross(matWorld[iPlayer].Right, matWorld[iPlayer].Forward);
        fTTemp.Normalize();
        matWorld[iPlayer].Up = fTTemp;
        matWorld[iPlayer].Translation = shipPosition;

        float fLightDistance = pointLightDistance + ((float)EndGameEngine.randGenerator.NextDouble() * 100);
        vecEyeActual = (propTransforms[iLightBone] * matWorld[iPlayer]).Translation;
        // Unlike Update, the light direction here points from the world origin toward the light
        // bone, not from the player.
        vecLookAtActual = Vector3.Normalize(vecEyeActual);
        vecEyeActual -= vecLookAtActual * fLightDistance;
        fDustCloudSpawn -= 0.03f;
        if (fDustCloudSpawn < 0)
        {
            fDustCloudSpawn = (float)EndGameEngine.randGenerator.NextDouble() + 0.3f; // push it out a bit

            // 40% of bursts appear near the light point. The rest appear near the hull, 1500 to
            // the side and up to 1200 ahead.
            if (EndGameEngine.randGenerator.Next(100) < 40)
            {
                fTTemp = GetAimPoint(iPlayer);

                fTTemp += Vector3.Cross(fBaseVel, Vector3.UnitY) * 500;
            }
            else
            {
                fTTemp = shipPosition - (vecLookAtActual * pointLightDistance);

                fTTemp += Vector3.Cross(fBaseVel, Vector3.UnitY) * 1500;
                fTTemp += fBaseVel * (float)EndGameEngine.randGenerator.NextDouble() * 1200;
            }
            particles.SpawnShipExplosion(fTTemp, 6);

            // Volume here uses squared distance from the world origin.
            float fVol = fTTemp.LengthSquared() / 500000;
            if (csEngineExplosion != null)
            {
                csEngineExplosion.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                csEngineExplosion.Dispose();
            }

            csEngineExplosion = EndGameEngine.SoundBnk.GetCue(ResourceStrings.LookupString(2105197188));
            csEngineExplosion.Play();
            csEngineExplosion.SetVariable(ResourceStrings.LookupString(2105197354), fVol * 5000);
        }

        // Once the countdown passes -3, the engine cue stops and game over is requested on every
        // call after that.
        if (fShootNext < -3)
        {
            if (!csShip.IsDisposed)
            {
                csShip.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                csShip.Dispose();
            }

            ZombieWaveController.GameOverTimer = 2;
            ZombieWaveController.GameOverPending = true;
        }
    }

    /// <summary>
    /// Leaves csShip referenced. Update creates a new cue when it finds this one disposed and
    /// health is above zero.
    /// </summary>
    public void StopAmbientCue()
    {
        if (csShip != null)
        {
            if (!csShip.IsDisposed)
            {
                csShip.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                csShip.Dispose();
            }
        }
    }
}
