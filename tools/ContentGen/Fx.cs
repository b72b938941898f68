using System.Collections.Generic;

// An effect of content.txt: its parameters, techniques, transform and colour.
public class Fx
{
    public string Name;
    public bool Load;
    public List<string[]> Params = new List<string[]>();
    public List<string[]> Techniques = new List<string[]>();
    public string[] Transform = new string[1];
    public string Color = "0.5,0.5,0.5,1.0";

    // Index of the parameter of that name, or -1.
    public int ParamIndex(string name)
    {
        for (int i = 0; i < Params.Count; i++)
        {
            if (Params[i][1] == name)
            {
                return i;
            }
        }
        return -1;
    }
}
