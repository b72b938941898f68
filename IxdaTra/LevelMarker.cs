using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// A marker placed in a level model: a mesh named "prefix_Kind_NN", standing where its bone
    /// puts it.
    /// </summary>
    public sealed class LevelMarker
    {
        public string Kind;
        public int Number;
        public Vector3 Position;

        /// <summary>
        /// The model's markers with that prefix, in the order of their numbers.
        /// </summary>
        public static List<LevelMarker> Read(Model model, string prefix)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            List<LevelMarker> markers = new List<LevelMarker>();
            for (int i = 0; i < model.Meshes.Count; i++)
            {
                string[] parts = model.Meshes[i].Name.Split('_');
                int number;
                if (parts.Length != 3 || parts[0] != prefix || !int.TryParse(parts[2], out number))
                {
                    continue;
                }
                LevelMarker marker = new LevelMarker();
                marker.Kind = parts[1];
                marker.Number = number;
                marker.Position = transforms[model.Meshes[i].ParentBone.Index].Translation;
                markers.Add(marker);
            }
            markers.Sort(delegate (LevelMarker a, LevelMarker b) { return a.Number.CompareTo(b.Number); });
            return markers;
        }
    }
}
