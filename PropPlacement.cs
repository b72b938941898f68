/*
 * Holds one prop's placement (position, facing, scale, offset, rotation, size) and its state, read
 * and set through the two State overloads; setting the state to zero or below starts a short fade.
 */
using Microsoft.Xna.Framework;

using IxdaTra;

/// -------------------------------------------------------------------------------------
/// <summary>
/// holds placement and state information about a prop
/// </summary>
/// -------------------------------------------------------------------------------------
public sealed class PropPlacement
{
    /// <summary>
    /// This is read and written only through the State overloads.
    /// </summary>
    private int occupied;
    public float fadeTimer = 0.0f;
    public MissileState missileState;
    public float width;
    public float depth;
    public float rotation;
    public float opacity;
    public int index;
    public Vector3 position;
    public Vector3 direction;
    public Vector3 scale;
    public Vector3 offset;
    public PropModelBase model;

    public int State() { return this.occupied; }
    public void State(int flag)
    {
        this.occupied = flag;
        
        if (this.occupied <= 0 && this.occupied != 255)
        {
            // A flag of 0 or -1 sets fadeTimer to 0.1, while a positive flag leaves it as it was.
            fadeTimer = 0.1f;
        }
    }
}
