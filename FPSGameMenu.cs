using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using IxdaTra;

/// <summary>
/// The level's pause menu: while the level plays it stays hidden, Start pauses the level and
/// shows it (Resume, Controls, Quit Level). It also keeps the trial's clock: in the trial, play
/// stops after TrialTime seconds and the game goes back to the start menu.
/// </summary>
public sealed class FPSGameMenu : Menu
{
    public static float TrialTime = 90;

    private MenuEntry resumeEntry = new MenuEntry();
    private MenuEntry controlsEntry = new MenuEntry();
    private MenuEntry quitEntry = new MenuEntry();

    public FPSGameMenu(GameMenus type)
        : base(type)
    {
    }

    public override void LoadContent()
    {
        base.LoadContent();
        Vector2 position = new Vector2(titleSafeArea.X + titleSafeArea.Width * 0.12f, titleSafeArea.Y + titleSafeArea.Height * 0.3f);
        menuEntryList.Add(resumeEntry.Set("Resume", MenuTextJustify.Left, position, ResumeEntryOnClick, EndGameEngine.GameAssetMgr));
        resumeEntry.isSelected = true;
        position.Y += resumeEntry.textHeight;
        menuEntryList.Add(controlsEntry.Set("Controls", MenuTextJustify.Left, position, ControlsEntryOnClick, EndGameEngine.GameAssetMgr));
        position.Y += controlsEntry.textHeight;
        menuEntryList.Add(quitEntry.Set("Quit Level", MenuTextJustify.Left, position, QuitEntryOnClick, EndGameEngine.GameAssetMgr));
        BackMenuDelegate = ResumeEntryOnClick;
    }

    /// <summary>
    /// Start pauses the level; the entries take input only while it is paused.
    /// </summary>
    public override void Update(float dt)
    {
        UpdateTransition(dt);
        for (int i = 0; i < menuEntryList.Count; i++)
        {
            menuEntryList[i].Update(dt, transitionDelta);
        }
        if (State != MenuState.ACTIVE)
        {
            return;
        }
        if (LevelBaseMenu.InputUpdate.menuInput == MenuInput.Start)
        {
            LevelBaseMenu.InputUpdate.menuInput = MenuInput.None;
            LevelBaseMenu.GenericPause = !LevelBaseMenu.GenericPause;
        }
        else if (LevelBaseMenu.GenericPause)
        {
            HandleInput();
        }
    }

    public override void DrawBackground()
    {
        if (LevelBaseMenu.GenericPause)
        {
            base.DrawBackground();
        }
    }

    public override void Draw()
    {
        if (LevelBaseMenu.GenericPause)
        {
            base.Draw();
        }
    }

    /// <summary>
    /// Counts down the trial's play time; at its end the level stops and the start menu returns.
    /// </summary>
    public static void UpdateTrialTime(float elapsed)
    {
        if (!Guide.IsTrialMode)
        {
            return;
        }
        TrialTime -= elapsed;
        if (TrialTime <= 0)
        {
            LevelBaseMenu.FPSCameraActive = false;
            ErrorMessage.AddMessage("The trial is over.", true);
            EndGameEngine.menuMgr.MakeActive(GameMenus.START_MENU);
        }
    }

    void ResumeEntryOnClick(object sender, MenuEntry e)
    {
        LevelBaseMenu.GenericPause = false;
    }

    void ControlsEntryOnClick(object sender, MenuEntry e)
    {
        Manager.MakeActive(GameMenus.ControllerMenu);
    }

    void QuitEntryOnClick(object sender, MenuEntry e)
    {
        LevelBaseMenu.GenericPause = false;
        LevelBaseMenu.FPSCameraActive = false;
        Manager.MakeActive(GameMenus.START_MENU);
    }
}
