using System;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// Base of the bot states. There is one instance of each state, shared by all bots: Process
    /// hands it the bot to run, and a state hands the bot on with ExitState.
    /// </summary>
    public abstract class AIStateMachine
    {
        public static Random RandGenerator = new Random();
        public static AIStateMachine[] allStates = new AIStateMachine[(int)AIBotStates.NumOf];
        public static HitIndicator[] HitIndicatorArray = new HitIndicator[16];

        /// <summary>
        /// While false, bots hold their fire at the players.
        /// </summary>
        public static bool AttackPlayerEnabled = true;

        protected BaseData baseDataSet;
        protected IntersectSegmentParams segParams = new IntersectSegmentParams();

        protected AIStateMachine(AIBotStates state)
        {
            allStates[(int)state] = this;
        }

        /// <summary>
        /// The game's states are the ones bots run, one for each AIBotStates value.
        /// </summary>
        static AIStateMachine()
        {
            new BotCombatState(AIBotStates.PopOut);
            new BotCoverState(AIBotStates.COVER_POINT);
            new CombatBotState(AIBotStates.Combat);
            new BotCoverAttackState(AIBotStates.WALK);
            new BotCombatRollState(AIBotStates.PRONE);
        }

        public static void SetAttackPlayerEnable(bool enable)
        {
            AttackPlayerEnabled = enable;
        }

        /// <summary>
        /// Puts the bot in that state.
        /// </summary>
        public static void ChangeState(BaseData bot, AIBotStates state)
        {
            allStates[(int)state].Enter(bot);
        }

        /// <summary>
        /// Runs one update of the bot's current state.
        /// </summary>
        public static void Process(BaseData bot, int queue)
        {
            AIStateMachine state = allStates[(int)bot.State];
            state.baseDataSet = bot;
            state.Update(queue);
        }

        protected virtual void Enter(BaseData bot)
        {
            baseDataSet = bot;
            bot.transitionStateTimer = 0.0f;
        }

        protected abstract void Update(int queue);

        protected void ExitState(AIStateMachine next)
        {
            next.Enter(baseDataSet);
        }

        /// <summary>
        /// Shows a hit arrow pointing from the player towards where the shot came from.
        /// </summary>
        public static void AddHitIndicator(PlayerBase player, Vector3 from)
        {
            Vector3 toShooter = from - player.vecPosition;
            float angle = (float)(Math.Atan2(toShooter.X, -toShooter.Z) - Math.Atan2(player.vecDirection.X, -player.vecDirection.Z));
            for (int i = 0; i < HitIndicatorArray.Length; i++)
            {
                if (HitIndicatorArray[i].AlphaTimer <= 0)
                {
                    HitIndicatorArray[i].AlphaTimer = 1.0f;
                    HitIndicatorArray[i].DirectionAngle = angle;
                    return;
                }
            }
        }
    }
}
