/*
 * A menu with one centred, preselected entry that opens the Marketplace for the controlling
 * player; back returns to the start menu. Its entries are built in LoadContent, after the base
 * class has loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using IxdaTra;

/// <summary>
/// Points the player to the studio's other games on the Marketplace; back returns to the start
/// menu.
/// </summary>
public sealed class OtherGamesMenu : Menu
{
    private MenuEntry marketplaceEntry = new MenuEntry();

    public OtherGamesMenu(GameMenus type)
        : base(type)
    {
    }

    public override void LoadContent()
    {
        base.LoadContent();
        Vector2 position = new Vector2(titleSafeArea.X + titleSafeArea.Width / 2, titleSafeArea.Y + titleSafeArea.Height * 0.5f);
        menuEntryList.Add(marketplaceEntry.Set("More Games on Marketplace", MenuTextJustify.Center, position, MarketplaceEntryOnClick, EndGameEngine.GameAssetMgr));
        marketplaceEntry.isSelected = true;
        BackMenuDelegate = BackEntryOnClick;
    }

    void MarketplaceEntryOnClick(object sender, MenuEntry e)
    {
        // With no controlling player, or while a Guide screen is already up, the click does
        // nothing; XNA throws if ShowMarketplace is called while the Guide is visible.
        if (EndGameEngine.controllingPlayer.HasValue && !Guide.IsVisible)
        {
            Guide.ShowMarketplace(EndGameEngine.controllingPlayer.Value);
        }
    }

    void BackEntryOnClick(object sender, MenuEntry e)
    {
        Manager.MakeActive(GameMenus.START_MENU);
    }
}
