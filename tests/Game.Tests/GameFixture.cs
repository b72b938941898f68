using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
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
    public EndGameEngine Game;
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
            Game = new EndGameEngine();
            Game.RunOneFrame();
            string root = EndGameEngine.GameAssetMgr.RootDirectory;
            EndGameEngine.AudioEng = new AudioEngine(root + EndGameEngine.GameSettings.AudioSettingsPath);
            EndGameEngine.WaveBnk = new WaveBank(EndGameEngine.AudioEng, root + EndGameEngine.GameSettings.WaveBnkPath);
            EndGameEngine.SoundBnk = new SoundBank(EndGameEngine.AudioEng, root + EndGameEngine.GameSettings.SoundBnkPath);
        });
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
