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
/// A rocket fired from a manned turret (DroneSupport.rockets): whether it flies, the seconds it
/// has left, its speed in units per frame, how hard it turns toward its target (-1 none, a
/// missile index, or 255 the boss aim point), where it is and heads, and its flight cue, which
/// starts null until assigned.
/// </summary>
public sealed class SoundEmitter
{
    public bool InFlight;
    public float Life;
    public float Speed;
    public float Homing;
    public int Target;
    public Vector3 Location;
    public Vector3 Direction;
    public Cue Sound;
}
