/*
 * Runs the wave-based bot mode: it loads the wave definitions and a fixed pool of bots, starts
 * each wave, and flies a transport ship that drops bots at the attack point farthest from the
 * controlling player. It also updates, draws and damages those bots. StartWave copies per-wave
 * limits and sets the camera overrides. Update ticks the timers, rebuilds the shared target list,
 * tops bots up through the ship, pushes bots apart from players and each other, and starts the
 * next wave eight seconds after a clear. Static fields carry wave, ship and timer state between
 * calls, and ResetWave puts them back for a new game. Player hits, grenades and sword swings
 * arrive through the Owner overrides, and boss waves hand them to Turrets.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;
using SkinnedModel;
using IxdaTra;
using DataContent;

public sealed class ZombieWaveController : AIBase
{
    /// <summary>
    /// When false, StartWave returns at once, and Update clears the two input overrides and then
    /// returns before any wave logic.
    /// </summary>
    public bool       WavesEnabled;

    /// <summary>
    /// Prompt screen set up at the start of some waves. While its State is idle, DrawPost draws
    /// only the prompt, and OwnerOverrideCamera returns the identity matrix.
    /// </summary>
    public static ContinuePromptScreen WaveIntro;
    static Texture2D m_PlayerLifeMarker;
    static Texture2D m_HitIndicator;
    static Texture2D m_ViewIndictorTex;
    static Model m_ShipModel;
    /// <summary>
    /// Absolute bone transforms, copied once at load. Each ship mesh is drawn with its parent
    /// bone's transform multiplied by ShipMatrices[playerIndex].
    /// </summary>
    static Matrix[] m_ShipBoneTransforms;
    static WeaponDropProp m_WeaponDrops;
    public static DroneSupport Turrets;
    public static Mothership BossShip;
    /// <summary>
    /// Wave definitions loaded in Initialize. StartWave indexes this list with m_WaveNumber, and
    /// DrawPost indexes it with m_StartedWaveNumber for the title.
    /// </summary>
    static List<WaveMechanics> m_WaveList;
    /// <summary>
    /// Voice cues. Update and MissionKill stop, dispose and replace the take-cover, regroup, kill
    /// and win cues with fresh cues from the sound bank whenever they replay them.
    /// </summary>
    Cue              m_Sound_MissionTakeCovor;
    Cue              m_Sound_MissionRegroup;
    Cue              m_Sound_MissionKill;
    Cue              m_Sound_MissionWin;
    Cue              m_Sound_TransporterFire;

    //state
    int              m_CombatWaveNumber;
    /// <summary>
    /// True when the current wave's title contains "COVOR". It turns on bot cloaking and cuts
    /// damage to bots whose foutValue is above 0.1.
    /// </summary>
    bool             m_MissionTakeCovor;
    /// <summary>
    /// Set by the first cover wave. Once this or m_MissionFinish is true, later wave starts skip
    /// the camera-override loop in StartWave's first camera check. ResetWave clears it.
    /// </summary>
    bool             m_MissionJump;
    /// <summary>
    /// Set when a boss wave starts, and cleared by ResetWave. Like m_MissionJump, it stops
    /// StartWave's first camera-override loop.
    /// </summary>
    bool             m_MissionFinish;
    /// <summary>
    /// Grows by 0.033 per DrawPost call while the controlling player's health is below 25, and
    /// wraps to 0 after 0.3 to drive the heart blink.
    /// </summary>
    float            m_HeartBlinkTimer;
    ZombieCharacter  m_SwordTarget;
    /// <summary>
    /// True while the weapon-drop camera runs. StartWave sets it, and WeaponPickupCamera clears it
    /// after its timer reaches 8.
    /// </summary>
    bool             m_WeaponPickupCamera;
    float            m_PickupCameraTimer;
    bool             m_PickupCameraReset;
    /// <summary>
    /// Intro camera pull-out timer. IntroCamera adds 0.03333 per call, and the ship's arrival over
    /// the spawn point and OwnerOverrideCamera reset it to 0.
    /// </summary>
    float            m_TakeCoverTimer;
    bool             m_TakeCovorTimerReset;
    /// <summary>
    /// Position returned by ActivateWeaponDrop. WeaponPickupCamera uses it as the point to frame,
    /// not as a direction.
    /// </summary>
    Vector3          m_ReachDir = Vector3.Zero;
    /// <summary>
    /// Distance the ship moves per Update call. It starts at 60 inbound, drops by 6 at each
    /// waypoint to no less than 16, and is fixed at 56 on the way out.
    /// </summary>
    float            m_ShipStep = 32f;
    /// <summary>
    /// Squared length of the current waypoint leg, stored each time the ship advances to a new
    /// waypoint.
    /// </summary>
    float            m_ShipSpeed = PlayerBase.FarZPlane;
    /// <summary>
    /// Centre of the 500-unit sphere that boss-wave ray casts test while m_ShipReloadTimer is
    /// negative.
    /// </summary>
    Vector3          m_ShipHitSpherePos = new Vector3(1000f, 5000f, 10000f);
    /// <summary>
    /// One color value reused for every text shadow, text and fade tint in DrawPost, refilled
    /// before each use.
    /// </summary>
    Color            m_4bGray = default(Color);
    Rectangle        m_NadeReticleRect = new Rectangle(0, 0, 0, 0);
    Vector3          m_ExplodeDir = Vector3.Zero;
    /// <summary>
    /// Look-at point shared by the three camera routines, which smooth it between calls.
    /// </summary>
    Vector3          m_PostreamPos = Vector3.Zero;
    Vector3          m_TakeCoverRot = Vector3.Zero;
    Vector3          m_CamCullerRot = Vector3.Zero;
    Vector3          m_CamCulerDir = Vector3.Zero;
    /// <summary>
    /// Offset passed by ref to CameraOverRideZoom and added to the intro camera's and boss follow
    /// camera's look target.
    /// </summary>
    Vector3          m_DemoCamadj = Vector3.Zero;
    /// <summary>
    /// Point the intro camera eases toward after the ship starts its run. It is set once per intro
    /// from the spawn point.
    /// </summary>
    Vector3          m_CamZoomDesPos = Vector3.Zero;

    public static bool SpawnEnabled = true;
    /// <summary>
    /// Size of the bot pool. m_Bots is allocated once at this length, every bot loop runs over all
    /// of it, and dead bots stay in place for reuse.
    /// </summary>
    static int      maxBots = 20;
    /// <summary>
    /// Seconds since the current wave met its clear condition. The next wave starts once it passes
    /// 8, and the completion banner shows while it is between 2 and 6.
    /// </summary>
    static float    m_WaveTimer = 0f;
    /// <summary>
    /// Loaded from the wave definition when a wave starts and counted down by Update. The wave
    /// title is drawn while it lies between 0 and 5.
    /// </summary>
    static float    m_TimerWaveStart = 0f;
    /// <summary>
    /// Set to 5 when the last life is lost. At 2 or below, with GameOverPending set, Update
    /// switches back to the level menu. ResetWave sets it to -1.
    /// </summary>
    public static float GameOverTimer = 0f;
    public static bool GameOverPending = false;
    /// <summary>
    /// True from the moment ShipSpawnBots(int) launches a ship until the ship returns within 80
    /// units of its exit point. While true, no new drop can start.
    /// </summary>
    static bool m_ShipMove = false;
    /// <summary>
    /// Selects the ship's phase: inbound to the waypoints and hovering, or outbound toward the
    /// shifted start point.
    /// </summary>
    static bool m_ShipInbound = true;
    /// <summary>
    /// Bots the current ship will drop, capped at 4 when the drop happens.
    /// </summary>
    static int m_BotsToDrop = 0;
    /// <summary>
    /// Reset to 4 at launch and reduced by 0.1 on each hovering Update. Bots drop once it goes
    /// below zero, roughly forty calls after arrival.
    /// </summary>
    static float m_ShipFireTimer = 4f;
    static Vector3 m_ShipPosition = Vector3.Zero;
    /// <summary>
    /// Starts 1800 units above the spawn point. After the drop it is moved 20000 units along X to
    /// become the point the ship flies away to.
    /// </summary>
    static Vector3 m_ShipStartPoint = Vector3.Zero;
    static Vector3 m_ShipHeading = Vector3.Zero;
    /// <summary>
    /// Attack point farthest from the controlling player, chosen in ShipSpawnBots(int). Bots drop
    /// near it, and the intro camera frames it.
    /// </summary>
    static Vector3 m_SpawnPoint = Vector3.Zero;
    static int m_CurWaypoint = 0;
    /// <summary>
    /// Seven waypoints. All start at m_ShipStartPoint, and the Z and X offsets in
    /// ShipSpawnBots(int) bend them into an approach path.
    /// </summary>
    static Vector3[] m_ShipWaypoints = new Vector3[7];
    /// <summary>
    /// One ship matrix per view. Update and the draw methods index it with playerIndex, so only
    /// indexes 0 and 1 are valid here.
    /// </summary>
    public static Matrix[]  ShipMatrices = new Matrix[2];

    /// <summary>
    /// Set to 100 when a boss wave starts. Each ray hit on the ship sphere takes 2 off it.
    /// </summary>
    static int m_StoredTimer = 100;
    /// <summary>
    /// Start timer. It is -2 after ResetWave, and 1 when a boss wave starts. Update resets the
    /// camera while it is within 0.1 of zero, and DrawPost fades to and from black while it is
    /// above -1.
    /// </summary>
    static float m_StartTimer = -2f;
    /// <summary>
    /// Visibility timers for the ship's light meshes. A negative m_ShipMdTimer hides MyLight05. A
    /// negative m_ShipReloadTimer or a positive m_ShipHitTimer hides ShipBottom.
    /// </summary>
    static float m_ShipMdTimer = 0f;
    static float m_ShipReloadTimer = 0f;
    static float m_ShipHitTimer = 0f;
    static float m_MoveValue = 0f;
    /// <summary>
    /// Bot pool shared with other code through this public static field. Slots are reused: a dead
    /// slot whose ragdoll is neither valid nor pending can be respawned by the ship.
    /// </summary>
    static public ZombieCharacter[] m_Bots = new ZombieCharacter[maxBots];
    /// <summary>
    /// Index of the next wave to start. m_StartedWaveNumber keeps the index actually started,
    /// because m_WaveNumber may wrap.
    /// </summary>
    static int m_WaveNumber = 0;
    static int m_StartedWaveNumber = 0;
    /// <summary>
    /// Per-wave limits copied from the wave definition: the total bots the wave spawns, and how
    /// many may be alive at once.
    /// </summary>
    static int m_MaxBotThisWave = 12;
    static int m_MaxSpawnedAtOnce = 6;
    /// <summary>
    /// Bots spawned so far this wave. It is compared with m_MaxBotThisWave for both top-ups and the
    /// clear check.
    /// </summary>
    static int m_WaveSpawnedCount = 0;

    /// <summary>
    /// Rotation index into gBriefVO. It advances after each use and wraps from 4 back to 0,
    /// covering the five entries.
    /// </summary>
    static int gBriefVOCnt = 0;
    static string[] gBriefVO = new string[] { 
    /*0*/ "audio/OW1_31_VO1", 
    /*1*/ "audio/OW1_09_VO13", 
    /*2*/ "audio/OW1_09_VO15",
    /*3*/ "audio/OW1_09_VO16",
    /*4*/ "audio/OW1_14_VO1"
    };
    /// <summary>
    /// Rotation index into gBriefAlertVO. It wraps from 5 back to 0, covering all six entries.
    /// </summary>
    static int gBriefAlertCnt = 0;
    static string[] gBriefAlertVO = new string[] {
    /*0*/ "audio/OW1_31_VO2",
    /*1*/ "audio/OW1_31_VO3",
    /*2*/ "audio/OW1_31_VO4",
    /*3*/ "audio/OW1_31_VO5",
    /*4*/ "audio/OW1_31_VO7",
    /*5*/ "audio/OW1_31_VO9"
    };
    /// <summary>
    /// Rotation index into gBriefSuccessVO. It wraps from 4 back to 0 over the five entries.
    /// </summary>
    static int gBriefSuccessCnt = 0;
    static string[] gBriefSuccessVO = new string[] { 
    /*02*/ "audio/OW1_31_VO16", 
    /*03*/ "audio/OW1_31_VO17", 
    /*04*/ "audio/OW1_31_VO18", 
    /*05*/ "audio/OW1_31_VO19", 
    /*06*/ "audio/OW1_31_VO20"
    };

    /// <summary>
    /// Multiplier on the normalized ship distance sent to the transporter loop's "Distance"
    /// variable. For example, a player 2000 units away gives 2000/4000 = 0.5, and 0.5 × 200000 =
    /// 100000.
    /// </summary>
    static float gBreifVODistanceRate = 200000f;
    /// <summary>
    /// Distance at which the normalized ship distance reaches 1. Anything farther is clamped to 1.
    /// </summary>
    static float gBreifVOdistance = 4000f;

    /// <summary>
    /// Transporter engine loop. It is created and played on the first inbound call, paused when the
    /// ship gets home or on ResetWave, and resumed on the next inbound run.
    /// </summary>
    static Cue   m_Sound_TransporterLoopInstance = null;
    /// <summary>
    /// True while the ship hovers over the spawn point before dropping bots. IntroCamera then zooms
    /// toward the spawn point.
    /// </summary>
    static bool  m_TransporterLoopStop = false;
    /// <summary>
    /// Set when bots drop. It switches IntroCamera into its timed pull-out, and the next intro
    /// setup clears it.
    /// </summary>
    static bool  m_TakeCovorPlay = false;
    /// <summary>
    /// True when the wave title contains "MISSION". Boss waves skip the ship drops and send hits,
    /// grenades and sword swings to Turrets.
    /// </summary>
    public static bool IsBossWave = true;

    /// <summary>
    /// Spin angle of the LightInnerV2 meshes. It grows by 0.07 per ShipDrawAlpha call.
    /// </summary>
    static float m_LightAngle = 0f;
    /// <summary>
    /// Parity, 0 or 1, of the bot indexes that get the thinking flag on this Update. It flips after
    /// each Update.
    /// </summary>
    static int thinkingHalf = 0;
    /// <summary>
    /// Selects the next weapon drop. Values 0 to 5 map to six weapons, and from 6 on no drop or
    /// pickup camera starts. ResetWave sets it to 0.
    /// </summary>
    static int m_WeaponDropIndex = 0;
    static Vector3 m_NeighborVec = Vector3.Zero;
    static Vector3 m_PushDir = Vector3.Zero;
    /// <summary>
    /// Where the controlling player last moved more than 200 units from. Staying near it lets
    /// BotWeapon.PinnedDownAccuracey decay.
    /// </summary>
    static Vector3 m_PlayerAnchorPos = Vector3.Zero;
    /// <summary>
    /// Reused for each target record that Update adds to BaseData.TagetsList.
    /// </summary>
    static TargetStructure m_TargetsStruct = new TargetStructure();
    static Vector3 m_TempVec3 = Vector3.Zero;
    /// <summary>
    /// While true, OwnerOverrideCamera returns the intro camera, and DrawPost shows the menu prompt
    /// instead of the HUD.
    /// </summary>
    public static bool CameraOverrideEnabled = true;

    //Constructor
    public ZombieWaveController()
    {
     
    }

    //Initialize
    public override void Initialize()
    {
        // AIBase.Initialized is static, so only the first Initialize call loads assets, builds the
        // bot pool and creates the helpers. Later calls do nothing.
        if (!AIBase.Initialized)
        {
            AIBase.Initialized = true;
            // Registers this controller as the owner that the AIBase statics point to.
            AIBase.Owner = this;

            //Load Waves
            m_WaveList = EndGameEngine.GameAssetMgr.Load<List<WaveMechanics>>("data/gamewaves/lister");

            // Builds all maxBots bots up front, with Reset putting each into its dead, reusable
            // state before any wave runs.
            for (int i = 0; i < maxBots; i++)
            {
                m_Bots[i] = new ZombieCharacter(true);
                m_Bots[i].Reset();
            }

            for (int i = 0; i < 2; i++)
            {
                ShipMatrices[i] = Matrix.Identity;
            }

            for (int i = 0; i < 7; i++)
            {
                m_ShipWaypoints[i] = Vector3.Zero;
            }

            //Load Ship
            m_ShipModel = EndGameEngine.GameAssetMgr.Load<Model>("env/ship/M15OWShip");
            // Bone transforms are copied once. The ship never animates its bones, so ShipDraw and
            // ShipDrawAlpha reuse this array every frame.
            m_ShipBoneTransforms = new Matrix[m_ShipModel.Bones.Count];
            m_ShipModel.CopyAbsoluteBoneTransformsTo(m_ShipBoneTransforms);

            //Setup Effects shaders
            foreach (ModelMesh mesh in m_ShipModel.Meshes)
            {
                // Each mesh part's Tag gets its PropEffectParams here. ShipDraw and ShipDrawAlpha
                // cast Tag back to that type, so this must run before the ship is drawn.
                for (int i = 0; i < mesh.MeshParts.Count; i++)
                {
                    PropEffectParams effectParams = new PropEffectParams(mesh.MeshParts[i].Effect);
                    mesh.MeshParts[i].Tag = effectParams;
                }
            }

            // HUD textures used by DrawPost: the hit direction indicator and the health heart.
            m_HitIndicator = EndGameEngine.GameAssetMgr.Load<Texture2D>("hud/plrdamagehit");
            m_ViewIndictorTex = EndGameEngine.ContentMgr.Load<Texture2D>("hud/viewindictor");

            //Create objects
            m_WeaponDrops     = new WeaponDropProp();
            Turrets           = new DroneSupport();
            BossShip          = new Mothership();

            // Initial cues. Update and MissionKill replace the first three with lines from the
            // voice arrays before playing them, and MissionKill re-fetches the win cue on each
            // kill.
            m_Sound_MissionTakeCovor = EndGameEngine.SoundBnk.GetCue("audio/OW1_31_VO1");
            m_Sound_MissionRegroup = EndGameEngine.SoundBnk.GetCue("audio/OW1_31_VO1");
            m_Sound_MissionKill = EndGameEngine.SoundBnk.GetCue("audio/OW1_31_VO1");
            m_Sound_TransporterFire = EndGameEngine.SoundBnk.GetCue("audio/OW1_31_VO1");
            m_Sound_MissionWin = EndGameEngine.SoundBnk.GetCue("ui_wavecomplete01");

            m_PlayerLifeMarker = EndGameEngine.GameAssetMgr.Load<Texture2D>("hud/hud_life");

            // Created last. Update and DrawPost call WaveIntro every frame, so it must exist
            // before the first wave.
            WaveIntro = new ContinuePromptScreen();
        }
    }

    //AIStartWave
    public override void StartWave(float GameTimeDelta)
    {
        // Waves must be enabled before anything here runs. Update uses the same gate.
        if (!WavesEnabled)
        {
            return;
        }

        // GameOverTimer is above zero for five seconds after the last life is lost, so no new wave
        // can start during game over.
        if (GameOverTimer > 0f)
        {
            return;
        }

        // StartWave does its work once per wave. WaveSpawned stays true until EndWave, ResetWave
        // or the clear logic in Update sets it back to false.
        if (!AIBase.WaveSpawned)
        {
            AIBase.WaveSpawned = true;

            //Place Inputs on hold for span period
            for (int i = 0; i < 4; ++i)
            {
                // Only valid player slots get a fresh default GamePadState, which drops whatever
                // input was held when the wave began.
                if (LevelBaseMenu.Players[i].IsValid)
                {
                    LevelBaseMenu.Players[i].currentGamePadState = new GamePadState();
                }
            }

            // Nothing starts once m_WaveNumber reaches the list count. The wrap at the end of this
            // block keeps it below that count.
            if (m_WaveNumber < m_WaveList.Count)
            {
                bool intro = false;

                //Handle Setup
                if (m_WaveNumber == 0)
                {
                    // Wave 0 shows intro texture 0, resets the combat counter and difficulty, and
                    // hands every valid player MA5D as both primary and secondary weapon.
                    WaveIntro.TextureIndex = 0;
                    WaveIntro.Timer = 1.0f;
                    WaveIntro.State = GameMenuScreenCls.GMSCState.idle;
                    m_CombatWaveNumber = 0;
                    BotWeapon.DifficultyLevel = 0;
                    for (int p = 0; p < 4; ++p)
                    {
                        if (LevelBaseMenu.Players[p].IsValid)
                        {
                            LevelBaseMenu.Players[p].PrimaryWeapon = WeaponType.MA5D;
                            LevelBaseMenu.Players[p].SecondaryWeapon = WeaponType.MA5D;
                        }
                    }
                }
                else if (m_WaveNumber == 1)
                {
                    BotWeapon.DifficultyLevel = 0;
                }
                else if (m_WaveNumber == 2)
                {
                    WaveIntro.TextureIndex = 1;
                    WaveIntro.Timer = 1.0f;
                    WaveIntro.State = GameMenuScreenCls.GMSCState.idle;
                }
                else if (m_WaveNumber == 3)
                {
                    WaveIntro.TextureIndex = 2;
                    WaveIntro.Timer = 1.0f;
                    WaveIntro.State = GameMenuScreenCls.GMSCState.idle;
                }
                else if (m_WaveNumber == 4)
                {
                    // Wave 4 raises bot difficulty to 1 and adds a life to all four player slots,
                    // valid or not. Wave 7 adds another life the same way.
                    BotWeapon.DifficultyLevel = 1;
                    for (int p = 0; p < 4; ++p)
                    {
                        ((PlayerBaseState)LevelBaseMenu.Players[p]).NumberLives++;
                    }
                }
                else if (m_WaveNumber == 5)
                {
                }
                else if (m_WaveNumber == 6)
                {
                }
                else if (m_WaveNumber == 7)
                {
                    for (int p = 0; p < 4; ++p)
                    {
                        ((PlayerBaseState)LevelBaseMenu.Players[p]).NumberLives++;
                    }
                }
                else if (m_WaveNumber == 8)
                {
                    // Wave 8 raises bot difficulty to 2. Waves past 8 keep whatever level was last
                    // set.
                    BotWeapon.DifficultyLevel = 2;
                }

                // Clearing m_ShipMove lets ShipSpawnBots(int) launch a fresh ship for this wave,
                // even if the previous ship was still flying.
                m_ShipMove = false;
                // Copies the start timer and the spawn limits from the wave definition before any
                // bots are requested.
                m_TimerWaveStart = m_WaveList[m_WaveNumber].TimerWaveStart;
                m_MaxBotThisWave = m_WaveList[m_WaveNumber].MaxBotThisWave;
                m_MaxSpawnedAtOnce = m_WaveList[m_WaveNumber].MaxSpawnedAtOnce;
                // Wave type comes from substrings of the title. The two checks are independent, so
                // a title holding both words would set both flags.
                m_MissionTakeCovor = m_WaveList[m_WaveNumber].WaveTitle.Contains("COVOR");
                IsBossWave = m_WaveList[m_WaveNumber].WaveTitle.Contains("MISSION");

                //Reset start timer
                if (IsBossWave)
                {
                    // Boss setup. m_StartTimer = 1 makes Update reset the camera about a second
                    // later, and the turrets and boss ship are reset and started again.
                    m_StoredTimer = 100;
                    m_MoveValue = 9f;
                    m_StartTimer = 1f;
                    Turrets.ResetTurrets();
                    BossShip.ResetState();
                    Turrets.StartTurrets();
                }

                // The spawn count restarts for the new wave, so both the top-up rule and the clear
                // check count from zero.
                m_WaveSpawnedCount = 0;

                //Reset bots
                for (int i = 0; i < maxBots; i++)
                {
                    // Every bot, alive or not, is reset, so survivors of the previous wave do not
                    // carry over.
                    m_Bots[i].Reset();
                }

                if (!IsBossWave)
                {
                    // Ordinary waves launch the first ship at once. The early-return rules in
                    // ShipSpawnBots(int) still apply.
                    SpawnBots(m_MaxSpawnedAtOnce);
                }

                // Cover, boss and first waves hand the camera to the override, unless a cover or
                // boss wave has already set m_MissionJump or m_MissionFinish.
                if (m_MissionTakeCovor || IsBossWave || intro || m_WaveNumber == 0)
                {
                    if (!m_MissionJump && !m_MissionFinish)
                    {
                        for (int p = 0; p < 4; ++p)
                        {
                            LevelBaseMenu.Players[p].OverrideCamera = true;
                        }
                    }
                }

                // The first cover wave turns on the intro camera and sets m_MissionJump, so this
                // branch runs only once until ResetWave.
                if (m_MissionTakeCovor && !m_MissionJump)
                {
                    CameraOverrideEnabled   = true;
                    m_MissionJump           = true;
                }
                if (IsBossWave)
                {
                    m_MissionFinish         = true;
                }

                // Ordinary waves after wave 0 drop a weapon. Index 0 gives DualSMG, then SMG,
                // SniperRifle, Shotgun, PlasmaLauncher and Grenade. From 6 on, nothing drops but
                // the index keeps rising.
                if (!m_MissionTakeCovor && !IsBossWave && m_WaveNumber > 0)
                {
                    if (m_WeaponDropIndex == 0)
                    {
                        m_ReachDir = m_WeaponDrops.ActivateWeaponDrop(WeaponType.DualSMG);
                    }
                    else if (m_WeaponDropIndex == 1)
                    {
                        m_ReachDir = m_WeaponDrops.ActivateWeaponDrop(WeaponType.SMG);
                    }
                    else if (m_WeaponDropIndex == 2)
                    {
                        m_ReachDir = m_WeaponDrops.ActivateWeaponDrop(WeaponType.SniperRifle);
                    }
                    else if (m_WeaponDropIndex == 3)
                    {
                        m_ReachDir = m_WeaponDrops.ActivateWeaponDrop(WeaponType.Shotgun);
                    }
                    else if (m_WeaponDropIndex == 4)
                    {
                        m_ReachDir = m_WeaponDrops.ActivateWeaponDrop(WeaponType.PlasmaLauncher);
                    }
                    else if (m_WeaponDropIndex == 5)
                    {
                        m_ReachDir = m_WeaponDrops.ActivateWeaponDrop(WeaponType.Grenade);
                    }

                    // Each of the six drops also starts the weapon pickup camera for all four
                    // player slots.
                    if (m_WeaponDropIndex <= 5)
                    {
                        intro = true;
                        m_WeaponPickupCamera = true;
                        for (int p = 0; p < 4; ++p)
                        {
                            LevelBaseMenu.Players[p].OverrideCamera = true;
                        }
                    }

                    m_WeaponDropIndex++;
                }

                for (int p = 0; p < 4; ++p)
                {
                    // Every player's zoom override goes back to PiOver4 at each wave start.
                    LevelBaseMenu.Players[p].zoomCamOverride = MathHelper.PiOver4;
                }

                //Reset Attack Points
                SpawnPoints.ResetAttackPoints();
                // Attack and cover points are freed so bots of the new wave can claim them again.
                CoverPoints.ResetCoverPoints();

                //Goto next wave
                m_StartedWaveNumber = m_WaveNumber;
                // After the last wave, m_WaveNumber wraps to Count − 4, so the final four waves
                // repeat. For example, with 12 waves, starting index 11 is followed by index 8.
                m_WaveNumber++;
                if (m_WaveNumber == m_WaveList.Count)
                {
                    m_WaveNumber = m_WaveList.Count - 4;
                }

                // Only ordinary waves advance the combat counter shown after their title.
                if (!m_MissionTakeCovor && !IsBossWave)
                {
                    m_CombatWaveNumber++;
                }
            }
        }
    }

    //AIEndWave
    public override void EndWave(float GameTimeDelta)
    {
        // Clearing WaveSpawned lets the next StartWave call set up a wave again.
        AIBase.WaveSpawned = false;
        SpawnPoints.ResetAttackPoints();
    }

    //Reset Wave
    public override void ResetWave()
    {
        // Puts the mode back to its first-wave state. OwnerPlayerDeath calls this before it sets
        // GameOverTimer, because this method sets that timer to -1.
        AIBase.WaveSpawned = false;

        m_WaveTimer = 0f;
        m_ShipMove = false;
        // The ship stops where it is, so its loop cue is paused here; the next inbound run
        // resumes it.
        if (m_Sound_TransporterLoopInstance != null && !m_Sound_TransporterLoopInstance.IsPaused)
        {
            // The ship stops where it is, so its engine loop is paused. The next inbound run
            // resumes it.
            m_Sound_TransporterLoopInstance.Pause();
        }
        m_MaxBotThisWave = 0;
        m_MaxSpawnedAtOnce = 0;
        m_WaveSpawnedCount = 0;
        // Wave and weapon-drop indexes go back to 0, so the next StartWave runs the wave 0 setup
        // and the first weapon drop again.
        m_WaveNumber = 0;
        m_WeaponDropIndex = 0;

        // Clearing both mission flags lets cover and boss waves take the camera again.
        m_MissionJump = false;
        m_MissionFinish = false;

        // -1 keeps StartWave unblocked, and GameOverPending false stops the menu switch in Update.
        GameOverTimer = -1f;
        GameOverPending = false;

        CameraOverrideEnabled = true;
        m_WeaponPickupCamera = false;

        // All bots, alive or not, go back to their dead, reusable state.
        for (int i = 0; i < maxBots; i++)
        {
            m_Bots[i].Reset();
        }

        // Each valid player gets 4 lives and MA5D as both weapons, and the held first-person
        // weapon is set to match.
        for (int p = 0; p < 4; ++p)
        {
            if (LevelBaseMenu.Players[p].IsValid)
            {
                ((PlayerBaseState)LevelBaseMenu.Players[p]).NumberLives = 4;
                LevelBaseMenu.Players[p].PrimaryWeapon = WeaponType.MA5D;
                LevelBaseMenu.Players[p].SecondaryWeapon = WeaponType.MA5D;
                LevelBaseMenu.Players[p].fpsWeapon.SetWeapon(WeaponType.MA5D);
            }
        }

        //Reset Attack Points
        SpawnPoints.ResetAttackPoints();
        // Weapon drops, turrets, boss state and boss health are reset together so a new game
        // starts clean.
        m_WeaponDrops.ResetWeaponDrops();
        Turrets.ResetTurrets();
        BossShip.ResetState();
        BossShip.ResetHealth();
        // -2 puts the start timer outside both the camera-reset window near zero and the fade
        // range above -1.
        m_StartTimer = -2f;
        WaveIntro.ResetScreen();
    }

    //Spawn Bots
    void SpawnBots(int newBots)
    {
        // All spawning goes through the transport ship. No bot appears without a drop.
        ShipSpawnBots(newBots);
    }

    //Ship Spawn Bots
    void ShipSpawnBots(int TotalBots)
    {
        //Check if ship is moving before we implement more
        if (m_ShipMove)
        {
            // Only one ship flies at a time. A request made while it is moving is dropped, and
            // Update asks again on a later frame.
            return;
        }

        // Make sure there are plenty of bots before we spawn more
        if (TotalBots < 4 && m_MaxBotThisWave - m_WaveSpawnedCount > 4)
        {
            // A request for fewer than 4 bots waits while more than 4 of the wave's bots are still
            // to spawn, so small top-ups do not each launch a ship.
            return;
        }                  

        //Get the attack point furthest from the player
        Vector3 spawnPoint = Vector3.Zero;
        Vector3 attackVector = Vector3.Zero;
        // Starting at float.MinValue lets the first valid point win. If no point is valid,
        // m_SpawnPoint keeps its value from the last drop.
        float FurType = float.MinValue;

        int numberOfSpawnPoints = SpawnPoints.GetNumberOfSpawnPoints(SpawnPointType.AttackPoint);
        for (int ii = 0; ii < numberOfSpawnPoints; ii++)
        {
            if (SpawnPoints.GetSpawnPointAtIndex(SpawnPointType.AttackPoint, ref spawnPoint, ref attackVector, ii))
            {
                // Distances are measured from the controlling player only, and the largest squared
                // distance picks the spawn point.
                float val = (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - spawnPoint).LengthSquared();
                if (val > FurType)
                {
                    m_SpawnPoint = spawnPoint;
                    FurType = val;
                }
            }
        }

        //Find Starship path and spawn bots
        m_ShipStartPoint = m_SpawnPoint;
        // The ship works 1800 units above the spawn point. Waypoint 6 keeps this point unchanged
        // and is where the ship hovers to drop bots.
        m_ShipStartPoint.Y = m_ShipStartPoint.Y + 1800;
        m_CurWaypoint = 0;

        for (int k = 0; k < 7; k++)
        {
            // All seven waypoints start at the hover point, and the offsets below bend them into a
            // curve that ends over the spawn point.
            m_ShipWaypoints[k] = m_ShipStartPoint;
        }

        // The Z offsets push the early waypoints farther out on the spawn point's side of the
        // origin. For a negative Z they are −1400, −1400, −1000, −500 and −180 for waypoints 0 to
        // 4, and 0 for waypoints 5 and 6.
        if (m_ShipStartPoint.Z < 0)
        {
            m_ShipWaypoints[0].Z = m_ShipWaypoints[0].Z - 1400;
            m_ShipWaypoints[1].Z = m_ShipWaypoints[1].Z - 1400;
            m_ShipWaypoints[2].Z = m_ShipWaypoints[2].Z - 1000;
            m_ShipWaypoints[3].Z = m_ShipWaypoints[3].Z - 500;
            m_ShipWaypoints[4].Z = m_ShipWaypoints[4].Z - 180f;
        }
        else
        {
            m_ShipWaypoints[0].Z = m_ShipWaypoints[0].Z + 1400;
            m_ShipWaypoints[1].Z = m_ShipWaypoints[1].Z + 1400;
            m_ShipWaypoints[2].Z = m_ShipWaypoints[2].Z + 1000;
            m_ShipWaypoints[3].Z = m_ShipWaypoints[3].Z + 500;
            m_ShipWaypoints[4].Z = m_ShipWaypoints[4].Z + 180f;
        }

        // The X offsets swing waypoints 1 to 5 out by 500, 1200, 1900, 1200 and 500 on the spawn
        // point's side, so the ship arcs out and comes back over the spawn point.
        if (m_ShipStartPoint.X < 0)
        {
            m_ShipWaypoints[1].X = m_ShipWaypoints[1].X - 500;
            m_ShipWaypoints[2].X = m_ShipWaypoints[2].X - 1200;
            m_ShipWaypoints[3].X = m_ShipWaypoints[3].X - 1900;
            m_ShipWaypoints[4].X = m_ShipWaypoints[4].X - 1200;
            m_ShipWaypoints[5].X = m_ShipWaypoints[5].X - 500;
        }
        else
        {
            m_ShipWaypoints[1].X = m_ShipWaypoints[1].X + 500;
            m_ShipWaypoints[2].X = m_ShipWaypoints[2].X + 1200;
            m_ShipWaypoints[3].X = m_ShipWaypoints[3].X + 1900;
            m_ShipWaypoints[4].X = m_ShipWaypoints[4].X + 1200;
            m_ShipWaypoints[5].X = m_ShipWaypoints[5].X + 500;
        }

        // The approach comes along X from the other side. For example, a waypoint 0 at X = 3000
        // gives a heading of (−3000, 0, 0), a unit direction of (−1, 0, 0), and a start position
        // of (−10000, 1000, 0).
        m_ShipHeading = m_ShipWaypoints[0];
        m_ShipHeading.Y = 0;
        m_ShipHeading.Z = 0;
        m_ShipHeading *= -1;
        Vector3 approachDir = m_ShipHeading;
        approachDir.Normalize();
        m_ShipPosition = approachDir * 10000;
        m_ShipPosition.Y = m_ShipPosition.Y + 1000;
        // Starting step, reduced at each waypoint reached.
        m_ShipStep = 60f;
        ShipMatrices[0] = Matrix.Identity;
        ShipMatrices[1] = Matrix.Identity;
        ShipMatrices[0].Translation = m_ShipPosition;
        ShipMatrices[1].Translation = m_ShipPosition;
        // The fire timer, inbound flag and bot count are set before m_ShipMove, which starts the
        // per-frame flight in ShipSpawnBots(float, int).
        m_ShipFireTimer = 4f;
        m_ShipInbound = true;
        m_BotsToDrop = TotalBots;
        m_ShipMove = true;
    }

    /// <summary>
    /// Moves the ship by one step per call. Inbound, it steers through the waypoints to the hover
    /// point, hovers until the fire timer runs out, then drops up to four bots into free pool
    /// slots. Outbound, it flies to the shifted start point and stops within 80 units of it. It
    /// also feeds the engine loop's distance variable and spawns the ship's particles each call.
    /// </summary>
    void ShipSpawnBots(float gameTime, int playerIndex)
    {
        if (!m_ShipMove)
        {
            return;
        }

        float touchDistance = 0f;
        Vector3 touchPos = Vector3.Zero;
        Vector3 ppos = Vector3.Zero;
        bool reachdes;
        float dis;
        Vector3 tempVec;

        if (m_ShipInbound)
        {
            // The loop cue is created on the first inbound call and kept for later runs. Later
            // runs only resume it.
            if (m_Sound_TransporterLoopInstance == null)
            {
                m_Sound_TransporterLoopInstance = EndGameEngine.SoundBnk.GetCue("trans_loop");
                m_Sound_TransporterLoopInstance.Play();
            }

            if (m_Sound_TransporterLoopInstance.IsPaused)
            {
                m_Sound_TransporterLoopInstance.Resume();
            }

            // Cleared each call. It becomes true only once the ship is within 80 units of the last
            // waypoint.
            reachdes = false;
            m_TransporterLoopStop = false;

            ppos = m_ShipWaypoints[m_CurWaypoint];
            ppos -= m_ShipPosition;
            dis = ppos.LengthSquared() / m_ShipSpeed;
            ppos.Normalize();
            dis = 0.2f;

            // The heading turns 20% of the way toward the current waypoint each call, with dis set
            // to 0.2, and is renormalized, so the ship banks gradually instead of snapping to each
            // waypoint.
            Vector3 v2 = Vector3.Lerp((m_ShipHeading * 100), (ppos * 100), dis);
            v2.Normalize();
            m_ShipHeading = v2;

            if (dis > 0.8f)
            {
                m_ShipStep = (m_ShipStep > 32 ? --m_ShipStep : 32);
            }

            ppos = m_ShipHeading;
            ppos.Normalize();
            // touchPos is where this step would take the ship. It is tested against the waypoint
            // before the ship is moved there.
            touchPos = m_ShipPosition + ppos * m_ShipStep;
            // 6400 is 80 squared, so a waypoint counts as reached within 80 units. Waypoints 0 to
            // 5 advance the index, and waypoint 6 means the ship has arrived.
            if ((m_ShipWaypoints[m_CurWaypoint] - touchPos).LengthSquared() < 6400)
            {
                if (m_CurWaypoint < 6)
                {
                    m_CurWaypoint++;
                    // Each waypoint slows the ship by 6 per step, with a floor of 16. For example,
                    // 60 becomes 54, then 48, and so on down the path.
                    m_ShipStep = m_ShipStep - 6;
                    m_ShipStep = ((m_ShipStep > 16) ? m_ShipStep : 16);
                    m_ShipSpeed = (m_ShipWaypoints[m_CurWaypoint] - m_ShipWaypoints[m_CurWaypoint - 1]).LengthSquared();
                }
                else
                {
                    reachdes = true; 
                }
            }

            tempVec = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - touchPos;
            touchDistance = tempVec.Length();
            // The normalized distance is clamped to 1. For example, a player 1000 units from the
            // ship gives 0.25, which the next line scales to 50000.
            touchDistance = ((touchDistance > gBreifVOdistance) ? 1 : touchDistance / gBreifVOdistance);
            m_Sound_TransporterLoopInstance.SetVariable("Distance", touchDistance * gBreifVODistanceRate);

            // While hovering, the ship is not moved. Transporter particles spawn at the spawn
            // point on every call, and the fire timer runs down by 0.1 per call.
            if (reachdes)
            {
                m_TransporterLoopStop = true;
                m_TakeCoverTimer = 0f;
                particles.SpawnTransporter(ref m_SpawnPoint);
                ShipMatrices[playerIndex].Translation = m_ShipPosition;
                m_ShipFireTimer = m_ShipFireTimer - 0.1f;

                if (m_ShipFireTimer < 0)
                {
                    m_TransporterLoopStop = false;
                    m_TakeCovorPlay = true;
                    touchPos = Vector3.Zero;

                    // At most four bots drop per ship. The loop stops when the count is used up or
                    // the pool runs out of free slots.
                    m_BotsToDrop = (m_BotsToDrop < 4) ? m_BotsToDrop : 4;
                    for (int i = 0; i < maxBots && m_BotsToDrop > 0; i++)
                    {
                        // A slot is free only when the bot is dead and its ragdoll is neither
                        // active nor pending, so a body still on screen is never respawned.
                        if (m_Bots[i].Health <= 0 && !m_Bots[i].RagdollController.IsValid && !m_Bots[i].RagdollController.SetRagdoll)
                        {
                            // Bots land at a random offset of 0 to 52 units in X and Z from the
                            // spawn point, with Y left at 0 because touchPos was zeroed before the
                            // loop.
                            touchPos.X = m_SpawnPoint.X + (float)RandGenerator.NextDouble() * 52;
                            touchPos.Z = m_SpawnPoint.Z + (float)RandGenerator.NextDouble() * 52;
                            m_Bots[i].Health = 100;
                            m_Bots[i].State = AIBotStates.WalkToCover;
                            m_Bots[i].Timer = 1f;
                            m_Bots[i].RagdollController.IsValid = false;
                            m_Bots[i].Position = touchPos;
                            // The bot faces along its drop point's direction from the world
                            // origin.
                            m_Bots[i].Direction = touchPos;
                            m_Bots[i].Direction.Normalize();
                            // Random.Next excludes its upper bound, so the pick runs from SMG up
                            // to the type before MA5D in enum order, and a PlasmaLauncher pick
                            // becomes Shotgun.
                            m_Bots[i].Weapon.CurrentWeaponType = (WeaponType)BaseData.RandGenerator.Next((int)WeaponType.SMG, (int)WeaponType.MA5D);
                            if (m_Bots[i].Weapon.CurrentWeaponType == WeaponType.PlasmaLauncher)
                            {
                                m_Bots[i].Weapon.CurrentWeaponType = WeaponType.Shotgun;
                            }
                            m_BotsToDrop--;
                            m_WaveSpawnedCount++;
                            m_Bots[i].Spawn();
                        }
                    }
                    // With the bots dropped, the ship turns outbound. The exit point moves 20000
                    // units along X toward the side the ship is already on.
                    m_ShipInbound = false;

                    if (m_ShipStartPoint.X < 0)
                    {
                        m_ShipStartPoint.X = m_ShipStartPoint.X + 20000;
                    }
                    else
                    {
                        m_ShipStartPoint.X = m_ShipStartPoint.X - 20000;
                    }
                }
            }
            else
            {
                // Not yet arrived, so the ship moves to touchPos. The matrix is rebuilt from the
                // new heading, with UnitY as up and the right vector from their cross product.
                m_ShipPosition = touchPos;
                ShipMatrices[playerIndex] = Matrix.Identity;
                ShipMatrices[playerIndex].Forward = ppos;
                ShipMatrices[playerIndex].Right = Vector3.Cross(ShipMatrices[playerIndex].Forward, Vector3.UnitY);
                ShipMatrices[playerIndex].Up = Vector3.UnitY;
                ShipMatrices[playerIndex].Translation = m_ShipPosition;
            }
        }
        else
        {
            // Outbound, the ship uses a fixed step of 56, and its heading blends 10% per call
            // toward the exit point.
            m_ShipStep = 56f;
            m_ShipHeading = Vector3.Lerp(m_ShipHeading, (m_ShipStartPoint - m_ShipPosition), 0.1f);
            ppos = m_ShipHeading;
            ppos.Normalize();
            m_ShipPosition = m_ShipPosition + ppos * m_ShipStep;
            ShipMatrices[playerIndex] = Matrix.Identity;
            ShipMatrices[playerIndex].Forward = ppos;
            ShipMatrices[playerIndex].Right = Vector3.Cross(ShipMatrices[playerIndex].Forward, Vector3.UnitY);
            ShipMatrices[playerIndex].Up = Vector3.UnitY;
            ShipMatrices[playerIndex].Translation = m_ShipPosition;

            tempVec = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - m_ShipPosition;
            touchDistance = tempVec.Length();
            touchDistance = ((touchDistance > gBreifVOdistance) ? 1 : touchDistance / gBreifVOdistance);
            m_Sound_TransporterLoopInstance.SetVariable("Distance", touchDistance * gBreifVODistanceRate);

            // Within 80 units of the exit point the ship stops. Clearing m_ShipMove allows the
            // next drop, and the engine loop is paused until then.
            if ((m_ShipStartPoint - m_ShipPosition).LengthSquared() < 6400)
            {
                m_ShipMove = false;
                if (!m_Sound_TransporterLoopInstance.IsPaused)
                {
                    m_Sound_TransporterLoopInstance.Pause();
                }
            }
        }

        // The anti-gravity particles sit 128 units below the ship, and the exhaust points opposite
        // the ship's Forward vector. Both spawn on every call while the ship moves.
        tempVec = m_ShipPosition;
        tempVec.Y = tempVec.Y - 128f;
        particles.SpawnShipAntiGravity(ref tempVec);
        ppos = ShipMatrices[playerIndex].Forward * -1;
        particles.SpawnShipEhaust(ref tempVec, ref ppos);
    }

    //Ship Fire
    void ShipFireUpdate(float gameTime, int playerIndex)
    {
        // Turrets update on every frame, whatever the wave type.
        Turrets.Update(gameTime, playerIndex);

        if (IsBossWave)
        {
            // On boss waves, once no drone is active, the controlling player's trigger, position
            // and weapon-sight overrides are released.
            if (!DroneSupport.AnyDroneActive)
            {
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideButtonTriggerRight = false;
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverridePosition = false;
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].fpsWeapon.CanSightWeaponOverride = false;
            }
        }
        else
        {
            // Outside boss waves the reload timer is held at −1. This hides ShipBottom in
            // ShipDrawAlpha and turns off the sphere test in OwnerRayCast.
            m_ShipReloadTimer = -1;
        }
    }

    //Ship Draw
    void ShipDraw(int playerIndex, Matrix View, Matrix Projection)
    {
        // The opaque ship is drawn only on ordinary waves, and only while a drop run is under way.
        if (IsBossWave)
        {
            return;
        }

        if (!m_ShipMove && !IsBossWave)
        {
            return;
        }

        Matrix shipMatix = ShipMatrices[playerIndex];
        foreach (ModelMesh mesh in m_ShipModel.Meshes)
        {
            // The light and bottom meshes are skipped here. ShipDrawAlpha draws them additively.
            if (mesh.Name.Contains("MyLight05") || mesh.Name.Contains("ShipBottom"))
            {
                continue; 
            }

            foreach (ModelMeshPart meshPart in mesh.MeshParts)
            {
                Vector3 vector3 = Vector3.Zero;
                // The eye position given to the effect is the controlling player's position raised
                // by 20 units, whichever view is being drawn.
                vector3.X = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.X;
                vector3.Y = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.Y  + 20.0f;
                vector3.Z = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.Z;
                ((PropEffectParams)meshPart.Tag).eyePosition.SetValue(vector3);
                ((PropEffectParams)meshPart.Tag).matWorld.SetValue(m_ShipBoneTransforms[mesh.ParentBone.Index] * shipMatix);
                ((PropEffectParams)meshPart.Tag).matViewProj.SetValue(View * Projection);

                ((PropEffectParams)meshPart.Tag).vecMuzzleFlash.SetValue(particles.MuzzleFlash());
                meshPart.Effect.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                meshPart.Effect.GraphicsDevice.Indices = meshPart.IndexBuffer;

                // Pass 0 of the ship's effect draws the opaque meshes.
                meshPart.Effect.CurrentTechnique.Passes[0].Apply();

                meshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                            meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
            }
        }
    }

    //Ship Draw Alpha
    void ShipDrawAlpha(int playerIndex, Matrix View, Matrix Projection)
    {
        // The ship's lights are not drawn on boss waves.
        if (IsBossWave)
        {
            return;
        }

        Matrix shipMatix = ShipMatrices[playerIndex];

        //Rotate the lights
        m_LightAngle += 0.07f;
        // A spin about the local Z axis, applied to the LightInnerV2 meshes before their bone
        // transform, so those lights rotate in place.
        Matrix LightMatrix = Matrix.CreateFromAxisAngle(Vector3.UnitZ, m_LightAngle);

        foreach (ModelMesh mesh in m_ShipModel.Meshes)
        {
            // Only the light and bottom meshes are drawn here, the opposite of ShipDraw's filter.
            if (!(mesh.Name.Contains("MyLight05") || mesh.Name.Contains("ShipBottom")))
            {
                continue;
            }

            // MyLight05 is hidden while m_ShipMdTimer is negative.
            if (mesh.Name.Contains("MyLight05") && m_ShipMdTimer < 0)
            {
                continue;
            }

            // ShipBottom is hidden while the reload timer is negative, or while a recent hit keeps
            // m_ShipHitTimer positive.
            if (mesh.Name == "ShipBottom" && (m_ShipReloadTimer < 0 || m_ShipHitTimer > 0))
            {
                continue;
            }

            if (mesh.Name == "LightInnerV2" && (m_ShipHitTimer < 0))
            {
                continue;
            }

            foreach (ModelMeshPart meshPart in mesh.MeshParts)
            {
                // Glow parts are drawn with additive blending, no depth writes and no culling, so
                // they brighten what is behind them and show from both sides.
                meshPart.Effect.GraphicsDevice.BlendState = BlendState.Additive;
                meshPart.Effect.GraphicsDevice.DepthStencilState = EndGameEngine.DepthNoWrite;
                meshPart.Effect.GraphicsDevice.RasterizerState = EndGameEngine.RasterCullNone;
                Vector3 vector3 = Vector3.Zero;
                vector3.X = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.X;
                vector3.Y = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.Y + 20.0f;
                vector3.Z = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition.Z;
                ((PropEffectParams)meshPart.Tag).eyePosition.SetValue(vector3);

                if (mesh.Name.Contains("LightInnerV2"))
                {
                    ((PropEffectParams)meshPart.Tag).matWorld.SetValue(LightMatrix *  m_ShipBoneTransforms[mesh.ParentBone.Index] * shipMatix);
                }
                else
                {
                    ((PropEffectParams)meshPart.Tag).matWorld.SetValue(m_ShipBoneTransforms[mesh.ParentBone.Index] * shipMatix);
                }

                ((PropEffectParams)meshPart.Tag).matViewProj.SetValue(View * Projection);

                ((PropEffectParams)meshPart.Tag).vecMuzzleFlash.SetValue(particles.MuzzleFlash());
                meshPart.Effect.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer, meshPart.VertexOffset);
                meshPart.Effect.GraphicsDevice.Indices = meshPart.IndexBuffer;

                // Pass 10 of the same effect draws these light meshes.
                meshPart.Effect.CurrentTechnique.Passes[10].Apply();

                meshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                            meshPart.NumVertices, meshPart.StartIndex, meshPart.PrimitiveCount);
            }
        }
    }

    //AIUpdate
    public override void Update(float gameTime, int playerIndex)
    {
        // The input and projection overrides are cleared on every call, even when waves are
        // disabled.
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideInput = false;
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideProjection = false;
        if (!WavesEnabled)
        {
            return;
        }

        // The intro screen updates before the pause check, so it still responds while the game is
        // paused.
        WaveIntro.Update(LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value], playerIndex);

        if (LevelBaseMenu.IsPaused())
        {
            return;
        }

        //Advance timers
        m_TimerWaveStart -= gameTime;
        // Most timers count down by the frame time. m_ShipReloadTimer counts up, and
        // ShipFireUpdate later sets it to −1 outside boss waves.
        m_ShipMdTimer -= gameTime;
        m_MoveValue -= gameTime;
        m_ShipHitTimer -= gameTime;
        m_ShipReloadTimer += gameTime;
        m_StartTimer -= gameTime;
        
        //Reset camera to normal when the start timer runs out
        if (m_StartTimer < 0.1f && m_StartTimer > -0.1f)
        {
            // The reset runs on each frame the start timer spends within 0.1 of zero. For example,
            // starting from 1 at 30 frames per second, it runs for about six frames. Each time, it
            // places the controlling player at a fixed spot and facing.
            CameraOverrideEnabled = false;
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera = false;
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition = new Vector3(2975, 250, 220);
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecDirection = new Vector3(0, 0, -1);
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X = -170;
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.Y = 0;
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.Z = 0;
        }

        GameOverTimer -= gameTime;
        // GameOverTimer starts at 5, so this fires three seconds after the last life is lost. It
        // returns to the level menu, unspawns every player, invalidates all but the controlling
        // one, and stops the boss and turret sounds.
        if (GameOverTimer <= 2 && GameOverPending)
        {
            EndGameEngine.LevelMgr.UpdateMenuReset();
            EndGameEngine.menuMgr.MakeActive(GameMenus.LevelBase);

            for (int i = 0; i < 4; ++i)
            {
                ((PlayerBaseState)LevelBaseMenu.Players[i]).Spawned = false;
                if (LevelBaseMenu.Players[i].playerIndex != EndGameEngine.controllingPlayer)
                {
                    LevelBaseMenu.Players[i].IsValid = false;
                }
            }

            BossShip.StopAmbientCue();
            Turrets.StopSounds();
        }

        //Transport Ai Bots
        ShipSpawnBots(gameTime, playerIndex);
        // The ship moves before the turrets and the boss ship update. Bots dropped this frame are
        // then updated in the bot loop below.
        ShipFireUpdate(gameTime, playerIndex);

        BossShip.Update(gameTime, playerIndex);

        if (!CameraOverrideEnabled && !m_WeaponPickupCamera)
        {
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideProjection = false;
        }

        //Halting updates for performance
        dtStatNavMesh.MaxRoutesThisUpdate--;
        // Each Update lowers the route budget by one. Once it falls below 8 it is set to 1, where
        // it stays unless other code raises it.
        if (dtStatNavMesh.MaxRoutesThisUpdate < 8)
        {
            dtStatNavMesh.MaxRoutesThisUpdate = 1;
        }

        //Rebuild the bot targets list
        BaseData.TagetsList.Clear();

        // The target list is rebuilt every frame from valid players with health left.
        // BaseData.UpdateBase then picks each bot's nearest entry from it.
        for (int i = 0; i < 4; ++i)
        {
            if (LevelBaseMenu.Players[i].IsValid && LevelBaseMenu.Players[i].Health > 0)
            {
                m_TargetsStruct.TargetPriority = TargetTypes.PlayerTarget; 
                m_TargetsStruct.Position = LevelBaseMenu.Players[i].vecPosition;
                m_TargetsStruct.Player = LevelBaseMenu.Players[i];
                BaseData.TagetsList.Add(m_TargetsStruct);
            }
        }

        // Moving more than 200 units from the anchor sets a new anchor and restores full
        // pinned-down accuracy. Staying put drains it by 0.1 per second to 0. For example, ten
        // seconds in one spot empties it.
        if ((LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - m_PlayerAnchorPos).LengthSquared() > 200 * 200)
        {
            m_PlayerAnchorPos = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition;
            BotWeapon.PinnedDownAccuracey = 1.0f;
        }
        else
        {
            // Bots hit me slowly over time
            BotWeapon.PinnedDownAccuracey -= gameTime*0.10f;
            BotWeapon.PinnedDownAccuracey = ((BotWeapon.PinnedDownAccuracey > 0) ? BotWeapon.PinnedDownAccuracey : 0);
        }

        //Spawn bots
        int curBots = 0;
        // Counts live bots, and among them the bots that currently have sight of a target, for the
        // shared combat count.
        BaseData.NumberBotInCombat = 0;

        for (int i2 = 0; i2 < maxBots; ++i2)
        {
            if (m_Bots[i2].Health > 0)
            {
                ++curBots;
                if (m_Bots[i2].HaveSight)
                {
                    ++BaseData.NumberBotInCombat;
                }
            }
        }

        // Requests only the missing bots. For example, with a limit of 6 and 4 alive, it asks for
        // 2, which waits if more than 4 are still to spawn. Boss waves never top up.
        if (curBots < m_MaxSpawnedAtOnce && m_WaveSpawnedCount < m_MaxBotThisWave && !IsBossWave)
        {
            SpawnBots(m_MaxSpawnedAtOnce - curBots);
        }

        //Start next wave when all bots are dead
        if (IsBossWave)
        {
            // Boss waves clear when Turrets reports them done. The timer then runs, and the next
            // wave starts once it passes 8.
            if (Turrets.IsBossWaveDone())
            {
                m_WaveTimer = m_WaveTimer + gameTime;
                // The next wave starts 8 seconds after the clear condition. Boss waves end when
                // Turrets.IsBossWaveDone reports done; normal waves end when every bot is dead
                // and the wave quota has spawned. The "COMBAT SIMULATION COMPLETE" banner uses this
                // timer between 2 and 6 seconds.
                if (m_WaveTimer > 8 && m_WaveNumber < m_WaveList.Count)
                {
                    AIBase.WaveSpawned = false;
                    m_WaveTimer = 0;
                    StartWave(gameTime);
                }
            }
        }
        else if (curBots == 0 && m_WaveSpawnedCount >= m_MaxBotThisWave)
        {
            // Ordinary waves clear when no bot is alive and the whole quota has spawned. The same
            // 8-second wait applies.
            m_WaveTimer = m_WaveTimer + gameTime;
            if (m_WaveTimer > 8 && m_WaveNumber < m_WaveList.Count)
            {
                AIBase.WaveSpawned = false;
                m_WaveTimer = 0;
                StartWave(gameTime);
            }
        }

        // Each bot collects up to 12 live neighbours within 120 units horizontally and in front of
        // it, by a positive dot product with its Direction. Each is weighted 1 − d²/120², so a
        // neighbour 60 units away scores 1 − 3600/14400 = 0.75.
        for (int i2 = 0; i2 < maxBots; ++i2)
        {
            int neighborCount = 0;

            //We can't overstress the bot avoidance code, it adds too much to frame time
            for (int u = 0; u < maxBots && neighborCount < BaseData.MaxNeighbors; ++u)
            {
                // A bot never counts itself, and dead bots are not avoided.
                if (m_Bots[u].Health > 0 && i2 != u )
                {
                    m_NeighborVec = m_Bots[u].Position - m_Bots[i2].Position;                        
                    m_NeighborVec.Y = 0; //we only want to include spacial information

                    float disSq = m_NeighborVec.LengthSquared();
                    if (disSq < 120 * 120)
                    {
                        float val = 0;
                        Vector3.Dot(ref m_NeighborVec, ref m_Bots[i2].Direction, out val);
                        if (val > 0)
                        {
                            m_Bots[i2].NeighborDisSqrList[neighborCount] = 1f - (disSq / (120f * 120f));
                            m_Bots[i2].NeighborVectorList[neighborCount] = m_NeighborVec;
                            neighborCount++;
                        }
                    }
                }
            }

            m_Bots[i2].nNeighbors = neighborCount;

            //Loop through each player with each bot to do a distance calculation
            if (m_Bots[i2].Health > 0 || (m_Bots[i2].RagdollController.IsValid && m_Bots[i2].foutValue < 0.6f))
            {
                // Player distances are kept for live bots and for ragdolls whose foutValue is
                // below 0.6. Unspawned or invalid players stay at float.MaxValue.
                for (int playerid = 0; playerid < 4; ++playerid)
                {
                    m_Bots[i2].PlayerDistanceSqr[playerid] = float.MaxValue;

                    if (LevelBaseMenu.Players[playerid].IsValid
                        && ((PlayerBaseState)LevelBaseMenu.Players[playerid]).Spawned)
                    {
                        m_PushDir.X = m_Bots[i2].Position.X - LevelBaseMenu.Players[playerid].vecPosition.X;
                        m_PushDir.Z = m_Bots[i2].Position.Z - LevelBaseMenu.Players[playerid].vecPosition.Z;
                        m_PushDir.Y = m_Bots[i2].Position.Y - (LevelBaseMenu.Players[playerid].vecPosition.Y - 60);

                        //remove the y distance - we only want the 2d distance
                        m_PushDir.Y = 0;

                        //seed both arrays with position and distance
                        float tmp = m_PushDir.LengthSquared();
                        m_Bots[i2].PlayerDistanceSqr[playerid] = tmp;

                        // Players and bots closer than 120 units horizontally are pushed apart,
                        // with the player taking 85% of the push and the bot 15%. For example, at
                        // 60 units the push vector is 60 × 0.75 = 45 long, so the player moves
                        // about 38 units and the bot about 7.
                        if ((tmp < 2000 * 2000) && (tmp < 120 * 120)) //give it a bit more space
                        {
                            tmp = tmp / (120 * 120); // 0 to 1;
                            m_PushDir = m_PushDir * (1f - tmp);
                            LevelBaseMenu.Players[playerid].vecPosition += (m_PushDir  * -0.85f);
                            m_Bots[i2].Position += (m_PushDir * 0.15f);
                        }
                    }
                }
            }

            // Bots are split into halves by even and odd index, and the half chosen by thinkingHalf
            // flips every frame.
            m_Bots[i2].Update(gameTime, playerIndex, i2%2 == thinkingHalf);  
        }

        // Flipping the parity here means each bot gets the thinking flag on every other Update.
        thinkingHalf = thinkingHalf == 1 ? 0 : 1;

        for (int k = 0; k < 4; ++k)
        {
            if (LevelBaseMenu.Players[k].IsValid)
            {
                // Each valid player shows the holographic UI whenever the held weapon is anything
                // other than MA5D.
                if (LevelBaseMenu.Players[k].fpsWeapon.CurWeaponType != WeaponType.MA5D)
                {
                    LevelBaseMenu.Players[k].drawHalographicUI = true;
                }
                else
                {
                    LevelBaseMenu.Players[k].drawHalographicUI = false;
                }
            }
        }

        m_WeaponDrops.Update(gameTime, playerIndex);

        // A new cover line can start only after the last one has finished. A save from the cover
        // state has a 20% chance per frame, and combat marks a 30% chance.
        if (!m_Sound_MissionTakeCovor.IsPlaying)
        {
            int randnumber = RandGenerator.Next(0, 100);

            if (BotCoverState.coverPositionSaved && randnumber < 20)
            {
                // The cue's "Distance" is the nearest player's squared distance × 0.025. For
                // example, a player 400 units away gives 160000 × 0.025 = 4000.
                float momentum = GetClosestPlayerDistanceSqr(ref BotCoverState.savedCoverPosition) * 0.025f;

                m_Sound_MissionTakeCovor.Stop(AudioStopOptions.Immediate);
                m_Sound_MissionTakeCovor.Dispose();
                m_Sound_MissionTakeCovor = EndGameEngine.SoundBnk.GetCue(gBriefVO[gBriefVOCnt]);
                m_Sound_MissionTakeCovor.Play();
                m_Sound_MissionTakeCovor.SetVariable("Distance", momentum);

                gBriefVOCnt++;
                if (gBriefVOCnt > 4)
                {
                    gBriefVOCnt = 0;
                }
            }
            else if (BotCombatState.IsCoverMarked || CombatBotState.HasSavedExitPosition)
            {
                if (randnumber < 30)
                {
                    float momentum = GetClosestPlayerDistanceSqr(ref BotCombatState.CoverMarkedPosition) * 0.025f;

                    m_Sound_MissionTakeCovor.Stop(AudioStopOptions.Immediate);
                    m_Sound_MissionTakeCovor.Dispose();
                    m_Sound_MissionTakeCovor = EndGameEngine.SoundBnk.GetCue(gBriefVO[gBriefVOCnt]);
                    m_Sound_MissionTakeCovor.Play();
                    m_Sound_MissionTakeCovor.SetVariable("Distance", momentum);

                    gBriefVOCnt++;
                    if (gBriefVOCnt > 4)
                    {
                        gBriefVOCnt = 0;
                    }
                }
            }
        }
        // A new alert line follows the same rules as the cover line, driven by saved pop-out
        // positions and attack marks.
        if (!m_Sound_MissionRegroup.IsPlaying)
        {
            int randnumber = RandGenerator.Next(0, 100);

            if (BotCoverState.popoutPositionSaved && randnumber < 20)
            {
                float momentum = GetClosestPlayerDistanceSqr(ref BotCoverState.savedPopoutPosition) * 0.025f;

                m_Sound_MissionRegroup.Stop(AudioStopOptions.Immediate);
                m_Sound_MissionRegroup.Dispose();
                m_Sound_MissionRegroup = EndGameEngine.SoundBnk.GetCue(gBriefAlertVO[gBriefAlertCnt]);
                m_Sound_MissionRegroup.Play();
                m_Sound_MissionRegroup.SetVariable("Distance", momentum);

                gBriefAlertCnt++;
                if (gBriefAlertCnt > 5)
                {
                    gBriefAlertCnt = 0;
                }
            }
            else if (BotCombatState.IsAttackMarked || CombatBotState.HasSavedRetreatPosition)
            {
                if (randnumber < 30)
                {
                    float momentum = GetClosestPlayerDistanceSqr(ref BotCombatState.AttackMarkedPosition) * 0.025f;

                    m_Sound_MissionRegroup.Stop(AudioStopOptions.Immediate);
                    m_Sound_MissionRegroup.Dispose();
                    m_Sound_MissionRegroup = EndGameEngine.SoundBnk.GetCue(gBriefAlertVO[gBriefAlertCnt]);
                    m_Sound_MissionRegroup.Play();
                    m_Sound_MissionRegroup.SetVariable("Distance", momentum);

                    gBriefAlertCnt++;
                    if (gBriefAlertCnt > 5)
                    {
                        gBriefAlertCnt = 0;
                    }
                }
            }
        }

        // The bots updated earlier in this call set these flags. The chatter above reads them, and
        // clearing them here means every frame starts unmarked.
        BotCoverState.coverPositionSaved        = false;
        BotCoverState.popoutPositionSaved       = false;
        BotCombatState.IsCoverMarked            = false;
        BotCombatState.IsAttackMarked           = false;
        CombatBotState.HasSavedExitPosition     = false;
        CombatBotState.HasSavedRetreatPosition  = false;
    }

    //AIDraw
    public override void Draw(PlayerBase player, int playerIndex)
    {
        // Counter-clockwise culling is set before the boss ship and bots are drawn.
        EndGameEngine.GraphicMgr.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

        // While paused, every view is drawn with entry 0 of the per-player view data.
        if (LevelBaseMenu.IsPaused())
        {
            playerIndex = 0;
        }

        BossShip.Draw(LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value], playerIndex);

        ShipDraw(playerIndex, player.mDataQueue[playerIndex].view, player.mDataQueue[playerIndex].projection);

        // Bots are grouped by model and animation. The first live match in each group sets up the
        // model effect, and every match then draws with it. Only animations from MA5D_Idle up to,
        // but not including, MA5D_RangedMelee are visited.
        for (int ei = 0; ei < ZombieCharacter.ModelCount; ei++)
        {
            for (WeaponAnim anim = WeaponAnim.MA5D_Idle; anim < WeaponAnim.MA5D_RangedMelee; ++anim)
            {
                bool typesok = false;
                for (int i = 0; i < maxBots; i++)
                {
                    if (m_Bots[i].Health > 0)
                    {
                        if (m_Bots[i].ModelIndex == ei && m_Bots[i].CurrentAnimation == anim)
                        {
                            if (!typesok)
                            {
                                typesok = true;    
                                m_Bots[i].SetupModelEffect(player, playerIndex, ei);
                            }

                            // Bots are drawn cloaked during cover waves.
                            ZombieCharacter.CloakInCover = m_MissionTakeCovor;
                            m_Bots[i].Draw(player, playerIndex);
                        }
                    }
                }
            }
        }

        for (int i = 0; i < maxBots; i++)
        {
            // Ragdolls are drawn whatever the bot's health, so bodies stay visible after death.
            if (m_Bots[i].RagdollController.IsValid)
            {
                m_Bots[i].DrawRagdoll(playerIndex, player);
            }
        }

        for (int i = 0; i < maxBots; i++)
        {
            if (m_Bots[i].Health > 0)
            {
                // Weapons are drawn only for live bots.
                m_Bots[i].DrawWeapon(player, playerIndex);
            }
        }

        m_WeaponDrops.Draw(player, playerIndex);
        Turrets.Draw(player, playerIndex);       
    }

    //AIDrawAlpha
    public override void DrawAlpha(PlayerBase player, int playerIndex)
    {
        if (LevelBaseMenu.IsPaused())
        {
            playerIndex = 0;
        }

        // The ship's glow parts, weapon drops and turrets are drawn in the additive pass, after
        // the opaque Draw.
        ShipDrawAlpha(playerIndex, player.mDataQueue[playerIndex].view, player.mDataQueue[playerIndex].projection);

        m_WeaponDrops.DrawAlpha(player, playerIndex);
        Turrets.DrawAlpha(player, playerIndex);  
    }

    //AIDrawPostDistortion
    public override void DrawPostDistortion(PlayerBase player, int playerIndex)
    {
        if (LevelBaseMenu.IsPaused())
        {
            playerIndex = 0;
        }

        // Cloak distortion is drawn only during cover waves, and only for live bots.
        if (m_MissionTakeCovor)
        {
            for (int i = 0; i < maxBots; i++)
            {
                if (m_Bots[i].Health > 0)
                {
                    m_Bots[i].DrawCloak(player, playerIndex);
                }
            }
        }
    }

    //AIDrawPost
    public override void DrawPost(int playerIndex, PlayerBase player)
    {
        if (LevelBaseMenu.IsPaused())
        {
            playerIndex = 0;
        }

        // The intro screen is drawn first. While it is idle, nothing else below is drawn, and the
        // viewport has not yet been changed.
        WaveIntro.DrawPost(LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value], playerIndex);

        if (WaveIntro.State == GameMenuScreenCls.GMSCState.idle)
        {
            return;
        }

        //Reset Veiwport
        Viewport curViewport = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport;
        // The full-screen viewport is used for all overlays. The view's own viewport, saved here,
        // is put back at the end.
        EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = EndGameEngine.DefualtViewport;
        Viewport defViewport = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport;

        //Title safe postion
        if (CameraOverrideEnabled && GameOverTimer <= 0)
        {
            //Player press to start
            Vector2 PressStartPosition = Vector2.Zero;
            // The prompt is centred in the title-safe area and placed 32 pixels above its bottom.
            // The shadow is drawn 2 pixels down and right before the main text.
            PressStartPosition.X = defViewport.TitleSafeArea.Center.X;
            PressStartPosition.X -= Menu.defaultFont.MeasureString("Joystick Up/Down - Select Menu Entry").X * 0.5f;
            PressStartPosition.Y = defViewport.TitleSafeArea.Bottom - 32;

            //Draw Text
            Menu.spriteBatch.Begin();

            int measurestart = (int)(PressStartPosition.X + Menu.defaultFont.MeasureString("Joystick Down/Down - Select Menu Entry").X);

            Menu.spriteBatch.Draw(Menu.aButton, new Rectangle(measurestart, (int)(PressStartPosition.Y - 2), 28, 28), Color.White);
            m_4bGray.R = 92; m_4bGray.G = 46; m_4bGray.B = 22; m_4bGray.A = 255;
            Menu.spriteBatch.DrawString(Menu.defaultFont, "Joystick Up/Down - Select Menu Entry", PressStartPosition + new Vector2(2, 2), m_4bGray);
            m_4bGray.R = 218; m_4bGray.G = 184; m_4bGray.B = 139; m_4bGray.A = 255;
            Menu.spriteBatch.DrawString(Menu.defaultFont, "Joystick Up/Down - Select Menu Entry", PressStartPosition, m_4bGray);
            Menu.spriteBatch.End();
        }

        // During game over, a destroyed boss ship gives a black screen. Otherwise, the "MARINE
        // ACADEMY" title fades in and out.
        if (GameOverTimer > 0)
        {               
            if (Mothership.GetHealth() <= 0)
            {
                Menu.spriteBatch.Begin();
                Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, defViewport.Bounds, Color.Black);
                Menu.spriteBatch.End();
            }
            else
            {
                string sap = "MARINE ACADEMY";

                // The fade is min(5 − T, 1) while T is above 1, and T after that. For example, T =
                // 4.5 gives 0.5, T = 3 gives 1, and T = 0.5 gives 0.5. The title fades in over the
                // first second and out over the last.
                float beginDraw = 5 - GameOverTimer;
                beginDraw = ((beginDraw > 1) ? 1 : beginDraw);
                beginDraw = ((GameOverTimer > 1) ? beginDraw : GameOverTimer);

                m_4bGray.R = (byte)((beginDraw * 92f));
                m_4bGray.G = (byte)((beginDraw * 46f));
                m_4bGray.B = (byte)((beginDraw * 22f));
                m_4bGray.A = (byte)((beginDraw * 255f));

                // The text is drawn at scale 2, so subtracting one unscaled width and height from
                // the centre centres the doubled text.
                Vector2 fontsize = Menu.defaultFont.MeasureString(sap) * 0.5f * 2;
                fontsize.X = defViewport.TitleSafeArea.Center.X - fontsize.X;
                fontsize.Y = defViewport.TitleSafeArea.Center.Y - fontsize.Y;

                Menu.spriteBatch.Begin();
                Menu.spriteBatch.DrawString(Menu.defaultFont, sap, fontsize, m_4bGray,
                    0f, Vector2.Zero, 2f, SpriteEffects.None, 0);
                // The second draw is the bright face, 3 pixels up and left of the dark first draw.
                fontsize.X = fontsize.X - 3;
                fontsize.Y = fontsize.Y - 3;
                m_4bGray.R = (byte)((beginDraw * 218f));
                m_4bGray.G = (byte)((beginDraw * 184f));
                m_4bGray.B = (byte)((beginDraw * 139f));
                m_4bGray.A = (byte)((beginDraw * 255f));
                Menu.spriteBatch.DrawString(Menu.defaultFont, sap, fontsize, m_4bGray,
                    0f, Vector2.Zero, 2f, SpriteEffects.None, 0);
                Menu.spriteBatch.End();
            }
        }
        else
        {
            //Fade in from black when starting level
            if (m_StartTimer > -1f)
            {
                // The black overlay's alpha is 1 − |T|. At T = 1 it is clear, at T = 0 it is fully
                // black, and at T = −0.5 it is half black. The screen fades to black and back
                // around the moment the camera resets.
                float beginBlur = 1 - m_StartTimer;
                if (m_StartTimer < 0)
                {
                    beginBlur = 1 - (m_StartTimer * -1);
                }
           
                beginBlur = ((beginBlur > 1) ? 1 : beginBlur);
                beginBlur = ((beginBlur < 0) ? 0 : beginBlur);
                m_4bGray.R = 0;
                m_4bGray.G = 0;
                m_4bGray.B = 0;
                m_4bGray.A = (byte)((beginBlur * 255f));

                Menu.spriteBatch.Begin();
                Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, new Rectangle(0, 0, 1280, 720), m_4bGray);
                Menu.spriteBatch.End();
            }

            // The wave title shows while the start timer is between 0 and 5, and only after at
            // least one wave has started. Ordinary waves add the combat wave count after two
            // spaces.
            if (m_TimerWaveStart > 0 && m_TimerWaveStart < 5 && m_WaveNumber > 0)
            {
                string txt = m_WaveList[m_StartedWaveNumber].WaveTitle;

                if (!m_MissionTakeCovor && !IsBossWave)
                {
                    txt += "  " + m_CombatWaveNumber;
                }

                // Same fade shape as game over, run on the wave-start timer between 5 and 0. The
                // title is the started wave's, because StartWave has already moved on to the next
                // wave and may have wrapped it.
                float beginDraw = 5 - m_TimerWaveStart;
                beginDraw = ((beginDraw > 1) ? 1 : beginDraw);
                beginDraw = ((m_TimerWaveStart > 1) ? beginDraw : m_TimerWaveStart);

                m_4bGray.R = (byte)((beginDraw * 92f));
                m_4bGray.G = (byte)((beginDraw * 46f));
                m_4bGray.B = (byte)((beginDraw * 22f));
                m_4bGray.A = (byte)((beginDraw * 255f));

                Vector2 fontsize = Menu.defaultFont.MeasureString(txt) * 0.5f * 2;
                fontsize.X = defViewport.TitleSafeArea.Center.X - fontsize.X;
                fontsize.Y = defViewport.TitleSafeArea.Center.Y - fontsize.Y;

                Menu.spriteBatch.Begin();
                Menu.spriteBatch.DrawString(Menu.defaultFont, txt, fontsize, m_4bGray,
                    0f, Vector2.Zero, 2f, SpriteEffects.None, 0);
                fontsize.X = fontsize.X - 3;
                fontsize.Y = fontsize.Y - 3;
                m_4bGray.R = (byte)((beginDraw * 218f));
                m_4bGray.G = (byte)((beginDraw * 184f));
                m_4bGray.B = (byte)((beginDraw * 139f));
                m_4bGray.A = (byte)((beginDraw * 255f));
                Menu.spriteBatch.DrawString(Menu.defaultFont, txt, fontsize, m_4bGray,
                    0f, Vector2.Zero, 2f, SpriteEffects.None, 0);
                Menu.spriteBatch.End();
            }
            else if (m_WaveTimer > 2f && m_WaveTimer < 6)
            {
                string txt = "COMBAT SIMULATION COMPLETE";
                // The banner fades out over its last second. For example, at 5.5 seconds it is at
                // 0.5. It starts at full strength because 6 − 2 is above 1.
                float beginDraw = (6f - m_WaveTimer) > 1f ? 1f : (6f - m_WaveTimer);
                beginDraw = (beginDraw > 1) ? 1 : beginDraw;

                m_4bGray.R = (byte)((beginDraw * 92f));
                m_4bGray.G = (byte)((beginDraw * 46f));
                m_4bGray.B = (byte)((beginDraw * 22f));
                m_4bGray.A = (byte)((beginDraw * 255f));

                Vector2 fontsize = Menu.defaultFont.MeasureString(txt) * 0.5f * 2;
                // Only X is centred for the doubled text. Y sits at the title-safe centre.
                fontsize.X = defViewport.TitleSafeArea.Center.X - Menu.defaultFont.MeasureString(txt).X * 0.5f * 2;
                fontsize.Y = defViewport.TitleSafeArea.Center.Y;

                Menu.spriteBatch.Begin();
                Menu.spriteBatch.DrawString(Menu.defaultFont, txt, fontsize, m_4bGray,
                    0f, Vector2.Zero, 2f, SpriteEffects.None, 0);
                fontsize.X = fontsize.X - 3;
                fontsize.Y = fontsize.Y - 3;
                m_4bGray.R = (byte)((beginDraw * 218f));
                m_4bGray.G = (byte)((beginDraw * 184f));
                m_4bGray.B = (byte)((beginDraw * 139f));
                m_4bGray.A = (byte)((beginDraw * 255f));
                Menu.spriteBatch.DrawString(Menu.defaultFont, txt, fontsize, m_4bGray,
                    0f, Vector2.Zero, 2f, SpriteEffects.None, 0);
                Menu.spriteBatch.End();
            }

            // Hit indicators rotate a 512×512 texture about its centre, drawn at the middle of a
            // 1280×720 screen.
            Vector2 origin = new Vector2(256f, 256f);
            Rectangle rect = new Rectangle(640, 360, 512, 512);

            Rectangle srect = new Rectangle(0, 0, 512, 512);

            Menu.spriteBatch.Begin();

            for (int i = 0; i < 16; i++)
            {
                if (AIStateMachine.HitIndicatorArray[i].AlphaTimer > 0)
                {
                    float beginDraw = AIStateMachine.HitIndicatorArray[i].AlphaTimer;
                    // Each indicator fades by 0.05 per DrawPost call, so one that starts at 1
                    // disappears after 20 calls. All four color channels are scaled by the same
                    // amount.
                    AIStateMachine.HitIndicatorArray[i].AlphaTimer -= 0.05f;

                    Color c = Color.LightGray;
                    c.A = (byte)((float)c.A * beginDraw);
                    c.R = (byte)((float)c.R * beginDraw);
                    c.G = (byte)((float)c.G * beginDraw);
                    c.B = (byte)((float)c.B * beginDraw);

                    Menu.spriteBatch.Draw(m_HitIndicator, rect, new Rectangle?(srect),
                        c, AIStateMachine.HitIndicatorArray[i].DirectionAngle, origin, SpriteEffects.None, 0);
                }
            }

            Menu.spriteBatch.End();

            for (int f = 0; f < 4; f++)
            {
                //Draw lives left for each player
                if (LevelBaseMenu.Players[f].IsValid)
                {
                    m_WeaponDrops.DrawPost(LevelBaseMenu.Players[f], playerIndex);

                    Rectangle rectFill = new Rectangle(LevelBaseMenu.Players[f].vpViewPort.TitleSafeArea.Left,
                        LevelBaseMenu.Players[f].vpViewPort.TitleSafeArea.Top, 32, 64);

                    if (!LevelBaseMenu.Players[f].OverrideCamera)
                    {
                        Menu.spriteBatch.Begin();
                        // Markers are counted from 1, so a player with 4 lives sees 3 markers,
                        // each 32 pixels to the right of the last. No markers are drawn while that
                        // player's camera is overridden.
                        for (int i2 = 1; i2 < ((PlayerBaseState)LevelBaseMenu.Players[f]).NumberLives; i2++)
                        {
                            Menu.spriteBatch.Draw(m_PlayerLifeMarker, rectFill, Color.White);
                            rectFill.X = rectFill.X + 32;
                        }
                        Menu.spriteBatch.End();
                    }
                }
            }

            for (int f = 0; f < 4; f++)
            {
                if (LevelBaseMenu.Players[f].IsValid)
                {
                    Turrets.DrawPost(LevelBaseMenu.Players[f], playerIndex);
                    BossShip.DrawPost(LevelBaseMenu.Players[f], playerIndex);
                }
            }

            // The heart and reticle are drawn only when neither the intro camera nor the
            // controlling player's camera override is active.
            if (!CameraOverrideEnabled && !LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera)
            {
                Vector4 eff = Vector4.Zero;
                // Health × 0.005 goes to the shader. For example, 100 health gives 0.5.
                eff.X = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Health * 0.005f;

                //Heart glown on/off
                if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Health < 25)
                {
                    // Below 25 health, eff.Z stays 0 for roughly the first 0.15 of each 0.3 cycle
                    // and is 1 for the rest, about five calls off and five on. Above 25 it is
                    // always 1.
                    m_HeartBlinkTimer += 0.033f;
                    if (m_HeartBlinkTimer > 0.3f)
                    {
                        m_HeartBlinkTimer = 0;
                        eff.Z = 0;
                    }
                    else if (m_HeartBlinkTimer > 0.15f)
                    {
                        eff.Z = 1f;
                    }

                    eff.Y = 1;
                }
                else
                {
                    eff.Z = 1f;
                    eff.Y = 0;
                }

                eff.W = 0;
                EndGameEngine.MaterialParams.uvDisplacement.SetValue(eff);

                //Draw Heart
                Vector3 trans = Vector3.Zero;

                trans.X = 0.595f;
                trans.Y = -0.65f;
                trans.Z = 0f;

                // The heart quad is scaled and moved in screen space toward the lower right, and
                // pass 2 of the UI technique draws it as a two-triangle strip.
                Matrix heartMatrix = Matrix.CreateScale(0.2f, 0.08888f, 1);
                heartMatrix.Translation = trans;

                Effect eff5   = EndGameEngine.MaterialEffect;
                GraphicsDevice g2 = eff5.GraphicsDevice;
                g2.BlendState = BlendState.AlphaBlend;
                g2.SetVertexBuffer(LevelBaseMenu.postVertexBuffer);
                eff5.CurrentTechnique = EndGameEngine.MaterialParams.T_UI;

                //Draw health
                EndGameEngine.MaterialParams.matWorld.SetValue(heartMatrix);
                EndGameEngine.MaterialParams.Texture4.SetValue(m_ViewIndictorTex);
                eff5.CurrentTechnique.Passes[2].Apply();
                g2.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

                // The reticle shows only when the player is not sighting, not kneeling, and not
                // running a drone. Grenade mode and the plasma launcher use the grenade reticle
                // instead of the normal one.
                if (!player.Sighted && player.Stance != PlayerStance.Kneeling && !DroneSupport.AnyDroneActive)
                {
                    if (player.fpsWeapon.CurrentWeapon.NaderToggled || player.fpsWeapon.CurrentWeapon.WepType == WeaponType.PlasmaLauncher)
                    {
                        Menu.spriteBatch.Begin();
                        m_NadeReticleRect.X = 590;
                        m_NadeReticleRect.Y = 305;
                        m_NadeReticleRect.Width = 100;
                        m_NadeReticleRect.Height = 200;
                        Menu.spriteBatch.Draw(PlayerBase.NadeReticleUI,
                            m_NadeReticleRect, Color.White);
                        Menu.spriteBatch.End();
                    }
                    else
                    {
                        if (!DroneSupport.AnyDroneActive)
                        {
                            player.DrawReticle(player.vpViewPort.AspectRatio, player);
                        }
                    }
                }

                // Opaque blending is put back after the alpha-blended heart and reticle.
                g2.BlendState = BlendState.Opaque;
            }
        }

        EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = curViewport;
    }

    //OwnerRayCast
    public override bool OwnerRayCast(int player, ref Vector3 Start, ref Vector3 Direction, WeaponClass weap, float distance)
    {
        // Boss waves send the ray to the turrets. While the reload timer is negative, a ray
        // through the 500-unit ship sphere sets a 0.4-second hit timer and takes 2 from
        // m_StoredTimer. Bots are not tested.
        if (IsBossWave)
        {
            Turrets.RayCast(player, ref Start, ref Direction, weap, distance);

            if (m_ShipReloadTimer < 0)
            {
                Ray ray = new Ray(Start, Direction);
                System.Nullable<float> curDistance = ray.Intersects(new BoundingSphere(m_ShipHitSpherePos, 500));
                if (curDistance.HasValue)
                {                        
                    m_ShipHitTimer = 0.4f;
                    m_StoredTimer -= 2;
                }
            }

            return false;
        }

        // loop through all bots and check for input
        int BotID         = 0;
        int botGetHit     = 0;
        // Without a positive range the search is unlimited (1e10). Otherwise the squared range
        // caps which hits count.
        float minDistance = 1e10f;

        float gGetProj = 1f;

        // Sniper shots pass a projection factor of 2 to ShotDamage instead of 1.
        if (weap.WepType == WeaponType.SniperRifle)
        {
            gGetProj = 2;
        }

        if (distance > 0)
        {
            minDistance = distance * distance;
        }

        for (int index = 0; index < maxBots; ++index)
        {
            // Only live bots whose slot flag for this player is set are tested.
            if (m_Bots[index].Health > 0 && m_Bots[index].SlotFlags[player])
            {
                m_TempVec3  = m_Bots[index].Position - Start;
                m_TempVec3.Normalize();
                // A bot must be within about 45 degrees of the shot direction (cosine 0.707)
                // before the costlier ShotDamage test runs.
                if (Vector3.Dot(m_TempVec3, Direction) > 0.707f)
                {
                    int num = m_Bots[index].ShotDamage(player, ref Start, ref Direction, gGetProj);
                    if (num > 0)
                    {
                        // Every candidate is ranked by ZombieCharacter.HitPosition, a shared
                        // static, not by the bot's own position.
                        float tDis = (Start - ZombieCharacter.HitPosition).LengthSquared();
                        if (tDis < minDistance)
                        {
                            minDistance = tDis;
                            BotID    = index;
                            botGetHit = num;
                        }
                    }
                }
            }
        }

        //Process Damage
        if (botGetHit > 0)
        {
            // Grenade hits add a flat 100 damage.
            if (weap.WepType == WeaponType.Grenade)
            {
                botGetHit = botGetHit + 100;
            }

            // Sniper hits beyond 1000 units lose damage by 1 − d²/3400². For example, at 2000
            // units 50 becomes 32, and past 3400 it becomes 0. Closer hits add 100.
            if (weap.WepType == WeaponType.SniperRifle)
            {
                if (minDistance > 1000 * 1000)
                {
                    minDistance = minDistance / (3400 * 3400);
                    minDistance = (minDistance < 1 ? 1 - minDistance : 0);
                    botGetHit   = (int)(botGetHit * minDistance);
                }
                else
                {
                    botGetHit = botGetHit + 100;
                }
            }

            // Cloaked bots in cover waves take no damage from shots, though the hit effect still
            // plays.
            if (m_MissionTakeCovor && m_Bots[BotID].foutValue > 0.1f)
            {
                botGetHit = 0;
            }

            Vector3 hitNormal = Vector3.UnitY;
            Vector3 hitPos    = ZombieCharacter.HitPosition;
            particles.SpawnBulletHitMutant(ref hitPos, ref hitNormal);

            m_Bots[BotID].Health = m_Bots[BotID].Health - botGetHit;

            // A kill goes through MissionKill for the death and voice lines.
            if (m_Bots[BotID].Health <= 0)
            {
                MissionKill(m_Bots[BotID]);
                PlayerBase pa = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value];
                // When the killing shot came with an active aim-assist lock, every bot holds fire.
                // With TryPullTrigger's timers, the reaction delay is over after 1 second but the
                // trigger stays blocked for 2.
                if (pa.AimAssist && ((PlayerBaseState)pa).AimAssistTarget != null && ((PlayerBaseState)pa).AimAssistTimer > 0.0f)
                {
                    for (int i2 = 0; i2 < maxBots; ++i2)
                    {
                        m_Bots[i2].FireResponseTimer = -1f;
                        m_Bots[i2].PullTriggerTimer = 2f;
                    }
                }
            }
        }

        //Return false to continue with visual effects
        return false;
    }

    //OwnerGrenadeExplode
    public override void OwnerGrenadeExplode(int playerIndex, ref Vector3 detonatePos)
    {
        // Boss waves hand the explosion to the turrets and skip the bots. The player blast below
        // runs for both wave types.
        if (IsBossWave)
        {
            Turrets.GrenadeExplode(playerIndex, ref detonatePos);
        }

        if (!IsBossWave)
        {
            for (int i2 = 0; i2 < maxBots; ++i2)
            {
                if (m_Bots[i2].Health > 0)
                {
                    m_ExplodeDir = m_Bots[i2].Position - detonatePos;
                    // Live bots within 500 units of the blast die outright. A cloaked bot in a
                    // cover wave must be within √25000, about 158 units.
                    float radius = 500 * 500;

                    float val = m_ExplodeDir.LengthSquared();

                    //Bots in cover only die close to the blast
                    if (m_MissionTakeCovor && m_Bots[i2].foutValue > 0.1f)
                    {
                        radius = radius * 0.1f;
                    }

                    if (val < radius)
                    {
                        float tempsqrt = 1 - (val / radius);
                        m_ExplodeDir.Y += 120;
                        m_ExplodeDir.Normalize();
                        m_ExplodeDir = m_ExplodeDir * tempsqrt;

                        // Health is set to 0 rather than reduced, so blast damage does not depend
                        // on the bot's remaining health.
                        m_Bots[i2].Health = 0;
                        MissionKill(m_Bots[i2]);
                    }
                }
            }
        }

        //Do player as well
        if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Health > 0)
        {
            m_ExplodeDir = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition - detonatePos;

            float val = m_ExplodeDir.LengthSquared();
            // The controlling player takes up to 50 damage within 700 units, scaled by 1 −
            // d²/700². For example, at 350 units that is 0.75 × 50 = 37.5.
            if (val < 700 * 700)
            {
                float tempsqrt = 1 - (val / (700 * 700));
                LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Health -= tempsqrt * 50f;

                // Death is processed only when health goes below zero. Ending at exactly 0 does
                // not trigger it here.
                if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Health < 0)
                {
                    Vector3 position = Vector3.UnitY;
                    LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].ProcessDeath(DamegePacketType.Explosion, 
                        ref position);
                }
            }
        }
    }

    //OwnerPlayerAttackSword
    public override bool OwnerPlayerAttackSword(int playerIndex, ref Vector3 swordPos, ref Vector3 swordDir)
    {
        // Boss waves also pass the swing to the turrets, and the bot search below still runs.
        if (IsBossWave)
        {
            Turrets.PlayerAttackSword(playerIndex, ref swordPos, ref swordDir);
        }

        bool retVal = false;
        m_SwordTarget = null;
        float distance  = float.MaxValue;
      
        //Find closest bot to player and within 300
        for (int i = 0; i < maxBots; ++i)
        {                
            // Among live bots, the nearest one within 300 units and in front of the swing
            // direction is the target.
            if (m_Bots[i].Health > 0)
            {                    
                m_ExplodeDir = m_Bots[i].Position - swordPos;
                float val = m_ExplodeDir.LengthSquared();

                //Make sure the player is facing the bot
                if (val < 300 * 300 && val < distance && Vector3.Dot(m_ExplodeDir, swordDir) > 0)
                {
                    m_ExplodeDir.Normalize();
                    distance = val;
                    m_SwordTarget = m_Bots[i];
                }
            }
        }

        //Process that bot
        if (m_SwordTarget != null)
        {
            retVal = true;
            AIStateMachine.SetAttackPlayerEnable(true);

            // Cloaked bots in cover waves take 40 damage per swing instead of 180.
            if (m_MissionTakeCovor && m_SwordTarget.foutValue > 0.1f)
            {
                m_SwordTarget.Health -= 40;
            }
            else
            {
                m_SwordTarget.Health -= 180;
            }

            // Health is clamped to 0 before the kill runs.
            if (m_SwordTarget.Health <= 0)
            {
                m_SwordTarget.Health = 0;
                MissionKill(m_SwordTarget);
            }
        }

        return retVal;
    }

    //OwnerGetAimAssistVector
    public override BaseData OwnerGetAimAssistVector(int playerIndex, PlayerBase player, ref Vector3 targetDirection)
    {
        int botIndex = -1;
        float distance = float.MaxValue;
        float dotProd   = -1f;

        //Get the bot closest to the player's aim
        for (int i = 0; i < maxBots; ++i)
        {
            if (m_Bots[i].Health > 0)
            {
                // The aim point is raised 110 units above a bot's position, or 60 while it plays
                // the dying-back animation.
                m_TempVec3 = m_Bots[i].Position - player.vecPosition;

                //Raise target
                if (m_Bots[i].CurrentAnimation != WeaponAnim.MA5D_DyingBack)
                {
                    m_TempVec3.Y += 110;
                }
                else
                {
                    m_TempVec3.Y += 60;
                }

                float val = m_TempVec3.LengthSquared();
                m_TempVec3.Normalize();

                float d = Vector3.Dot(m_TempVec3, player.vecDirection);
                // The bot nearest the player's view direction wins, and its squared distance and
                // unit direction are kept.
                if (d > dotProd)
                {
                    botIndex = i;
                    dotProd = d;
                    distance = val;
                    targetDirection = m_TempVec3;
                }
            }
        }

        //Add a bit of aim assist if there is a bot in range
        if (dotProd > (0.975f))
        {
            //close up bias
            distance = distance / (50 * 50 * 10000); // 0 to 1
            // Farther bots need a tighter aim. For example, a bot 2500 units away gives
            // 6,250,000/25,000,000 = 0.25, and 0.25 × 0.025 = 0.00625, so the dot must exceed
            // 0.98125. From 5000 units on, the threshold reaches 1 and no bot qualifies.
            distance = ((distance < 1) ? distance : 1) * (0.025f);

            if (dotProd > (0.975f + distance))
            {
                return m_Bots[botIndex];
            }
        }

        return null; 
    }

    //AIPlayerDeath
    public override void OwnerPlayerDeath(PlayerBase player)
    {
        // Turrets are told about every player death. Game over starts only when the dying player
        // has no lives left.
        Turrets.PlayerDeath(player);

        if (((PlayerBaseState)player).NumberLives == 0)
        {
            //When you die load the game menu
            ResetWave();
            // These are set after ResetWave, which would otherwise overwrite GameOverTimer with
            // −1.
            GameOverTimer = 5f;
            GameOverPending = true;
        }
    }

    //Missionkill - what to do when a bot is killed
    void MissionKill(ZombieCharacter Bot)
    {
        // The bot's own death handling runs before any voice line.
        Bot.KillZombie();

        float momentum = GetClosestPlayerDistanceSqr(ref Bot.Position) * 0.025f;

        // A kill line plays only if the previous one has finished, and the line index cycles
        // through the five success cues. The win sound below restarts on every kill.
        if (!m_Sound_MissionKill.IsPlaying)
        {
            m_Sound_MissionKill.Stop(AudioStopOptions.Immediate);
            m_Sound_MissionKill.Dispose();

            m_Sound_MissionKill = EndGameEngine.SoundBnk.GetCue(gBriefSuccessVO[gBriefSuccessCnt]);
            m_Sound_MissionKill.Play();
            m_Sound_MissionKill.SetVariable("Distance", momentum);

            gBriefSuccessCnt++;
            if (gBriefSuccessCnt > 4)
            {
                gBriefSuccessCnt = 0;
            }
        }

        m_Sound_MissionWin.Stop(AudioStopOptions.Immediate);
        m_Sound_MissionWin.Dispose();
        m_Sound_MissionWin = EndGameEngine.SoundBnk.GetCue("ui_wavecomplete01");
        m_Sound_MissionWin.Play();
        m_Sound_MissionWin.SetVariable("Distance", momentum);
    }

    //Closest squared distance from any player to a position
    float GetClosestPlayerDistanceSqr(ref Vector3 poss)
    {
        // Returns float.MaxValue when no player slot is valid. It also stores the result in
        // AIBase.ClosestBotDistanceSqr as a side effect.
        float gDistance = float.MaxValue;

        for (int i = 0; i < 4; ++i)
        {
            if (LevelBaseMenu.Players[i].IsValid)
            {
                float hh = (LevelBaseMenu.Players[i].vecPosition - poss).LengthSquared();
                if (hh < gDistance)
                {
                    gDistance = hh;
                }
            }
        }

        AIBase.ClosestBotDistanceSqr = gDistance;

        return gDistance;
    }

    //Control Camera
    public override Matrix OwnerOverrideCamera(int playerIndex, PlayerBase player)
    {
        // Returns identity, meaning no override, while the intro screen is idle.
        if (WaveIntro.State == GameMenuScreenCls.GMSCState.idle)
        {
            return Matrix.Identity;
        }

        // While the intro camera runs, and after a wave has spawned, the first player found with
        // an overridden camera can press Right to end the intro for everyone. Any other input
        // leaves it running.
        if (CameraOverrideEnabled && GameOverTimer <= 0f && AIBase.WaveSpawned)
        {
            for (int i = 0; i < 4; ++i)
            {
                if (LevelBaseMenu.Players[i].OverrideCamera)
                {
                    if (LevelBaseMenu.InputUpdate.menuInput != MenuInput.Right)
                    {
                        break;
                    }

                    CameraOverrideEnabled = false;

                    m_TakeCovorTimerReset = false;
                    m_TakeCoverTimer   = 0;

                    for (int c = 0; c < 4; ++c)
                    {
                        LevelBaseMenu.Players[c].OverrideCamera = false;
                    }

                    break;
                }
            }
        }

        // Camera overrides are tried in priority order: intro, weapon pickup, destroyed boss, boss
        // follow. Identity is returned when none applies.
        if (CameraOverrideEnabled)
        {
            return IntroCamera();
        }

        if (m_WeaponPickupCamera)
        {
            return WeaponPickupCamera();
        }

        if (Mothership.GetHealth() <= 0)
        {
            // Once the boss ship is destroyed, the camera sits 520 units above the origin and
            // looks at the ship.
            AIBase.camOverridePos = Vector3.Zero;
            AIBase.camOverridePos.Y = 520;

            AIBase.camOverrideDir = Mothership.shipPosition - AIBase.camOverridePos;
            AIBase.camOverrideDir.Normalize();

            return Matrix.CreateLookAt(AIBase.camOverridePos, Mothership.shipPosition, Vector3.UnitY);
        }

        // While following the boss ship, the first second turns the player toward ±Z on the ship's
        // side. Each later second up to 6 tracks missiles 0 to 3, and after that the ship itself.
        if (Turrets.CanFollowShip() && Mothership.phaseTimer > 1f)
        {
            Vector3 ghost;

            if (Mothership.phaseTimer < 2f)
            {
                ghost = Vector3.UnitZ;

                if (Mothership.shipPosition.Z < 0)
                {
                    ghost = ghost * -1;
                }

                Turrets.TurnPlayerTo(ghost, player, playerIndex);
            }

            Vector3 dragPostion = Mothership.shipPosition;

            if (Mothership.phaseTimer < 3f)
            {
                Mothership.GetMissilePosition(0, ref dragPostion);
            }
            else if (Mothership.phaseTimer < 4f)
            {
                Mothership.GetMissilePosition(1, ref dragPostion);
            }
            else if (Mothership.phaseTimer < 5f)
            {
                Mothership.GetMissilePosition(2, ref dragPostion);
            }
            else if (Mothership.phaseTimer < 6f)
            {
                Mothership.GetMissilePosition(3, ref dragPostion);
            }

            //raised camera position
            Vector3 adjust = Vector3.Zero;
            adjust.Y = 400;

            //Jump straight to far away targets, otherwise follow smoothly
            if ((m_PostreamPos - dragPostion).LengthSquared() > (3000 * 3000))
            {
                // Targets more than 3000 units from the current look point are jumped to. Nearer
                // ones are followed with a 2.5% blend per call.
                m_PostreamPos = dragPostion; //Skip
            }
            else
            {
                m_PostreamPos   = Vector3.Lerp(m_PostreamPos, dragPostion, 0.025f);
            }

            // The camera sits 400 units above the origin and looks along the direction to the
            // smoothed point, 1000 units out, plus m_DemoCamadj.
            dragPostion  = (m_PostreamPos - adjust);
            dragPostion.Normalize();

            AIBase.camOverridePos   = adjust;
            AIBase.camOverrideDir   = dragPostion;

            dragPostion            = adjust + (dragPostion *  (1000)) + m_DemoCamadj;

            return Matrix.CreateLookAt(adjust, dragPostion,Vector3.UnitY);
        }

        return Matrix.Identity;
    }

    /// <summary>
    /// Frames a dropped weapon for about 8 seconds of 0.03333 steps, roughly 240 calls. It then
    /// clears the pickup flag and releases every player's camera.
    /// </summary>
    Matrix WeaponPickupCamera()
    {
        // The first call after a drop places the camera 150 units above and 200 units to the side
        // of the drop. The glide target lies 300 units farther out on the same side.
        if (!m_PickupCameraReset)
        {
            m_PickupCameraReset = true;
            m_PickupCameraTimer = 0;
            m_PostreamPos = m_ReachDir;

            if (m_ReachDir.Z > 0)
            {
                AIBase.camOverridePos = m_ReachDir;
                AIBase.camOverridePos.Y = AIBase.camOverridePos.Y + 150;
                AIBase.camOverridePos.Z = AIBase.camOverridePos.Z - 200;
                m_CamCulerDir         = AIBase.camOverridePos;
                m_CamCulerDir.Z       = m_CamCulerDir.Z - 300;
            }
            else
            {
                AIBase.camOverridePos = m_ReachDir;
                AIBase.camOverridePos.Y = AIBase.camOverridePos.Y + 150;
                AIBase.camOverridePos.Z = AIBase.camOverridePos.Z + 200;
                m_CamCulerDir         = AIBase.camOverridePos;
                m_CamCulerDir.Y       = m_CamCulerDir.Y + 100;
                m_CamCulerDir.Z       = m_CamCulerDir.Z + 300;
            }                          
        }

        m_PickupCameraTimer += 0.03333f;
        if (m_PickupCameraTimer < 8)
        {
            // The camera eases 5% per call toward its glide target, while the look point rises
            // toward 50 units above the drop.
            AIBase.camOverridePos = Vector3.SmoothStep(AIBase.camOverridePos, m_CamCulerDir, 0.05f);
            m_PostreamPos.Y = MathHelper.Lerp(m_PostreamPos.Y, m_ReachDir.Y + 50, 0.05f);

            AIBase.camOverrideDir = m_PostreamPos - AIBase.camOverridePos;
            AIBase.camOverrideDir.Normalize();

            // The up vector is rebuilt from two cross products, so it stays perpendicular to the
            // view direction.
            m_TakeCoverRot = Vector3.Cross(AIBase.camOverrideDir, Vector3.Up);
            m_CamCullerRot = Vector3.Cross(m_TakeCoverRot, AIBase.camOverrideDir);
        }
        else
        {
            // Once finished, the pickup flags are cleared, so the next drop sets up the camera
            // again.
            m_WeaponPickupCamera  = false;
            m_PickupCameraReset = false;

            for (int i = 0; i < 4; i++)
            {
                LevelBaseMenu.Players[i].OverrideCamera = false;
            }
        }

        return Matrix.CreateLookAt(AIBase.camOverridePos, AIBase.camOverridePos + (AIBase.camOverrideDir  * 1000f), m_CamCullerRot);
    }

    /// <summary>
    /// Plays the ship intro in phases. It waits for the ship to launch, tracks it inbound, zooms
    /// toward the spawn point while the ship hovers, then pulls out over 12 timed seconds before
    /// handing the camera back.
    /// </summary>
    Matrix IntroCamera()
    {
        if (!m_TakeCovorTimerReset)
        {
            // Until a ship is flying, the camera keeps its last position and direction.
            if (!m_ShipMove)
            {                 
                return Matrix.CreateLookAt(AIBase.camOverridePos, AIBase.camOverridePos + (AIBase.camOverrideDir * 1000f), m_CamCullerRot);
            }

            m_TakeCovorTimerReset      = true;
            m_TakeCovorPlay            = false;
            // Setup puts the camera 300 units high, 1680 units from the spawn point in X and 256
            // in Z, both toward the origin. For example, a spawn at (3000, y, −2000) gives a
            // camera at X 1320 and Z −1744, easing toward X 2020, Y 100 and Z −1944.
            m_CamZoomDesPos.Y          = 100;
            AIBase.camOverridePos.Y    = 300;

            //Pan too offscreen
            if (m_SpawnPoint.Z > 0)
            {
                AIBase.camOverridePos.Z = m_SpawnPoint.Z - 256;
                m_CamZoomDesPos.Z = AIBase.camOverridePos.Z + 200;
            }
            else
            {
                AIBase.camOverridePos.Z = m_SpawnPoint.Z + 256;
                m_CamZoomDesPos.Z = AIBase.camOverridePos.Z - 200;
            }

            if (m_SpawnPoint.X > 0)
            {
                AIBase.camOverridePos.X = m_SpawnPoint.X - 1680;
                m_CamZoomDesPos.X = AIBase.camOverridePos.X + 700;
            }
            else
            {
                AIBase.camOverridePos.X = m_SpawnPoint.X + 1680;
                m_CamZoomDesPos.X = AIBase.camOverridePos.X - 700;
            }

            m_PostreamPos = m_ShipPosition;
            AIBase.camOverrideDir = m_PostreamPos - AIBase.camOverridePos;
            // The zoom divisor is 2500 while the intro tracks the ship, and 7000 once it hovers.
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].zoomCamdivisor = 2500;
        }

        // While the ship hovers, the look point drifts 10% per call toward the spawn point and the
        // camera eases toward its zoom target.
        if (m_TransporterLoopStop)
        {
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].zoomCamdivisor = 7000;
            m_PostreamPos = Vector3.Lerp(m_PostreamPos, m_SpawnPoint, 0.1f);
            AIBase.camOverridePos = Vector3.SmoothStep(AIBase.camOverridePos, m_CamZoomDesPos, 0.05f);
            AIBase.camOverrideDir = m_PostreamPos - AIBase.camOverridePos;
        }
        else if (m_TakeCovorPlay)
        {
            //Smooth pull out
            if (m_TakeCoverTimer < 5) //Pre wait
            {
                // For the first 5 timed seconds after the drop, the camera keeps watching the
                // spawn point.
                m_TakeCoverTimer += 0.03333f;
                m_PostreamPos = Vector3.Lerp(m_PostreamPos, m_SpawnPoint, 0.05f);
            }
            else if (m_TakeCoverTimer < 12) //after wait
            {
                // From 5 to 12 seconds, the look point moves to 800 units along Z on the camera's
                // side, which turns the view outward.
                m_TakeCoverTimer += 0.03333f;
                m_PostreamPos.X = 0;
                m_PostreamPos.Y = 0;

                if (AIBase.camOverridePos.Z > 0)
                {
                    m_PostreamPos.Z = 800;
                }
                else
                {
                    m_PostreamPos.Z = -800;
                }
            }
            else
            {
                // After 12 seconds, the intro ends and every player's camera is released.
                CameraOverrideEnabled     = false;
                m_TakeCoverTimer          = 0;
                m_TakeCovorTimerReset     = false;

                for (int i = 0; i < 4; i++)
                {
                    LevelBaseMenu.Players[i].OverrideCamera = false;
                }
            }

            AIBase.camOverridePos = Vector3.SmoothStep(AIBase.camOverridePos, m_CamZoomDesPos, 0.05f);
            AIBase.camOverrideDir = m_PostreamPos - AIBase.camOverridePos;
        }
        else
        {
            // Before the drop, the look point chases the ship with a 50% blend per call.
            m_PostreamPos = Vector3.Lerp(m_PostreamPos, m_ShipPosition, 0.5f);
            AIBase.camOverrideDir = m_PostreamPos - AIBase.camOverridePos;
        }

        // The direction is normalized before the up vector is built from cross products.
        AIBase.camOverrideDir.Normalize();
        m_TakeCoverRot = Vector3.Cross(AIBase.camOverrideDir, Vector3.Up);
        m_CamCullerRot = Vector3.Cross(m_TakeCoverRot, AIBase.camOverrideDir);

        // m_DemoCamadj, passed by ref here, is added to the look target in the final view, except
        // while paused.
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].CameraOverRideZoom(ref AIBase.camOverridePos,
            ref m_PostreamPos, ref m_DemoCamadj);

        if (LevelBaseMenu.IsPaused())
        {
            return Matrix.CreateLookAt(AIBase.camOverridePos, AIBase.camOverridePos + (AIBase.camOverrideDir * 1000f), m_CamCullerRot);
        }

        return Matrix.CreateLookAt(AIBase.camOverridePos, AIBase.camOverridePos + (AIBase.camOverrideDir * 1000f) + m_DemoCamadj, m_CamCullerRot);
    }
}
