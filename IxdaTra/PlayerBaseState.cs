using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// A player in a match: lives left, whether it has spawned, and the bot its aim assist holds.
    /// A player with no lives left stays down.
    /// </summary>
    public sealed class PlayerBaseState : PlayerBase
    {
        public int NumberLives = 4;
        public bool Spawned;
        public BaseData AimAssistTarget;
        public float AimAssistTimer;

        protected override bool CanRespawn()
        {
            return NumberLives > 0;
        }

        public override void ProcessDeath(DamegePacketType type, ref Vector3 direction)
        {
            NumberLives--;
            base.ProcessDeath(type, ref direction);
        }

        /// <summary>
        /// Keeps the aim assist's bot for a moment after the aim leaves it.
        /// </summary>
        public override void Update(GameTime time, int queue)
        {
            base.Update(time, queue);
            Spawned = Spawned || Health > 0.0f;
            AimAssistTimer -= EndGameEngine.currentTimeStep;
            if (AimAssist && AIBase.Owner != null && Health > 0.0f)
            {
                Vector3 toTarget = Vector3.Zero;
                BaseData target = AIBase.Owner.OwnerGetAimAssistVector(queue, this, ref toTarget);
                if (target != null)
                {
                    AimAssistTarget = target;
                    AimAssistTimer = 0.5f;
                }
            }
            if (AimAssistTimer <= 0.0f)
            {
                AimAssistTarget = null;
            }
        }
    }
}
