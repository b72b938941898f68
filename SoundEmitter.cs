using DataContent;
using IxdaTra;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Input = Microsoft.Xna.Framework.Input;
using Content = Microsoft.Xna.Framework.Content;
using SkinnedModel;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Sound record whose Cue reference starts null until assigned.
/// </summary>
public sealed class SoundEmitter
{
    public bool IsLooping;
    public float Volume;
    public float Pitch;
    /// <summary>
    /// XNA cues take pan from -1 to 1, but this field does no clamping.
    /// </summary>
    public float Pan;
    public int Priority;
    public Vector3 Location;
    public Vector3 Direction;
    public Cue Sound;
}
