namespace DataContent
{
    /// <summary>
    /// The surface a ray hit. A ray that hits nothing gives None, also spelled NONE, Empty and
    /// Buggy.
    /// </summary>
    public enum MaterialType
    {
        None,
        Concrete,
        Metal,
        Dirt,
        Wood,

        NONE = None,
        Empty = None,
        Buggy = None
    }
}
