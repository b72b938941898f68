using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// The player's HUD drawn over the finished scene: the ammunition in the magazine and in
    /// reserve, in the bottom right of the player's safe area.
    /// </summary>
    public static class PostMenuUI
    {
        public static void Draw(int queue, PlayerBase player)
        {
            if (player.fpsWeapon.CurrentWeapon == null || player.OverrideCamera)
            {
                return;
            }
            string ammo = player.fpsWeapon.CurrentWeapon.BulletsInMag + " / " + player.fpsWeapon.CurrentWeapon.BulletsTotal;
            Rectangle safe = player.vpViewPort.TitleSafeArea;
            Vector2 size = Menu.defaultFont.MeasureString(ammo);
            Vector2 position = new Vector2(safe.Right - size.X, safe.Bottom - size.Y);
            Menu.spriteBatch.Begin();
            Menu.spriteBatch.DrawString(Menu.defaultFont, ammo, position + new Vector2(2, 2), Color.Black);
            Menu.spriteBatch.DrawString(Menu.defaultFont, ammo, position, Color.White);
            Menu.spriteBatch.End();
        }
    }
}
