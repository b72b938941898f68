using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace IxdaTra
{
    /// <summary>
    /// Reads the four game pads once a frame. The keyboard plays as pad one, as on an XNA Windows
    /// build: arrows are the D-pad, Enter is A, Escape is B, Space is Start and Backspace is Back.
    /// </summary>
    public static class ControllerBase
    {
        public static GamePadState[] CurrentState = new GamePadState[4];
        public static GamePadState[] LastState = new GamePadState[4];
        private static float[] vibrationTime = new float[4];

        private static readonly Buttons[] padButtons = new Buttons[]
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
            Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        /// <summary>
        /// Moves this frame's states to last frame's, reads new ones and ends timed rumble.
        /// </summary>
        public static void Update(GameTime time)
        {
            float elapsed = (float)time.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < 4; i++)
            {
                LastState[i] = CurrentState[i];
                CurrentState[i] = ReadState((PlayerIndex)i);
                if (vibrationTime[i] > 0)
                {
                    vibrationTime[i] -= elapsed;
                    if (vibrationTime[i] <= 0)
                    {
                        GamePad.SetVibration((PlayerIndex)i, 0, 0);
                    }
                }
            }
        }

        public static GamePadState ReadState(PlayerIndex player)
        {
            GamePadState pad = GamePad.GetState(player);
            if (player != PlayerIndex.One)
            {
                return pad;
            }

            KeyboardState keys = Keyboard.GetState();
            Buttons held = 0;
            for (int i = 0; i < padButtons.Length; i++)
            {
                if (pad.IsButtonDown(padButtons[i]))
                {
                    held |= padButtons[i];
                }
            }
            if (keys.IsKeyDown(Keys.Enter))
            {
                held |= Buttons.A;
            }
            if (keys.IsKeyDown(Keys.Escape))
            {
                held |= Buttons.B;
            }
            if (keys.IsKeyDown(Keys.Space))
            {
                held |= Buttons.Start;
            }
            if (keys.IsKeyDown(Keys.Back))
            {
                held |= Buttons.Back;
            }
            if (keys.IsKeyDown(Keys.Up))
            {
                held |= Buttons.DPadUp;
            }
            if (keys.IsKeyDown(Keys.Down))
            {
                held |= Buttons.DPadDown;
            }
            if (keys.IsKeyDown(Keys.Left))
            {
                held |= Buttons.DPadLeft;
            }
            if (keys.IsKeyDown(Keys.Right))
            {
                held |= Buttons.DPadRight;
            }

            GamePadDPad dpad = new GamePadDPad(
                (held & Buttons.DPadUp) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (held & Buttons.DPadDown) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (held & Buttons.DPadLeft) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (held & Buttons.DPadRight) != 0 ? ButtonState.Pressed : ButtonState.Released);
            return new GamePadState(pad.ThumbSticks, pad.Triggers, new GamePadButtons(held), dpad);
        }

        /// <summary>
        /// Sets the two motor speeds; each motor stops after the longer of the two times, in
        /// seconds.
        /// </summary>
        public static void SetVibration(PlayerIndex player, float leftMotor, float rightMotor, float leftTime, float rightTime)
        {
            GamePad.SetVibration(player, leftMotor, rightMotor);
            vibrationTime[(int)player] = leftTime > rightTime ? leftTime : rightTime;
        }
    }
}
