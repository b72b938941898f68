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
/// A turret shot (DroneSupport.lasers): whether it flies, whether the player or an unmanned
/// turret fired it, the seconds it has left, and where it is and heads.
/// </summary>
public sealed class MotionState
{
    public bool InFlight;
    public bool FromPlayer;
    public bool FromTurret;
    public float Life;
    public Vector3 Origin;
    /// <summary>
    /// Heading gets no normalization here; it starts as the zero vector.
    /// </summary>
    public Vector3 Heading;
}
