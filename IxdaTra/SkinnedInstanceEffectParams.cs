/*
 * Looks up a skinned, instanced effect's parameters and its AnimInstance technique by name once,
 * keeping the handles in public fields for other code to set. The constructor ends by calling
 * SetConstants, which writes fixed light values. It also reads static scene values from
 * LevelBaseMenu and LevelOutside.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    public class SkinnedInstanceEffectParams
    {
        public EffectParameter EnvMap0,
            TextureShadowMap,
            vecLightColor,
            vecAmbientLightColor,
            vecLightPosition,
            fSpecularPower,
            fReflectiveness,
            matTexProj,
            matView,
            matProj,
            vecFPSLightPos,
            vecFPSLightColor,
            matSkinnedWorldTransform,
            matBones,
            currentFrame,
            InstanceTransforms,
            InstanceAnimFrame,
            VertexCount,
            vecMuzzleFlash,
            AnimationTextureMap,
            animationBoneFrame;
        public EffectTechnique AnimInstance;

        /// <summary>
        /// Fetches every handle before SetConstants runs, since that method writes through EnvMap0
        /// and four others.
        /// </summary>
        public SkinnedInstanceEffectParams(Effect e)
        {
            EnvMap0 = e.Parameters["EnvMap0"];
            TextureShadowMap = e.Parameters["TextureShadowMap"];
            vecLightColor = e.Parameters["vecLightColor"];
            vecAmbientLightColor = e.Parameters["vecAmbientLightColor"];
            vecLightPosition = e.Parameters["vecLightPosition"];
            fSpecularPower = e.Parameters["fSpecularPower"];
            fReflectiveness = e.Parameters["fReflectiveness"];
            matTexProj = e.Parameters["matTexProj"];
            matView = e.Parameters["matView"];
            matProj = e.Parameters["matProj"];
            vecFPSLightPos = e.Parameters["vecFPSLightPos"];
            vecFPSLightColor = e.Parameters["vecFPSLightColor"];
            matSkinnedWorldTransform = e.Parameters["matSkinnedWorldTransform"];
            matBones = e.Parameters["matBones"];
            currentFrame = e.Parameters["currentFrame"];
            InstanceTransforms = e.Parameters["InstanceTransforms"];
            InstanceAnimFrame = e.Parameters["InstanceAnimFrame"];
            VertexCount = e.Parameters["VertexCount"];
            vecMuzzleFlash = e.Parameters["vecMuzzleFlash"];
            AnimationTextureMap = e.Parameters["AnimationTextureMap"];
            animationBoneFrame = e.Parameters["animationBoneFrame"];
            AnimInstance = e.Techniques["AnimInstance"];
            SetConstants();
        }

        /// <summary>
        /// Pushes white light, a faintly blue ambient colour and specular power 2. Only EnvMap0 is
        /// checked for a null handle, so the effect must declare the other four parameters set
        /// here. Calling it again picks up the current static environment map and sun position.
        /// </summary>
        public void SetConstants()
        {
            Vector4 LightColor = new Vector4(
                1, 1, 1, 1);
            Vector4 AmbientLightColor = new Vector4(
                0.35f, 0.35f, 0.40f, 1);

            if (EnvMap0 != null)
                EnvMap0.SetValue(LevelBaseMenu.EnvMap);

            vecLightPosition.SetValue(LevelOutside.SunPosition);
            fSpecularPower.SetValue(2.0f);
            vecLightColor.SetValue(LightColor);
            vecAmbientLightColor.SetValue(AmbientLightColor);
        }
    }
}
