using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Holds the menus and runs the active one. Making another menu active fades the old one out
    /// while the new one fades in. A confirm or error message on screen takes the input first.
    /// </summary>
    public sealed class MenuMgr
    {
        public List<Menu> MenuList = new List<Menu>();
        private Menu activeMenu;
        private Menu previousMenu;

        /// <summary>
        /// Loads the menu; the first menu added starts active.
        /// </summary>
        public void AddMenu(Menu menu)
        {
            menu.Manager = this;
            menu.LoadContent();
            MenuList.Add(menu);
            if (activeMenu == null)
            {
                activeMenu = menu;
                menu.MakeActive(this);
            }
        }

        public Menu Find(GameMenus type)
        {
            for (int i = 0; i < MenuList.Count; i++)
            {
                if (MenuList[i].menuType == type)
                {
                    return MenuList[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Switches to the menu of that type; when no such menu is held nothing changes.
        /// </summary>
        public void MakeActive(GameMenus type)
        {
            Menu menu = Find(type);
            if (menu == null)
            {
                return;
            }
            if (activeMenu != null && activeMenu != menu)
            {
                activeMenu.state = MenuState.TransitionOff;
                previousMenu = activeMenu;
            }
            if (previousMenu == menu)
            {
                previousMenu = null;
            }
            activeMenu = menu;
            menu.MakeActive(this);
        }

        /// <summary>
        /// Makes the handler the back function of the menu of that type.
        /// </summary>
        public void SetBackMenuFunction(GameMenus type, EventHandler<MenuEntry> handler)
        {
            Menu menu = Find(type);
            if (menu != null)
            {
                menu.BackMenuDelegate = handler;
            }
        }

        public void Update(float dt)
        {
            if (ErrorMessage.Update() || ConfirmMessage.Update())
            {
                LevelBaseMenu.InputUpdate.menuInput = MenuInput.None;
            }
            if (previousMenu != null)
            {
                previousMenu.Update(dt);
                if (previousMenu.state != MenuState.TransitionOff)
                {
                    previousMenu = null;
                }
            }
            if (activeMenu != null)
            {
                activeMenu.Update(dt);
            }
        }

        /// <summary>
        /// Draws the fading and the active menu; while a loaded level runs with no one playing
        /// it, the level is drawn behind them.
        /// </summary>
        public void Draw()
        {
            if (EndGameEngine.LevelMgr != null && LevelBaseMenu.UpdateThreadRunning && !LevelBaseMenu.FPSCameraActive
                && LevelBaseMenu.LoadState == LevelLoadState.LOAD_DONE)
            {
                EndGameEngine.LevelMgr.DrawMenuLevel(LevelBaseMenu.DataQueueRender);
            }
            if (previousMenu != null)
            {
                previousMenu.DrawBackground();
                previousMenu.Draw();
            }
            if (activeMenu != null)
            {
                activeMenu.DrawBackground();
                activeMenu.Draw();
            }
        }
    }
}
