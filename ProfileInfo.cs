/// <summary>
/// Describes one profile: a validity flag with its name, path and hash.
/// </summary>
public struct ProfileInfo
{
    public bool IsValid;
    public string Name;
    public string Path;
    public string Hash;
}
