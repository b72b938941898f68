/*
 * Runs an outdoor level mode in several stages: a one-time content load, then update and physics
 * threads, then a deferred renderer. The renderer draws geometry into G-buffer targets and lights
 * them with one full-screen directional pass per player. It then adds objects, point lights,
 * particles, bloom and UI. MakeActive starts the load thread while LoadState is LevelLoading, and
 * LoadContent sets LevelReady only at its end; that state gates ragdoll physics and wave resets.
 * Updates write into a queue index, while RenderFrame reads DataQueueRender and flips it between 0
 * and 1. The game mode picks the logic and draw branch, and only the waves mode does work here,
 * through the shared static waveController.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using DataContent;


using IxdaTra;
using RenderPass = IxdaTra.PlayerBase.RenderPass;

/// <summary>
/// Outside level game mode: loading, update threads and deferred rendering of the level.
/// </summary>
public sealed class OutsideLevelMenu : LevelBaseMenu
{
    // draw deffered lights per player
    bool lightSetup = true;

    /// <summary>
    /// Forwards the menu index to the base class and does nothing else; all level setup happens
    /// later in LoadContent.
    /// </summary>
    public OutsideLevelMenu(GameMenus index)
        : base(index)
    {

    }


    // map instance
    static public ZombieWaveController waveController = new ZombieWaveController();


    // depth offset for occluders
    private static Vector4 occluderOffset = new Vector4(60000, 60000, 60000, 60000);
    /// <summary>
    /// Scratch array shared by both lighting passes, refilled each pass with four rays from the eye
    /// to the far-plane corners. Only corners 4 to 7 of the frustum are copied, so four entries are
    /// enough.
    /// </summary>
    Vector3[] frustumCorners = new Vector3[4];
    /// <summary>
    /// Filled per player in DrawDeferredScene as the sun colours scaled by video brightness, then
    /// sent to the directional light shader.
    /// </summary>
    Vector4 directionalLightColor; Vector4 ambientLightColor;
    /// <summary>
    /// updates the load screen
    /// </summary>
    public void UpdateLoadingScreen(GameTime gameTime)
    {
        // Only forwards to the base load-screen update; nothing about the level itself changes
        // here.
        base.UpdateLoad(gameTime);
    }


    /// <summary>
    /// this is only called when the game is set up and turned on , NOT
    /// every time the level is reloaded
    /// </summary>
    public override void LoadContent()
    {
        // only one load allowed
        if (LoadContentEnabled == false)
        {
            // LoadContentEnabled is set true by MakeActive and cleared at the end of this method,
            // so a second call after a finished load returns here and does nothing.
            return;
        }

        // Lock the render thread to Thread 3, so that it doesn't
        // fight with the loading thread for CPU time on thread 2.
        System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

        // FarZPlane feeds every per-frame projection and the light shader's farClip; fog starts at
        // 3000 and is fully in at 3800 units.
        PlayerBase.FarZPlane = 120000;
        PlayerBase.FogStart = 3000;
        PlayerBase.FogEnd = 3800;

        // Collects and waits for finalizers before the large asset loads, so loading starts from a
        // settled heap.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.GetTotalMemory(false);

        // The level geometry loads first; the sun position and colours that the draw methods read
        // come from LevelOutside.
        LevelOutside.LoadContent(EndGameEngine.GameAssetMgr);

        // Incremented once after each load stage, giving a running count of finished stages.
        LoadProgressCounter++;
        // load the environment map
        EnvMap = EndGameEngine.GameAssetMgr.Load<TextureCube>("skyboxes/montereyhighway");

        // The same cube map is bound to the material effect here and to the directional light pass
        // as EnvMap0 each frame.
        EndGameEngine.MaterialParams.EnvMap0.SetValue(EnvMap);

        LoadProgressCounter++;
        base.LoadContent();

        // load post quad verticies and distrotion map
        LoadProgressCounter++;
        // Sets up the post-processing quad state that the bloom and particle post steps use later.
        PostEffectsClass.Initialize(9);

        // unlock all weapons for every valid player
        for (int weapon = 0; weapon < (int)WeaponType.NumOf; weapon++)
        {
            // Only the four fixed player slots are touched, and only those marked valid; the outer
            // loop covers every entry before WeaponType.NumOf.
            for (int ip = 0; ip < 4; ip++)
            {
                if (Players[ip].IsValid)
                {
                    // Every weapon slot is forced to always unlocked for this mode.
                    Players[ip].WeaponLocks.WeaponsLock[weapon].eUnlockWith = UnlockWithType.AlwaysUnlocked;
                    Players[ip].WeaponLocks.WeaponsLock[weapon].eMatchMode = NetGameMode.FireFight;
                    // Together with AlwaysUnlocked and the FireFight match mode, an UnlockedAt of
                    // -1 leaves each weapon free from any unlock level.
                    Players[ip].WeaponLocks.WeaponsLock[weapon].UnlockedAt = -1;
                }
            }
        }

        // set the starting weapon
        for (int ip = 0; ip < 4; ip++)
        {
            if (Players[ip].IsValid)
            {
                // Runs after the unlock loop, so the assault rifle is already unlocked when it is
                // set as every valid player's primary weapon.
                Players[ip].SetPrimaryWeapon(WeaponType.AssaultRifle);
            }
        }


        // The in-game sub-menu and the controller menu are registered with the menu manager, which
        // RenderFrame draws each frame.
        EndGameEngine.menuMgr.AddMenu(new FPSGameMenu(GameMenus.FPSSubMenuOne));
        EndGameEngine.menuMgr.AddMenu(new ControllerMenu(GameMenus.ControllerMenu));

        // Aspect is taken from the device viewport at load time; for example 1280x720 gives 1280 /
        // 720 ≈ 1.778.
        viewport = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport;
        aspectRatio = viewport.Width / (float)viewport.Height;

        // Two queues so that update and render can work on different slots. Each starts at the
        // origin looking along +X, with a PiOver4 projection from 1 to 100000. Per-frame
        // projections later use PlayerBase.NearZPlane and FarZPlane instead.
        mDataQueue = new DataQueue[2];
        for (int j = 0; j < 2; j++)
        {
            mDataQueue[j] = new DataQueue();
            mDataQueue[j].status = 0;
            mDataQueue[j].cameraPos = Vector3.Zero;
            mDataQueue[j].cameralookAt = Vector3.UnitX;
            mDataQueue[j].cameraUp = Vector3.UnitY;
            mDataQueue[j].projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 100000f);
        }

        LoadProgressCounter++;
        // One mesh feeds both spawn and trigger points; the second model, loaded next, supplies
        // the AI cover points.
        Model model = EndGameEngine.GameAssetMgr.Load<Model>("models/environment/notexturemesh");

        SpawnPoints.LoadContent(model);
        TriggerPoints.LoadContent(model);

        // Calculate the cover points for the AI
        model = EndGameEngine.GameAssetMgr.Load<Model>("models/environment/notexturemesh_cposition");

        CoverPoints.LoadContent(model);
        LoadProgressCounter++;

        // load environment objects 
        waveController.Initialize();

        // load physics objects
        physBase.LoadContent();
        // By this point the wave controller and the physics objects are loaded; ragdolls are
        // cached next, then the BEPU space is built.
        LoadProgressCounter++;

        // cache ragdolls
        physBase.LoadRagDolls();
        LoadProgressCounter++;

        // load physics area
        physBase.LoadBEPUSpace();
        // The physics space is in place before grenade content loads.
        LoadProgressCounter++;

        // load grenade
        GrenadeBase.LoadContent();
        LoadProgressCounter++;

        // create render targets based on windows aspect
        LoadRenderTargets();
        // Render targets now exist; DrawDeferredScene and the depth and shadow passes bind them
        // every frame.
        LoadProgressCounter++;

        // Force garbage collection.
        debugUpdateCounter = 0;
        // Debug counters restart before the level runs; UpdateGameLevel increments
        // debugUpdateCounter once per update.
        debugPhysicsCounter = 0;

        GC.Collect();

        // The path is the asset root plus \videos\Navigation\, the level name and _navi.knp; a
        // level named Level1 gives <root>\videos\Navigation\Level1_navi.knp.
        NavigationMesh.LoadNavigationMesh(EndGameEngine.GameAssetMgr.RootDirectory + @"\videos\Navigation\" + EndGameEngine.GameSettings.LevelOutsideName + "_navi.knp");

        SkipCreditsEnabled = true;
        // Spins on this thread, with no sleep, until the menu input reads ExitLevel. Until then
        // LoadState stays LevelUpdate and the level is not reported ready.
        while (SkipCreditsEnabled)
        {
            if(InputUpdate.menuInput == MenuInput.ExitLevel) 
                SkipCreditsEnabled = false;
        }

        // load complete, no more load
        LoadContentEnabled = false;
        // Set last so that the physics thread and UpdateMenuReset see LevelReady only after every
        // stage above has finished.
        LoadState = LevelLoadState.LevelReady;
    }

    public override void UnLoadContent()
    {
        // Leaves all teardown to the base class.
        base.UnLoadContent();
    }


    /// <summary>
    /// makes the current menu control type 
    /// kicks off a asynchronous level load
    /// once the load is complete the last loaded level will have LoadContent called explicitly
    /// </summary>
    /// <param name="mgr"></param>
    public override void MakeActive(MenuMgr mgr)
    {
        // Base activation runs first so the menu manager state is set before the load is
        // considered.
        base.MakeActive(mgr);

        // Only a level still in LevelLoading starts a load; a ready level in free-for-all mode
        // only asks the network to start.
        if (LoadState == LevelLoadState.LevelLoading)
        {
            // no input or draws allowed
            gdLoadScreen = EndGameEngine.GraphicMgr.GraphicsDevice;
            // Remembers when the load began, from the engine's current elapsed time.
            loadStartTime = EndGameEngine.currentEleapsedTime;

            LoadContentEnabled = true;
            // Moving to LevelUpdate right away means a repeated MakeActive will not start a second
            // load thread.
            LoadState = LevelLoadState.LevelUpdate;

            // Background texture for the load screen, available while the level loads.
            backgraoundTexture = EndGameEngine.GameAssetMgr.Load<Texture2D>(@"menus/loadScreenBlank");

            // Load content via a background thread to avoid hitches
            // Setup thread here so that it can't be called over and over.
            System.Threading.Thread loadThreadLevel = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateLoadThread));

            // As a background thread it does not keep the process alive if the game exits
            // mid-load.
            loadThreadLevel.IsBackground = true;
            loadThreadLevel.Start();

            // Allow a little bit of time to elapse, to ensure the
            // loading thread has a chance to set itself to the
            // active state before we continue to do appear.
            System.Threading.Thread.Sleep(1);

            // Make sure the content for the load screen is always loaded.
            LoadContentEnabled = true;
            // The flag is set again and base content is loaded on this thread, so the load screen
            // has its assets whatever the load thread has reached.
            base.LoadContent();   
        }
        else if (LoadState == LevelLoadState.LevelReady && gameMode == GameMode.OnlineCombat_FFA)
        {
            // send request to start level
            NetworkMatchClass.State = NetworkState.StartLevel;
        }

    }

    /// <summary>
    /// clean up any menu ndata on a level ending
    /// </summary>
    public override void UpdateMenuReset()
    {
        // Waves are reset only once the level is ready, which means LoadContent has already run
        // waveController.Initialize.
        base.UpdateMenuReset();



        if (LoadState == LevelLoadState.LevelReady)
        {
            waveController.ResetWave();
        }
    }

    /// <summary>
    /// start thread loop
    /// </summary>
    public void StartUpdateThreads()
    {
        // Must be true before the threads start, because the physics loop runs only while this
        // flag holds; clearing it ends that loop.
        UpdateThreadRunning = true;

        // create update thread
        System.Threading.Thread updateThread = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateThreadNew));

        // kick off thread
        updateThread.IsBackground = true;
        // The update thread runs UpdateThreadNew; the short sleep gives it time to start before
        // the physics thread is created.
        updateThread.Start();

        // wait for thread to spawn
        System.Threading.Thread.Sleep(1);

        // The physics thread runs UpdateThreadPhysics, which pins itself to hardware thread 5.
        System.Threading.Thread physicsThread = new System.Threading.Thread(UpdateThreadPhysics);
        physicsThread.IsBackground = true;
        physicsThread.Start();
        System.Threading.Thread.Sleep(1);
    }


    /// <summary>
    /// Menu-mode update with a fixed camera. The controlling player is placed at (-900,500,-900)
    /// and aimed at (0,0,400); one update and render queue slot is filled, and the level, network,
    /// emitters, lights and particles are advanced.
    /// </summary>
    public override void UpdateMenuInnerLoop(int queue)
    {

        float elapsed = EndGameEngine.currentTimeStep;


        // Starts from the shared default viewport, then resizes it to the render target size; a
        // 1280x720 target gives an aspect ratio of about 1.778.
        Players[(int)EndGameEngine.controllingPlayer].vpViewPort = EndGameEngine.DefualtViewport;

        Players[(int)EndGameEngine.controllingPlayer].vpViewPort.Width = EndGameEngine.GameSettings.RenderTargetSizeX;
        Players[(int)EndGameEngine.controllingPlayer].vpViewPort.Height = EndGameEngine.GameSettings.RenderTargetSizeY;
        Players[(int)EndGameEngine.controllingPlayer].AspectRatio =
            Players[(int)EndGameEngine.controllingPlayer].vpViewPort.Width / (float)Players[(int)EndGameEngine.controllingPlayer].vpViewPort.Height;


        // fixed position/view/world,projection
        Players[(int)EndGameEngine.controllingPlayer].vecPosition.X = -900;
        Players[(int)EndGameEngine.controllingPlayer].vecPosition.Y = 500;
        Players[(int)EndGameEngine.controllingPlayer].vecPosition.Z = -900;

        // The direction is first set to the target point, then the position is subtracted:
        // (0,0,400) - (-900,500,-900) = (900,-500,1300), length ≈ 1658.3, normalized to about
        // (0.543,-0.302,0.784).
        Players[(int)EndGameEngine.controllingPlayer].vecDirection.X = 0;
        Players[(int)EndGameEngine.controllingPlayer].vecDirection.Y = 0;
        Players[(int)EndGameEngine.controllingPlayer].vecDirection.Z = 400;

        Players[(int)EndGameEngine.controllingPlayer].vecDirection = Players[(int)EndGameEngine.controllingPlayer].vecDirection - Players[(int)EndGameEngine.controllingPlayer].vecPosition;
        Players[(int)EndGameEngine.controllingPlayer].vecDirection.Normalize();


        // The look-at target is placed 1000 units along the normalized direction, with +Y as up.
        Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view = Matrix.CreateLookAt(
            Players[(int)EndGameEngine.controllingPlayer].vecPosition, Players[(int)EndGameEngine.controllingPlayer].vecPosition + Players[(int)EndGameEngine.controllingPlayer].vecDirection * 1000.0f, Vector3.UnitY);

        Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection = Matrix.CreatePerspectiveFieldOfView(
            MathHelper.PiOver4, Players[(int)EndGameEngine.controllingPlayer].AspectRatio, PlayerBase.NearZPlane, PlayerBase.FarZPlane);

        // The frustum for this queue is rebuilt from view * projection; the directional light pass
        // later reads its far corners.
        Players[(int)EndGameEngine.controllingPlayer].bFrustum[queue].Matrix = Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view * Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection;
        // This writes the menu's own queue array, not the player's.
        mDataQueue[queue].world = Matrix.Identity;


        LevelOutside.Update(queue, Players[(int)EndGameEngine.controllingPlayer], 0);
        // Network update runs with true here; UpdateGameLevel passes false.
        EGENetWork.Update(elapsed, true);
        Emitters.Update(elapsed);
        MediaEmitterClass.Update(elapsed, queue);
        PointLights.Update(Players[(int)EndGameEngine.controllingPlayer], queue);
        Particles.Update(elapsed, queue);
        Particles.UpdatePlayer(Players[(int)EndGameEngine.controllingPlayer], queue);
    }


    /// <summary>
    /// Consumes one queue slot per call. If the render slot is marked ready (status 1), the scene
    /// is drawn and menus are drawn for each valid player, then the slot is released. Otherwise the
    /// last render target is presented again.
    /// </summary>
    public void RenderFrame()
    {
        // Status 1 means this slot holds a finished update; it is set back to 0 below, after
        // drawing.
        if (DataQueueStatus[DataQueueRender] == 1)
        {
            debugDrawCounter++;
            // update camera stuff
            if (FPSCameraActive)
            {
                // The deferred scene is drawn only while the FPS camera is active; menus are drawn
                // either way.
                DrawDeferredScene(DataQueueRender);
            }
            // setup render target
            for (int ipx = 0; ipx < 4; ipx++)
            {
                if (Players[ipx].IsValid)
                {
                    // make curent player
                    Menu.ActivePlayer = Players[ipx];
                    // Each valid player becomes Menu.ActivePlayer with its own object-pass
                    // viewport, so the menu draw lands in that player's screen area.
                    Menu.ActivePlayer.SetViewPortTestCoOp(PlayerBase.RenderPass.Pass3_Object, 0);
                    EndGameEngine.menuMgr.Draw();
                }
            }

            // setup queue
            DataQueueStatus[DataQueueRender] = 0;
            // Alternates between the two slots: 0 becomes 1, and 1 becomes 2, which wraps to 0.
            int next = DataQueueRender + 1;
            if (next >= 2) { next = 0; }
            DataQueueRender = next;
        }
        else
        {
            // Nothing new is ready, so the previous frame's target is shown again, with the wave
            // overlay and menus on top.
            PresentRenderTarget();
            waveController.DrawPost(0, Players[(int)EndGameEngine.controllingPlayer]);
            EndGameEngine.menuMgr.Draw();
        }

        // draw network msgs
        EGENetWork.Draw();
    }


    /// <summary>
    /// update level is just updating the main menu for now.
    /// </summary>
    public override void Update(float dtime)
    {
        base.Update(dtime);
    }


    /// <summary>
    /// this actualy draws the render ,composites it into a back buffer ,then blits to
    /// the active device back buffer
    /// </summary>
    public void DrawDeferredScene(int queue)
    {
        // Deferred order: shadow map, then the G-buffer for each valid player, then the composite
        // target with one full-screen sun pass per player. After that come objects, point lights,
        // alpha, post pass, bloom, distortion and UI. Each stage reads targets written by the one
        // before it.
        Effect effect = EndGameEngine.MaterialEffect;
        GraphicsDevice graphicsDevice = effect.GraphicsDevice;

        // draw depth buffer for missles
        DrawShadowMap(queue);

        // The G-buffer bindings are cleared to black at depth 1 before any player draws into them.
        graphicsDevice.BlendState = BlendState.Opaque;
        graphicsDevice.SetRenderTargets(RenderTargetBindings);
        graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);

        EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

        materialParams.matWorld.SetValue(Matrix.Identity);

        // setup lights
        Vector3 sunPos = Vector3.Zero;
        // The sun position is copied per component; white light and a slightly blue ambient of
        // (0.35,0.35,0.4) go to the material effect.
        sunPos.X = LevelOutside.SunPosition.X;
        sunPos.Y = LevelOutside.SunPosition.Y;
        sunPos.Z = LevelOutside.SunPosition.Z;

        Vector4 lightColor = new Vector4(1, 1, 1, 1);
        Vector4 ambientColor = new Vector4(0.35f, 0.35f, 0.4f, 1);

        materialParams.vecLightPosition.SetValue(sunPos);
        materialParams.vecLightColor.SetValue(lightColor);
        materialParams.vecAmbientLightColor.SetValue(ambientColor);

        for (int ip = 0; ip < 4; ip++)
        {
            if (Players[ip].IsValid)
            {

                // The viewport is set for the G-buffer pass first, so DrawPlayerView and the
                // player's own draw write into that player's rectangle.
                Players[ip].SetViewPortTestCoOp(PlayerBase.RenderPass.Pass0_GBuffer, queue);

                DrawPlayerView(Players[ip], queue, null,ip);
                Players[ip].Draw(queue);
            }
        }


        /************* light accumilation mapping start ======
         * 
         */
        EndGameEngine.GraphicMgr.GraphicsDevice.SetRenderTarget(compositeRenderTarget);
        // The composite target is cleared with stencil set to 1 before the lighting passes add to
        // it.
        EndGameEngine.GraphicMgr.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target | ClearOptions.Stencil, Color.Black, 1.0f, 1);

        for (int ip = 0; ip < 4; ip++)
        {
            if (Players[ip].IsValid)
            {
                // effect.parameters changed here so set it 
                Players[ip].SetViewPortTestCoOp(PlayerBase.RenderPass.Pass3_Object, queue);

                // pre lightmap accumilation pass
                {

                    // voodoo
                    Vector4 normViewRect = Vector4.Zero;
                    // Turns the player's viewport into fractions of the render target so the
                    // shader samples only that player's part of the G-buffer. For example,
                    // viewport (640,0,640,720) on a 1280x720 target gives (0.5,0,0.5,1).
                    normViewRect.X = Players[ip].vpViewPort.X;
                    normViewRect.Y = Players[ip].vpViewPort.Y;
                    normViewRect.Z = Players[ip].vpViewPort.Width;
                    normViewRect.W = Players[ip].vpViewPort.Height;

                    normViewRect.X = normViewRect.X / EndGameEngine.GameSettings.RenderTargetSizeX;
                    normViewRect.Y = normViewRect.Y / EndGameEngine.GameSettings.RenderTargetSizeY;
                    normViewRect.Z = normViewRect.Z / EndGameEngine.GameSettings.RenderTargetSizeX;
                    normViewRect.W = normViewRect.W / EndGameEngine.GameSettings.RenderTargetSizeY;


                    EffectDirectionalLight.Parameters["normViewRect"].SetValue(normViewRect);

                    // State for a full-screen quad: opaque blend, default depth test and no
                    // culling, so the strip is never culled whatever its winding.
                    graphicsDevice.BlendState = BlendState.Opaque;
                    graphicsDevice.DepthStencilState = DepthStencilState.Default;
                    graphicsDevice.RasterizerState = EndGameEngine.RasterCullNone;
                    graphicsDevice.SetVertexBuffer(postVertexBuffer);

                    Vector3 viewSpaceEyePosition = Vector3.Zero;

                    // Negating the view translation and applying the transposed view undoes the
                    // camera rotation. For a view made only of rotation and translation, this
                    // gives the eye position in world coordinates.
                    viewSpaceEyePosition = Vector3.Transform(
                        -Players[ip].mDataQueue[queue].view.Translation, Matrix.Transpose(
                            Players[ip].mDataQueue[queue].view));

                    // Retrieve frustum corner
                    Vector3[] corners = Players[ip].bFrustum[queue].GetCorners();
                    // GetCorners returns eight points, the near plane at 0 to 3 and the far plane
                    // at 4 to 7. Only the far corners are used, as rays from the eye, so the
                    // shader can rebuild positions from depth.
                    for (int ipl = 0; ipl < 4; ipl++)
                    {
                        frustumCorners[ipl] = corners[ipl + 4] - viewSpaceEyePosition;
                    }

                    vecEyePosition.SetValue(viewSpaceEyePosition);
                    vecDirectLightPosition.SetValue(LevelOutside.SunPosition);
                    // Sun and shadow colours are scaled by VideoBrightness; a brightness of 0.5
                    // halves every channel.
                    directionalLightColor = LevelOutside.SunColor * LevelOutside.VideoBrightness;

                    ambientLightColor = LevelOutside.SunShadowColor * LevelOutside.VideoBrightness;

                    vecDirectLightColor.SetValue(directionalLightColor);
                    vecAmbientColor.SetValue(ambientLightColor);
                    matViewProj.SetValue(Players[ip].mDataQueue[queue].view * Players[ip].mDataQueue[queue].projection);
                    // The inverse view-projection comes from the queue, while the inverse view and
                    // projection are computed here for each player on every frame.
                    matInvViewProj.SetValue(Players[ip].mDataQueue[queue].invViewProj);
                    matInvView.SetValue(Matrix.Invert(Players[ip].mDataQueue[queue].view));
                    matInvProj.SetValue(Matrix.Invert(Players[ip].mDataQueue[queue].projection));

                    // send gbuffer data
                    NormalTexture.SetValue(NormalRenderTarget);
                    DiffuseTexture.SetValue(DiffuseRenderTarget);
                    DepthTexture.SetValue(DepthRenderTarget);
                    MaterialsTexture.SetValue(MaterialRenderTarget);

                    EnvMap0.SetValue(EnvMap);

                    // send 4 corners
                    vecFrustumCorners.SetValue(frustumCorners);
                    // send params
                    EffectDirectionalLight.Parameters["farClip"].SetValue(PlayerBase.FarZPlane);
                    EffectDirectionalLight.Parameters["MaterialSpecularPower"].SetValue(32f);
                    EffectDirectionalLight.Parameters["MaterialSpecularIntensity"].SetValue(8f);

                    Vector2 halfPixel = Vector2.Zero;
                    // Half a pixel of the current viewport, with X negated; a 1280x720 viewport
                    // gives (-0.00078125, ≈0.001389).
                    halfPixel.X = -1.0f / (float)graphicsDevice.Viewport.Width;
                    halfPixel.Y = 1.0f / (float)graphicsDevice.Viewport.Height;


                    EffectDirectionalLight.Parameters["gHalfPixel"].SetValue(halfPixel);
                    EffectDirectionalLight.CurrentTechnique = T_DirectLight;
                    EffectDirectionalLight.CurrentTechnique.Passes[0].Apply();
                    // Two triangles in a strip cover the quad from postVertexBuffer with the sun
                    // lighting.
                    graphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                }

            }
        }

        /*******************************/
        // draw everything now
        for (int ip = 0; ip < 4; ip++)
        {
            // Objects and lights are drawn on top of the lit composite only while lightSetup is
            // true; it starts true and nothing shown changes it.
            if (Players[ip].IsValid && lightSetup)
            {
                Players[ip].SetViewPortTestCoOp(PlayerBase.RenderPass.Pass3_Object, queue);
                // draw environmnet
               LevelOutside.Draw(RenderPass.Pass3_Object, Players[ip], ip, queue);

                // draw lights
                PointLights.ProcessDefferedLights(Players[ip], queue, 32, 8, 2);

                // alpha and misc draw
                graphicsDevice.BlendState = BlendState.Opaque;
                // Blend and depth state are reset after the deferred point lights, before wave
                // alpha, particles, muzzle flash and lens effects.
                graphicsDevice.DepthStencilState = DepthStencilState.Default;

                // draw some alpha stuff any viewport
                waveController.DrawAlpha(Players[ip], queue);

                Particles.Draw(Players[ip],1, queue);

                Players[ip].DrawMuzzleFlash(queue);

                Players[ip].DrawPostLens(queue);

                // draw in final pass
                LevelOutside.Draw(RenderPass.Pass5_Post, Players[ip], ip, queue);
            }
        }
        // postproccesing for final non gbuffer renders 
        PostEffectsClass.Bloom(queue); // gets render target , processes bloom and restores render target

        // override these first before draw
        for (int ip = 0; ip < 4; ip++)
        {
            // Distortion and particle post effects are skipped for players using a thermal scope
            // or in split screen.
            if (!Players[ip].ThermalScope &&
                !Players[ip].IsSplitScreen && Players[ip].IsValid && lightSetup)
            {
                waveController.DrawPostDistortion(Players[ip], queue);
                PostEffectsClass.Particles(Players[ip], queue);
            }


        }

        // UI is drawn per valid player after the bloom step, in that player's viewport.
        for (int ix = 0; ix < 4; ix++)
        {
            if (Players[ix].IsValid)
            {
                // per viewport stuff
                Players[ix].SetViewPortTestCoOp(PlayerBase.RenderPass.Pass3_Object, queue);
                PostMenuUI.Draw(queue, Players[ix]);
            }
        }

        // The wave overlay is drawn once, for the controlling player only.
        waveController.DrawPost(queue, Players[(int)EndGameEngine.controllingPlayer]);
    }

    /// <summary>
    /// draws the level menu pass and the post menu UI straight to the back buffer
    /// </summary>
    public void DrawMenuOverlay(int queue)
    {
        // Draws straight to the back buffer (null target) after clearing it to black. It renders
        // the level's menu pass and the post-menu UI for the controlling player, with no G-buffer
        // or lighting stages.
        GraphicsDevice graphicsDevice = EndGameEngine.GraphicMgr.GraphicsDevice;

        graphicsDevice.BlendState = BlendState.Opaque;
        graphicsDevice.SetRenderTargets(null);
        graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);

        EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

        materialParams.matWorld.SetValue(Matrix.Identity);

        // setup lights
        Vector3 sunPos = Vector3.Zero;
        sunPos.X = LevelOutside.SunPosition.X;
        sunPos.Y = LevelOutside.SunPosition.Y;
        sunPos.Z = LevelOutside.SunPosition.Z;

        Vector4 lightColor = new Vector4(1, 1, 1, 1);
        Vector4 ambientColor = new Vector4(0.35f, 0.35f, 0.4f, 1);

        materialParams.vecLightPosition.SetValue(sunPos);
        materialParams.vecLightColor.SetValue(lightColor);
        materialParams.vecAmbientLightColor.SetValue(ambientColor);

        LevelOutside.Draw(RenderPass.Pass7_Menu, Players[(int)EndGameEngine.controllingPlayer], 0, queue);
        PostMenuUI.Draw(queue, Players[(int)EndGameEngine.controllingPlayer]);
    }

    /// <summary>
    /// draws the level only. Used with menu sharing same graphics device, called by menu's draw
    /// </summary>
    public override void DrawMenuLevel(int queue)
    {
        // A single-player version of the deferred path for the controlling player, used under a
        // menu. It runs the shadow map, the G-buffer at G-buffer size, one sun pass, then objects,
        // point lights, particles, the post pass and bloom.
        Effect effect = EndGameEngine.MaterialEffect;
        GraphicsDevice graphicsDevice = effect.GraphicsDevice;

        DrawShadowMap(queue);

        // opaque is assumed
        graphicsDevice.BlendState = BlendState.Opaque;
        graphicsDevice.SetRenderTargets(RenderTargetBindings);
        graphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);

        EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

        materialParams.matWorld.SetValue(Matrix.Identity);

        // setup lights
        Vector3 sunPos = Vector3.Zero;
        sunPos.X = LevelOutside.SunPosition.X;
        sunPos.Y = LevelOutside.SunPosition.Y;
        sunPos.Z = LevelOutside.SunPosition.Z;

        Vector4 lightColor = new Vector4(1, 1, 1, 1);
        Vector4 ambientColor = new Vector4(0.35f, 0.35f, 0.4f, 1);

        materialParams.vecLightPosition.SetValue(sunPos);
        materialParams.vecLightColor.SetValue(lightColor);
        materialParams.vecAmbientLightColor.SetValue(ambientColor);

        // local player for menu
        Players[(int)EndGameEngine.controllingPlayer].SetViewPortForPass(PlayerBase.RenderPass.Pass8_Level_Menu, queue);


        materialParams.matWorld.SetValue(Matrix.Identity);
        materialParams.matView.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view);
        materialParams.matProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection);
        materialParams.matViewProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view * Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection);

        // set viewpoint to be a gbuffer size
        EndGameEngine.DefualtViewport.Width = EndGameEngine.GameSettings.GBufferSizeX;
        EndGameEngine.DefualtViewport.Height = EndGameEngine.GameSettings.GBufferSizeY;
        EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = EndGameEngine.DefualtViewport;

        LevelOutside.Draw(RenderPass.Pass0_GBuffer, Players[(int)EndGameEngine.controllingPlayer], 0, queue);

        /************* light accumilation mapping =========
         * 
         */
        EndGameEngine.GraphicMgr.GraphicsDevice.SetRenderTarget(compositeRenderTarget);
        EndGameEngine.GraphicMgr.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target | ClearOptions.Stencil, Color.Black, 1.0f, 1);
        // draw environmnet
        Players[(int)EndGameEngine.controllingPlayer].SetViewPortForPass(PlayerBase.RenderPass.Pass3_Object, queue);

        // pre lightmap accumilation pass
        {

            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphicsDevice.RasterizerState = EndGameEngine.RasterCullNone;
            graphicsDevice.SetVertexBuffer(postVertexBuffer);

            Vector3 viewSpaceEyePosition = Vector3.Zero;

            // Same eye-position recovery as in DrawDeferredScene: the negated translation taken
            // through the transposed view.
            viewSpaceEyePosition = Vector3.Transform(-Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view.Translation, Matrix.Transpose(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view));

            // Retrieve frustum corner
            Vector3[] corners = Players[(int)EndGameEngine.controllingPlayer].bFrustum[queue].GetCorners();
            for (int i = 0; i < 4; i++)
            {
                frustumCorners[i] = corners[i + 4] - viewSpaceEyePosition;
            }

            vecEyePosition.SetValue(viewSpaceEyePosition);
            vecDirectLightPosition.SetValue(LevelOutside.SunPosition);
            // Here the sun colours go to the shader unscaled; normViewRect, farClip and halfPixel
            // are not set, so the effect keeps whatever values it already holds.
            vecDirectLightColor.SetValue(LevelOutside.SunColor);
            vecAmbientColor.SetValue(LevelOutside.SunShadowColor);
            matViewProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view * Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection);
            matInvViewProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].invViewProj);
            matInvView.SetValue(Matrix.Invert(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view));
            matInvProj.SetValue(Matrix.Invert(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection));


            // send gbuffer data
            NormalTexture.SetValue(NormalRenderTarget);
            DiffuseTexture.SetValue(DiffuseRenderTarget);
            DepthTexture.SetValue(DepthRenderTarget);
            MaterialsTexture.SetValue(MaterialRenderTarget);
            EnvMap0.SetValue(EnvMap);
            // send 4 corners
            vecFrustumCorners.SetValue(frustumCorners);


            EffectDirectionalLight.CurrentTechnique = T_DirectLight;
            EffectDirectionalLight.CurrentTechnique.Passes[0].Apply();
            // Draws the lighting quad once, for the one menu viewport.
            graphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }



        // draw everything now
        LevelOutside.Draw(RenderPass.Pass3_Object, Players[(int)EndGameEngine.controllingPlayer], 0, queue);

        // draw lights
        PointLights.ProcessDefferedLights(Players[(int)EndGameEngine.controllingPlayer], queue, 32, 8, 2);


        // alpha and misc draw
        graphicsDevice.BlendState = BlendState.Opaque;
        graphicsDevice.DepthStencilState = DepthStencilState.Default;

        Particles.Draw(Players[(int)EndGameEngine.controllingPlayer], 1, queue);

        LevelOutside.Draw(RenderPass.Pass5_Post, Players[(int)EndGameEngine.controllingPlayer], 0, queue);
        // post processing
        PostEffectsClass.Bloom(queue);

        // Particle post runs for every valid player, although the scene above was drawn only for
        // the controlling player.
        for (int ix = 0; ix < 4; ix++)
        {
            if (Players[ix].IsValid)
            {

                PostEffectsClass.Particles(Players[ix], queue);

            }
        }
    }


    /// <summary>
    /// draws the materials/depth buffers for accumilation
    /// </summary>
    /// <param name="queue"></param>
    public override void DrawDepthMap(int queue)
    {


        // The depth target is cleared with 60000 in every channel, so pixels that no geometry
        // covers keep that large value.
        EndGameEngine.GraphicMgr.GraphicsDevice.SetRenderTarget(DepthRenderTarget);
        EndGameEngine.GraphicMgr.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, occluderOffset, 1.0f, 0);

        // allow everything to draw
        EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

        materialParams.matWorld.SetValue(Matrix.Identity);
        materialParams.matView.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view);
        materialParams.matProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection);
        materialParams.matViewProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].view * Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].projection);

        // setup lights
        Vector3 sunPos = new Vector3(mDataQueue[queue].lightPos.X, mDataQueue[queue].lightPos.Y, mDataQueue[queue].lightPos.Z);

        Vector4 lightColor = new Vector4(1, 1, 1, 1);
        Vector4 ambientColor = new Vector4(0.35f, 0.35f, 0.4f, 1);

        materialParams.vecLightPosition.SetValue(sunPos);
        materialParams.vecLightColor.SetValue(lightColor);
        materialParams.vecAmbientLightColor.SetValue(ambientColor);

        LevelOutside.Draw(RenderPass.Pass4_Depth, Players[(int)EndGameEngine.controllingPlayer], 0, queue);

        // Both branches draw the controlling player's weapon depth; free-for-all also draws slot
        // 1's weapon.
        if (gameMode != GameMode.OnlineCombat_FFA)
        {
            Players[(int)EndGameEngine.controllingPlayer].fpsWeapon.DrawDepth(queue, Players[(int)EndGameEngine.controllingPlayer]);
        }
        else
        {
            Players[(int)EndGameEngine.controllingPlayer].fpsWeapon.DrawDepth(queue, Players[(int)EndGameEngine.controllingPlayer]);
            Players[1].fpsWeapon.DrawDepth(queue, Players[1]);
        }
    }


    /// <summary>
    /// draws the shadow map
    /// </summary>
    /// <param name="queue"></param>
    public override void DrawShadowMap(int queue)
    {
        // The shadow target is cleared to white at depth 1 before the light-space passes draw into
        // it.
        EndGameEngine.GraphicMgr.GraphicsDevice.SetRenderTarget(shadowRenderTarget);
        EndGameEngine.GraphicMgr.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.White, 1.0f, 0);


        // One pass normally, two in free-for-all. Both passes use the controlling player's light
        // view and projection and differ only in the index given to LevelOutside.Draw.
        int passCount = 1;

        if (gameMode == GameMode.OnlineCombat_FFA)
        {
            passCount = 2;
        }
        // render a depth map from players eyes to make shadows
        for (int ix = 0; ix < passCount; ix++)
        {
            // allow everything to draw
            EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

            materialParams.matWorld.SetValue(Matrix.Identity);
            materialParams.matView.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].lightView);
            materialParams.matProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].lightProj);
            materialParams.matViewProj.SetValue(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].lightView * Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].lightProj);

            // setup lights
            Vector3 sunPos = new Vector3(mDataQueue[queue].lightPos.X, mDataQueue[queue].lightPos.Y, mDataQueue[queue].lightPos.Z);

            Vector4 lightColor = new Vector4(1, 1, 1, 1);
            Vector4 ambientColor = new Vector4(0.35f, 0.35f, 0.4f, 1);

            materialParams.vecLightPosition.SetValue(sunPos);
            materialParams.vecLightColor.SetValue(lightColor);
            materialParams.vecAmbientLightColor.SetValue(ambientColor);

            LevelOutside.Draw(RenderPass.Pass1_Shadow, Players[(int)EndGameEngine.controllingPlayer], ix, queue);

        }
    }


    /// <summary>
    /// rendering functions
    /// </summary>

    public void DrawPlayerView(PlayerBase PassedPlayer, int queue,
PlayerBase ParentPlayer,
int index)
    {
        // The view, projection and view-projection come from the passed player, so everything
        // drawn after this uses that player's camera.
        EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

        materialParams.matWorld.SetValue(Matrix.Identity);
        materialParams.matView.SetValue(PassedPlayer.mDataQueue[queue].view);
        materialParams.matProj.SetValue(PassedPlayer.mDataQueue[queue].projection);
        materialParams.matViewProj.SetValue(PassedPlayer.mDataQueue[queue].view * PassedPlayer.mDataQueue[queue].projection);


        // draw environmnet
        LevelOutside.Draw(RenderPass.Pass0_GBuffer, PassedPlayer, index, queue);

        // now draw other players
        for (int ix = 0; ix < 4; ix++)
        {
            // Every other valid player is drawn as seen by the passed player, which excludes the
            // passed player from this loop.
            if (Players[ix].IsValid && Players[ix] != PassedPlayer)
            {
                Players[ix].DrawPlayer(queue, PassedPlayer);
            }
        }

        // draw player
        if (PassedPlayer.mRagdoll.IsValid)
        {
            PassedPlayer.DrawRagdoll(queue, PassedPlayer);
        }
        else if (PassedPlayer.ThirdPersonCamera)
        {
            PassedPlayer.DrawPlayer(queue, PassedPlayer);
        }

        // draw remote players
        EGENetWorkPlay.DrawNetPlayers(queue, PassedPlayer);

        // draws other game stuff
        DrawGameLogic(PassedPlayer, queue);

        // draw any flying grenades
        GrenadeBase.Draw(queue, ref PassedPlayer.mDataQueue[queue].view, ref PassedPlayer.mDataQueue[queue].projection);

    }

    public void DrawPlayerOverlay(PlayerBase PassedPlayer, int queue,
PlayerBase ParentPlayer,
int index)
    {
        // The overlay pass uses the passed player's camera and UV displacement, then draws the
        // level post pass, bullet stickers, particles and the grenade indicator.
        EndGameEngine.MaterialEffectParams materialParams = EndGameEngine.MaterialParams;

        materialParams.matWorld.SetValue(Matrix.Identity);
        materialParams.matView.SetValue(PassedPlayer.mDataQueue[queue].view);
        materialParams.matProj.SetValue(PassedPlayer.mDataQueue[queue].projection);
        materialParams.matViewProj.SetValue(PassedPlayer.mDataQueue[queue].view * PassedPlayer.mDataQueue[queue].projection);


        materialParams.uvDisplacement.SetValue(PassedPlayer.UVDisplacement);

        // draw environmnet
        LevelOutside.Draw(RenderPass.Pass5_Post, PassedPlayer, index, queue);

        // draw bullets stickers
        Stickers.Draw(PassedPlayer, queue);
        // The UV displacement is applied again after the stickers, before the particles draw.
        materialParams.uvDisplacement.SetValue(PassedPlayer.UVDisplacement);

        // alpha stuff
        Particles.Draw(PassedPlayer,1, queue);

        GrenadeBase.DrawIndicator(queue, ref PassedPlayer.mDataQueue[queue].view, ref PassedPlayer.mDataQueue[queue].projection);

    }



    #region Update Thread Methods
    /// <summary>
    /// Pinned to hardware thread 5. While UpdateThreadRunning holds, it spins and, once the level
    /// is ready, updates ragdolls each time UpdateGameLevel raises Ragdoll.UpdateToggle.
    /// </summary>
    public override void UpdateThreadPhysics()
    {
        System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });

        EndGameEngine.enablePhysicsUpdate = true;
        // Starts the physics timer from the total game time in milliseconds.
        PhysicsThreadTimer = (float)EndGameEngine.currentEleapsedTime.TotalGameTime.TotalMilliseconds;
        while (UpdateThreadRunning == true)
        {
            if (LoadState == LevelLoadState.LevelReady)
            {
                // The toggle is cleared before the ragdoll updates, so a new request raised during
                // them is handled on the next loop.
                if (Ragdoll.UpdateToggle)
                {
                    // update player
                    Ragdoll.UpdateToggle = false;
                    Players[(int)EndGameEngine.controllingPlayer].UpdateRagdoll();

                    // update network players
                    for (int i = 0; i < MaxNetPlayers; i++)
                    {
                        // Only used network slots with a non-null player get ragdoll updates.
                        if (NetPlayers[i].Used)
                        {
                            if (NetPlayers[i].Player != null)
                            {
                                NetPlayers[i].Player.UpdateRagdoll();
                            }
                        }
                    }
                } 
            } 
        } 

        // set pysics update to off
        EndGameEngine.enablePhysicsUpdate = false;
    }


    /// <summary>
    /// run thread update
    /// </summary>
    public override void UpdateThreadRun()
    {
        // call update in this thread instead
        System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

        // Engine input updates stay off while this thread runs UpdateThread in a loop; they are
        // turned back on after ThreadRunning goes false.
        EndGameEngine.enableInputUpdate = false;
        while (ThreadRunning == true)
        {
            debugIdleUpdateCounter++;
            UpdateThread();
        }

        // turn off all controller rumble
        for (int ix = 0; ix < 4; ix++)
        {
            // Each of the four player slots is reset once the loop ends.
            Players[ix].Reset();
        }

        // un lock input
        //cleanup menu mgr back to normal
        EndGameEngine.enableInputUpdate = true;
        // Input and target clearing go back to the engine before the lobby and menu changes below.
        EndGameEngine.enableClearTarget = true;


        // inform remotes game is over if host
        if (EGENetWork.networkSession != null)
        {
            // return to lobby
            if (EGENetWork.networkSession.SessionState != Microsoft.Xna.Framework.Net.NetworkSessionState.Lobby)
            {
                // An open session that is not already in the lobby is sent back to it.
                EGENetWork.EnterLobby();
            }
        }

        // handle quick race return
        if (returnQuickMatch)
        {
            // A quick match returns to its own post-match menu; any other game goes to the normal
            // one.
            EndGameEngine.menuMgr.MakeActive(GameMenus.PostQuickMatch);
        }
        else
        {
            EndGameEngine.menuMgr.MakeActive(GameMenus.PostMatch);
        }

        // let all small logic events reset
        ExitLevel = true; // this is to clear states in ManageLevelStates next program loop
        // ExitLevel and StartInLevelMenuUpdate are raised last, after the menu change.
        EndGameEngine.StartInLevelMenuUpdate = true;
    }


    /// <summary>
    /// level update . viewport should be fine to use as is for full screen mode since free-lock camera ends at game start and this is only done once per matchup
    /// </summary>
    public override void UpdateGameLevel(int queue)
    {

        float elapsed = EndGameEngine.currentTimeStep;

        // Asks the physics thread to run one ragdoll update for this game update.
        Ragdoll.UpdateToggle = true;
        debugUpdateCounter++;
        // update players first
        for (int ix = 0; ix < 4; ix++)
        {
            if (Players[ix].IsValid)
            {
                // Players update first because they produce the camera values that the level,
                // lights and particles use below.
                Players[ix].Update(EndGameEngine.currentEleapsedTime, queue); // gets new camera values to update matrix draws
            }
        }

        // Resets this queue's world matrix to identity.
        mDataQueue[queue].world = Matrix.Identity;

        // update world objects (volume lights maybe udpate here for smoke
        for (int ix = 0; ix < WorldObject.worldObjectList.Count; ix++)
        {
            // Every world object in the shared list updates with the same elapsed time.
            WorldObject.worldObjectList[ix].Update(EndGameEngine.currentEleapsedTime);
        }


        for (int ix = 0; ix < 4; ix++)
        {
            if (Players[ix].IsValid)
            {
                // The level updates once per valid player, with that player's slot index.
                LevelOutside.Update(queue, Players[ix], ix);
            }

        }
        // update environment object
        UpdateGameLogic(elapsed, queue);

        // update active cover points
        CoverPoints.Update(EndGameEngine.currentEleapsedTime);

        // update spawn, triggers
        SpawnPoints.Update(EndGameEngine.currentEleapsedTime);
        TriggerPoints.Update(EndGameEngine.currentEleapsedTime);

        // update grenades
        GrenadeBase.Update(queue, elapsed);

        // thrusters on missile update
        Emitters.Update(elapsed);

        // redball effect
        MediaEmitterClass.Update(elapsed, queue);

        // update 4 point lights
        for (int ix = 0; ix < 4; ix++)
        {
            if (Players[ix].IsValid)
            {
                PointLights.Update(Players[ix], queue);
            }
        }

        // Stickers use only the controlling player's camera position.
        Stickers.Update(Players[(int)EndGameEngine.controllingPlayer].mDataQueue[queue].cameraPos, elapsed, queue);


        // update particles
        Particles.Update(elapsed, queue);

        for (int ix = 0; ix < 4; ix++)
        {
            if (Players[ix].IsValid)
            {
                Particles.UpdatePlayer(Players[ix], queue);
            }

        }

        // network settings
        EGENetWork.Update(elapsed, false);



    }

    /// <summary>
    /// updates game lifetime logic
    /// </summary>
    public override void UpdateGameLogic(float elapsed, int queue)
    {
        // Only the waves mode has logic here. Free-for-all and clean-up call methods with empty
        // bodies, the mission returns at once, and any other mode does nothing.
        if (gameMode == GameMode.OnlineCombat_FFA)
        {
            UpdateGameLogic_FFA(elapsed);
        }
        else if (gameMode == GameMode.SinglePlayer_Mission)
        {
            return;
        }
        else if (gameMode == GameMode.OnlineCombat_CleanUp)
        {
            UpdateGameLogic_Escape(elapsed);
        }
        else if (gameMode == GameMode.OnlineCombat_Waves)
        {
            UpdateLogicFireFight(elapsed, queue);
        }
    }


    private void UpdateGameLogic_FFA(float elapsed)
    {


    }


    private void UpdateGameLogic_Escape(float elapsed)
    {


    }


    /// <summary>
    /// ffs
    /// </summary>
    private void UpdateLogicFireFight(float elapsed, int queue)
    {
        // update the games FFS logic
        waveController.StartWave(elapsed);
        // StartWave runs on every update, before the wave update for this queue.
        waveController.Update(elapsed, queue);
        return;
    }



    /// <summary>
    /// draws game logic
    /// </summary>
    public override void DrawGameLogic(PlayerBase PassedPlayer, int queue)
    {
        // Draw dispatch matches UpdateGameLogic: only the waves mode draws anything, through the
        // wave controller.
        if (gameMode == GameMode.OnlineCombat_FFA)
        {
            DrawGameLogic_FFA(queue);
        }
        else if (gameMode == GameMode.SinglePlayer_Mission)
        {
            return;
        }
        else if (gameMode == GameMode.OnlineCombat_CleanUp)
        {
            DrawGameLogic_Escape(queue);

        }
        else if (gameMode == GameMode.OnlineCombat_Waves)
        {
            DrawFFSLogic(PassedPlayer, queue);
        }
    }


    private void DrawGameLogic_FFA(int queue)
    {
    }

    private void DrawGameLogic_Escape(int queue)
    {
    }

    /// <summary>
    /// draws the games round progress and info
    /// </summary>
    private void DrawFFSLogic(PlayerBase PassedPlayer, int queue)
    {
        // The wave controller draws round progress as seen by the given player for this queue.
        waveController.Draw(PassedPlayer, queue);
    }

    #endregion
}
