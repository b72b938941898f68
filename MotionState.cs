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
/// Movement record with no logic, so nothing keeps the grounded, jumping and falling flags
/// consistent with each other.
/// </summary>
public sealed class MotionState
{
    public bool IsGrounded;
    public bool IsJumping;
    public bool IsFalling;
    public float Speed;
    public Vector3 Origin;
    /// <summary>
    /// Heading gets no normalization here; it starts as the zero vector.
    /// </summary>
    public Vector3 Heading;
}
