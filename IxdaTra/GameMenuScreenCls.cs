using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace IxdaTra
{
    /// <summary>
    /// A full-screen card shown over the level. Timer is its opacity from 0 to 1.
    /// </summary>
    public abstract class GameMenuScreenCls
    {
        /// <summary>
        /// In: hidden. idle: asked for at full opacity, taken up on the next update. Active: shown
        /// until closed. Out: fading away. Showing: fades in, holds, then goes out. ShowingTimed:
        /// holds at its opacity, then goes out.
        /// </summary>
        public enum GMSCState
        {
            In,
            idle,
            Active,
            Out,
            Showing,
            ShowingTimed
        }

        public GMSCState State = GMSCState.In;
        public float Timer = 0.0f;
        public bool EnableXButton = true;
        public Color ShadowColor = Color.Black;
        public Color DiffuseColor = Color.White;

        /// <summary>
        /// Seconds a Showing or ShowingTimed card holds before it goes out.
        /// </summary>
        public float HoldTime = 4.0f;
        private float held;
        private GMSCState heldState;

        public bool IsActive
        {
            get { return State != GMSCState.In; }
        }

        public virtual void Update(PlayerBase p, int PlayerIndex)
        {
            float dt = EndGameEngine.fFIXED_TIME_STEP;
            if (State != heldState)
            {
                heldState = State;
                held = 0.0f;
            }
            switch (State)
            {
                case GMSCState.idle:
                    State = GMSCState.Active;
                    break;
                case GMSCState.Active:
                    // X closes the card when allowed, pressed this frame only.
                    if (EnableXButton && p.currentGamePadState.IsButtonDown(Buttons.X) && p.lastGamePadState.IsButtonUp(Buttons.X))
                    {
                        State = GMSCState.Out;
                    }
                    break;
                case GMSCState.Out:
                    Timer -= dt;
                    if (Timer <= 0.0f)
                    {
                        Timer = 0.0f;
                        State = GMSCState.In;
                    }
                    break;
                case GMSCState.Showing:
                case GMSCState.ShowingTimed:
                    if (State == GMSCState.Showing && Timer < 1.0f)
                    {
                        Timer += dt;
                        break;
                    }
                    held += dt;
                    if (held >= HoldTime)
                    {
                        State = GMSCState.Out;
                    }
                    break;
            }
        }

        public abstract void DrawPost(PlayerBase p, int PlayerIndex);
    }
}
