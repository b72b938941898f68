/*
 * Shows a fixed list of gamepad bindings as a menu screen. Draw writes each line down the
 * title-safe area and fades it with the menu transition, and the back action set in LoadContent
 * reopens the first FPS sub-menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxdaTra;

/// <summary>
/// Lists the controls, from the pause menu; back returns to it.
/// </summary>
public sealed class ControllerMenu : Menu
{
    private static readonly string[] controls = new string[]
    {
        "Left stick: move",
        "Right stick: look",
        "Right trigger: fire",
        "Left trigger: aim",
        "Y: switch weapon",
        "X: pick up, man a turret",
        "B: kneel",
        "Start: pause"
    };

    public ControllerMenu(GameMenus type)
        : base(type)
    {
    }

    public override void LoadContent()
    {
        base.LoadContent();
        // Assigned after base.LoadContent, so this handler is the one in place once the menu's
        // content has loaded.
        BackMenuDelegate = BackEntryOnClick;
    }

    public override void Draw()
    {
        Vector2 position = new Vector2(titleSafeArea.Left, titleSafeArea.Top);
        spriteBatch.Begin();
        for (int i = 0; i < controls.Length; i++)
        {
            // Multiplying the colour by transitionDelta fades the text with the menu transition,
            // and each line starts one font line-spacing below the one before.
            spriteBatch.DrawString(defaultFont, controls[i], position, Color.White * transitionDelta);
            position.Y += defaultFont.LineSpacing;
        }
        spriteBatch.End();
    }

    void BackEntryOnClick(object sender, MenuEntry e)
    {
        Manager.MakeActive(GameMenus.FPSSubMenuOne);
    }
}
