using System.Collections.Generic;

// A mesh of a model in content.txt: its name, its bone's translation and its triangles.
public class Mesh
{
    public string Name;
    public float[] At = new float[3];
    public List<float[]> Tris = new List<float[]>();
}
