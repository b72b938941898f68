using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// The level's trigger zones ("trigger_Building_01", "trigger_Target_01" markers; a zone
    /// reaches as far as its marker mesh).
    /// </summary>
    public static class TriggerPoints
    {
        public static List<TriggerData> Triggers = new List<TriggerData>();

        public static void LoadContent(Model model)
        {
            Triggers.Clear();
            List<LevelMarker> markers = LevelMarker.Read(model, "trigger");
            for (int i = 0; i < markers.Count; i++)
            {
                TriggerObjectType type;
                if (!Enum.TryParse(markers[i].Kind, out type) || type == TriggerObjectType.NumOf)
                {
                    type = TriggerObjectType.Undeclared;
                }
                TriggerData trigger = new TriggerData();
                trigger.Type = type;
                trigger.Position = markers[i].Position;
                trigger.Radius = markers[i].Radius;
                Triggers.Add(trigger);
            }
        }

        /// <summary>
        /// Marks the zones a playing player stands in.
        /// </summary>
        public static void Update(GameTime time)
        {
            for (int t = 0; t < Triggers.Count; t++)
            {
                TriggerData trigger = Triggers[t];
                trigger.IsTriggered = false;
                if (trigger.Type == TriggerObjectType.Target && !TriggerData.TargetsActive)
                {
                    continue;
                }
                for (int p = 0; p < LevelBaseMenu.Players.Length; p++)
                {
                    PlayerBase player = LevelBaseMenu.Players[p];
                    if (player.IsValid && (player.vecPosition - trigger.Position).LengthSquared() < trigger.Radius * trigger.Radius)
                    {
                        trigger.IsTriggered = true;
                    }
                }
            }
        }
    }
}
