using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxdaTra;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the engine once, in a window (Xvfb in CI), with its audio banks, and runs every test
/// body on the engine's own thread, which holds the graphics context.
/// </summary>
public sealed class GameFixture : IDisposable
{
    private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    private readonly Thread thread;
    public MainGame Game;
    /// <summary>
    /// The menus as the game's LoadContent set them up, before any test replaced them.
    /// </summary>
    public MenuMgr StartMenus;
    /// <summary>
    /// What stopped the level's load: its wave controller reaches the hidden strings.
    /// </summary>
    public Exception LevelLoadStop;
    private bool levelLoaded;
    public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "endgame-tests-" + Guid.NewGuid().ToString("N"));

    public GameFixture()
    {
        Environment.SetEnvironmentVariable("ENDGAME_STORAGE", StorageFolder);
        thread = new Thread(delegate ()
        {
            foreach (Action action in work.GetConsumingEnumerable())
            {
                action();
            }
        });
        thread.IsBackground = true;
        thread.Start();
        Run(delegate
        {
            Game = new MainGame();
            Game.RunOneFrame();
            StartMenus = EndGameEngine.menuMgr;
        });
    }

    /// <summary>
    /// Loads the level as its load thread does, as far as the load goes, and its navigation mesh,
    /// which the load would read after that; once for all tests.
    /// </summary>
    public void LoadLevel()
    {
        EndGameEngine.controllingPlayer = Microsoft.Xna.Framework.PlayerIndex.One;
        if (levelLoaded)
        {
            return;
        }
        levelLoaded = true;
        LevelBaseMenu.LoadPlayers();
        EndGameEngine.LevelMgr.LoadContentEnabled = true;
        try
        {
            EndGameEngine.LevelMgr.LoadContent();
        }
        catch (ArgumentNullException e)
        {
            LevelLoadStop = e;
        }
        LevelBaseMenu.NavigationMesh.LoadNavigationMesh(EndGameEngine.GameAssetMgr.RootDirectory + @"\videos\Navigation\"
            + EndGameEngine.GameSettings.LevelOutsideName + "_navi.knp");
    }

    /// <summary>
    /// Runs the body on the engine thread and rethrows what it threw.
    /// </summary>
    public void Run(Action body)
    {
        Exception error = null;
        ManualResetEventSlim done = new ManualResetEventSlim(false);
        work.Add(delegate
        {
            try
            {
                body();
            }
            catch (Exception e)
            {
                error = e;
            }
            done.Set();
        });
        done.Wait();
        if (error != null)
        {
            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// Sets what the menu input reads this frame.
    /// </summary>
    public static void Press(MenuInput input)
    {
        LevelBaseMenu.InputUpdate.menuInput = input;
    }

    /// <summary>
    /// Holds these keys down, as the window's key events do.
    /// </summary>
    public static void HoldKeys(params Keys[] keys)
    {
        List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        held.Clear();
        held.AddRange(keys);
    }

    public void Dispose()
    {
        work.CompleteAdding();
        if (Directory.Exists(StorageFolder))
        {
            Directory.Delete(StorageFolder, true);
        }
    }
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameFixture>
{
}
