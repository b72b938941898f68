namespace IxdaTra
{
    /// <summary>
    /// The passes the level is drawn in.
    /// </summary>
    public enum RenderPass
    {
        Pass0_GBuffer,
        Pass1_Shadow,
        Pass3_Object,
        Pass4_Depth,
        Pass5_Post,
        Pass7_Menu,
        Pass8_Level_Menu
    }
}
