/*
 * Reads the current and previous gamepad states that ControllerBase holds for one player and
 * reduces them to menu directions and buttons. BeginUpdate fills all three public fields; the held
 * direction comes from the d-pad first and then the left stick. menuInput is edge-triggered,
 * taking A, B, Start and Back in that priority. Only when none of those buttons was newly pressed
 * does it report a change of held direction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace IxdaTra
{
    /// <summary>
    /// Turns the controlling pad (pad one until a player has control) into menu input: menuInput
    /// holds a button or direction pressed this frame, menuInputContinuos the direction held, and
    /// menuInputRightStick the right stick's direction.
    /// </summary>
    public sealed class MenuInputReader
    {
        public MenuInput menuInput = MenuInput.None;
        public MenuInput menuInputContinuos = MenuInput.None;
        public MenuInput menuInputRightStick = MenuInput.None;

        /// <summary>
        /// The stick must be pushed past half its travel along an axis to count as a direction.
        /// </summary>
        private const float StickDeadZone = 0.5f;

        public void BeginUpdate(GameTime time)
        {
            // Falls back to pad index 0 while no player has control.
            int player = EndGameEngine.controllingPlayer.HasValue ? (int)EndGameEngine.controllingPlayer.Value : 0;
            GamePadState now = ControllerBase.CurrentState[player];
            GamePadState last = ControllerBase.LastState[player];

            menuInputContinuos = Direction(now);
            menuInputRightStick = StickDirection(now.ThumbSticks.Right);
            menuInput = MenuInput.None;

            if (Pressed(now, last, Buttons.A))
            {
                menuInput = MenuInput.ACCEPT;
            }
            else if (Pressed(now, last, Buttons.B))
            {
                menuInput = MenuInput.BACK;
            }
            else if (Pressed(now, last, Buttons.Start))
            {
                menuInput = MenuInput.Start;
            }
            else if (Pressed(now, last, Buttons.Back))
            {
                menuInput = MenuInput.ExitLevel;
            }
            else if (menuInputContinuos != Direction(last))
            {
                menuInput = menuInputContinuos;
            }
        }

        private static bool Pressed(GamePadState now, GamePadState last, Buttons button)
        {
            // Counts a button only on the frame it goes from up to down.
            return now.IsButtonDown(button) && last.IsButtonUp(button);
        }

        private static MenuInput Direction(GamePadState state)
        {
            // When several d-pad buttons are down, the order up, down, left, right decides which
            // one wins; the stick is read only when no d-pad button is down.
            if (state.IsButtonDown(Buttons.DPadUp))
            {
                return MenuInput.UP;
            }
            if (state.IsButtonDown(Buttons.DPadDown))
            {
                return MenuInput.DOWN;
            }
            if (state.IsButtonDown(Buttons.DPadLeft))
            {
                return MenuInput.LEFT;
            }
            if (state.IsButtonDown(Buttons.DPadRight))
            {
                return MenuInput.RIGHT;
            }
            return StickDirection(state.ThumbSticks.Left);
        }

        private static MenuInput StickDirection(Vector2 stick)
        {
            // Vertical is tested before horizontal, so a diagonal such as (0.7, 0.7) reads as UP.
            if (stick.Y > StickDeadZone)
            {
                return MenuInput.UP;
            }
            if (stick.Y < -StickDeadZone)
            {
                return MenuInput.DOWN;
            }
            if (stick.X < -StickDeadZone)
            {
                return MenuInput.LEFT;
            }
            if (stick.X > StickDeadZone)
            {
                return MenuInput.RIGHT;
            }
            return MenuInput.None;
        }
    }
}
