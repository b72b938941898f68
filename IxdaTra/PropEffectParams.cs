using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Handles to the prop effect's parameters, looked up once by name and kept in each mesh
    /// part's Tag.
    /// </summary>
    public sealed class PropEffectParams
    {
        public EffectParameter eyePosition;
        public EffectParameter matWorld;
        public EffectParameter matViewProj;
        public EffectParameter vecMuzzleFlash;
        public EffectParameter vecUVOffset;

        public PropEffectParams(Effect effect)
        {
            eyePosition = effect.Parameters["eyePosition"];
            matWorld = effect.Parameters["matWorld"];
            matViewProj = effect.Parameters["matViewProj"];
            vecMuzzleFlash = effect.Parameters["vecMuzzleFlash"];
            vecUVOffset = effect.Parameters["vecUVOffset"];
        }
    }
}
