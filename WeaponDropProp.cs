/*
 * Manages weapon pickups placed at gem spawn points, kept in a static list shared by all
 * instances. Activation starts a countdown on a free slot in each half of the list, with
 * transporter particles in its last two seconds. Once the countdown runs out, the drop spins and
 * flickers a light, and a player who is near it and facing it can press X to take the weapon.
 * Taking it restarts a 45-unit countdown. Update sets the highlight flags that DrawPost reads.
 * Draw renders the weapon and the opaque meshes, and DrawAlpha renders the jewel additively.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using DataContent;
using IxdaTra;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

//------------------------------------------------------------------------------------------
public sealed class WeaponDropProp : PropModelBase
{
    /// <summary>
    /// Scratch transform rebuilt for each drop in Draw and DrawAlpha.
    /// </summary>
    private Matrix matWorldGem;

    /// <summary>
    /// The list is split in half, and the first inactive slot in each half is activated with the
    /// same weapon and a 3-unit countdown. Only the first half's slot position is returned, or
    /// Vector3.Zero if that half is full. For example, 7 drops give halves 0–2 and 3–6.
    /// </summary>
    public Vector3 ActivateWeaponDrop(WeaponType _type)
    {
        Vector3 returnValue = Vector3.Zero;

        int GEMMID = WeaponDrops.Count / 2;

        for (int i = 0; i < GEMMID; i++)
        {
            if (!WeaponDrops[i].IsActive)
            {
                returnValue = WeaponDrops[i].Position;

                WeaponDrops[i].IsActive = true;
                WeaponDrops[i].RemainingTime = 3.0f;
                WeaponDrops[i].Weapon = _type;

                break;
            }
        }

        for (int i = GEMMID; i < WeaponDrops.Count; i++)
        {
            if (!WeaponDrops[i].IsActive)
            {
                WeaponDrops[i].IsActive = true;
                WeaponDrops[i].RemainingTime = 3.0f;
                WeaponDrops[i].Weapon = _type;

                break;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Static, and replaced by each constructor call, so the latest instance's list serves all.
    /// </summary>
    public static List<WeaponDrop> WeaponDrops;

    //for drawing the weapons
    private static FPSWeaponBase propWeapon;

    public WeaponDropProp()
    {
        matWorldGem = Matrix.Identity;

        Load(PropStatics.PropPowerUP);

        // One drop is created per gem spawn point, all inactive until activated.
        int maxGems = SpawnPoints.GetNumberOfSpawnPoints(SpawnPointType.Gem);

        WeaponDrops = new List<WeaponDrop>(maxGems);

        for (int i = 0; i < maxGems; i++)
        {
            WeaponDrop newGem = new WeaponDrop();
            Vector3 zero = Vector3.Zero;

            // GetNextSpawnPoint writes the drop's Position, and a local throwaway vector fills the
            // second ref argument.
            SpawnPoints.GetNextSpawnPoint(SpawnPointType.Gem, ref newGem.Position,
                ref zero);

            newGem.IsActive = false;
            newGem.IsHighlighted = false;
            newGem.RemainingTime = 0;
            // This gives weapon types SMG to Grenade (7 to 12). Draw indexes weaponPositions with
            // Weapon - SMG, so this range must stay matched with the six entries below.
            newGem.Weapon = (WeaponType)EndGameEngine.randGenerator.Next((int)WeaponType.SMG, (int)WeaponType.MA5D);

            WeaponDrops.Add(newGem);
        }

        // A single weapon model shared by all drops; Draw switches it to each drop's weapon before
        // drawing.
        propWeapon = new FPSWeaponBase();
        propWeapon.LoadContent(0);
        propWeapon.Owner = null;

        // Indexed by Weapon - SMG in Draw, so there must be one entry per weapon in the random
        // range.
        weaponPositions = new Vector3[6];

        weaponPositions[0] = new Vector3(-3, 0, -20);//magnum
        weaponPositions[1] = new Vector3(-3, 0, -20);//laser
        weaponPositions[2] = new Vector3(-3, 0, -26);//rocket
        weaponPositions[3] = new Vector3(-3, 0, -40);//flamethrower
        weaponPositions[4] = new Vector3(-3, 0, -30);//gauss
        weaponPositions[5] = new Vector3(-3, 0, -20);//rail
    }

    //--------------------------------------------------------------------------------------
    private static Vector3 heldWeaponPosition = Vector3.Zero;
    /// <summary>
    /// Passed as the screen position when the prop weapon is drawn.
    /// </summary>
    private static Vector2 heldWeaponZeroPos = Vector2.Zero;
    /// <summary>
    /// Despite its name, Draw uses this to hold the rotated offset of the weapon above the drop.
    /// </summary>
    private static Vector3 weaponScale = new Vector3(0.0f, 90.0f, 0.0f);
    private static Vector2 vecStringPosition = Vector2.Zero;
    private static Rectangle rectButtonX = new Rectangle();
    private static Color pickUpPromptColor = new Color(218, 184, 139);
    private static Color pickUpPromptColorShadow = new Color(92, 46, 22);
    private static Color lightColor = Color.Yellow;

    private static Vector3[] weaponPositions;

    //--------------------------------------------------------------------------------------
    public override void Update(float totalGameTime, int playerNumber = -1)
    {
        // Every other valid player's prompt flag is cleared before the drops are checked, so a flag
        // is only set again while the player is near a visible drop. The controlling player's is
        // cleared by DroneSupport.Update earlier in the frame and may hold a turret's mount zone.
        for (int i = 0; i < 4; i++)
        {
            // Skipping invalid players also skips their flags, which stay as they were.
            if (LevelBaseMenu.Players[i].IsValid && i != (int)EndGameEngine.controllingPlayer.Value)
            {
                LevelBaseMenu.Players[i].OverrideButtonX = false;
            }
        }

        foreach (WeaponDrop g in WeaponDrops)
        {
            if (g.IsActive)
            {
                bool overrideButtonX = false;

                // The countdown is reduced by the value passed as totalGameTime on every call.
                g.RemainingTime -= totalGameTime;

                // Transporter particles show while the countdown is between 2 and 0. For example,
                // a fresh 3-unit activation shows them from 2 down to 0.
                if (g.RemainingTime < 2.0f && g.RemainingTime > 0.0f)
                {
                    EndGameEngine.particles.SpawnTransporter(ref g.Position);
                }

                if (g.RemainingTime <= 0.0f)
                {
                    // SpinAngle is in degrees, which Draw converts, so the drop turns 1 degree per
                    // Update.
                    g.SpinAngle++;

                    heldWeaponPosition = g.Position;
                    heldWeaponPosition.Y += 25.0f;

                    // Flicker scale is random in 0.75–1.0, giving a light radius of 375–500 that
                    // is redrawn each update.
                    g.LightScale = ((float)EndGameEngine.randGenerator.NextDouble()) * 0.25f + 0.75f;

                    LevelBaseMenu.PointLights.AddDynamicPointLight(ref heldWeaponPosition,
                        ref lightColor, g.LightScale * 500.0f, 2000.0f, playerNumber);

                    for (int i = 0; i < 4; i++)
                    {
                        if (LevelBaseMenu.Players[i].IsValid)
                        {
                            Vector3 posDiff = g.Position - LevelBaseMenu.Players[i].vecPosition;

                            float lengthSqr = posDiff.LengthSquared();

                            // The test requires a distance under 170 and a dot product above
                            // lengthSqr × 80. With a unit flat direction this reduces to cosθ > d
                            // × 80 / 28,900. For example, at d = 100 the player must face within
                            // about 74° of the drop, and at d = 170 within about 62°.
                            float dotProd = Vector3.Dot(posDiff, LevelBaseMenu.Players[i].vecFlatDirection * (170.0f * 170.0f));

                            if (lengthSqr < (170.0f * 170.0f) && dotProd > lengthSqr * 80.0f)
                            {
                                overrideButtonX = true;

                                // The player's flag drives their own prompt handling. The local
                                // flag marks the drop highlighted for DrawPost.
                                LevelBaseMenu.Players[i].OverrideButtonX = true;

                                // Requiring X to be down now and up last frame means holding the
                                // button picks up only once.
                                if (LevelBaseMenu.Players[i].currentGamePadState.IsButtonDown(Buttons.X) &&
                                    LevelBaseMenu.Players[i].lastGamePadState.IsButtonUp(Buttons.X))
                                {
                                    // The drop stays active with the same weapon. It is hidden for
                                    // 45 units of countdown, then shows particles and becomes
                                    // available again.
                                    g.RemainingTime = 45.0f;

                                    // A Laser user keeps Laser as primary. Otherwise primary
                                    // becomes the dropped weapon, and secondary always does.
                                    if (LevelBaseMenu.Players[i].currentWeaponType == WeaponType.Laser)
                                    {
                                        LevelBaseMenu.Players[i].PrimaryWeapon = WeaponType.Laser;
                                    }
                                    else
                                    {
                                        LevelBaseMenu.Players[i].PrimaryWeapon = g.Weapon;
                                    }

                                    LevelBaseMenu.Players[i].SecondaryWeapon = g.Weapon;
                                    LevelBaseMenu.Players[i].fpsWeapon.SwitchWeapon(g.Weapon);

                                    // Only the first entry matching the dropped weapon type is
                                    // refilled to full magazine and maximum ammo.
                                    for (int j = 0; j < FPSWeaponBase.weapon.Count; j++)
                                    {
                                        if (FPSWeaponBase.weapon[j].WepType == g.Weapon)
                                        {
                                            FPSWeaponBase.weapon[j].BulletsInMag =
                                                FPSWeaponBase.weapon[j].BulletsMagMax;
                                            FPSWeaponBase.weapon[j].BulletsTotal =
                                                FPSWeaponBase.weapon[j].MaxAmmo;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                g.IsHighlighted = overrideButtonX;
            }
        }
    }

    //--------------------------------------------------------------------------------------
    public override void Draw(PlayerBase data, int playerNum)
    {
        // The view-projection comes from this player's queue, so each viewport draws with its own
        // camera.
        matViewProj = data.mDataQueue[playerNum].view * data.mDataQueue[playerNum].projection;

        foreach (WeaponDrop g in WeaponDrops)
        {
            if (g.IsActive)
            {
                // Drawn only once the countdown is below zero. Update treats exactly zero as
                // available, but Draw does not.
                if (g.RemainingTime < 0.0f)
                {
                    matWorld[playerNum].Translation = g.Position;

                    matWorldGem = Matrix.CreateRotationY(MathHelper.ToRadians(g.SpinAngle));

                    // The weapon's offset is rotated by the spin so it orbits with the drop, and
                    // its height is then fixed at 75.
                    weaponScale = Vector3.Transform(weaponPositions[(int)g.Weapon - (int)WeaponType.SMG], matWorldGem);
                    // XNA applies row-vector matrices left to right: the model is laid flat by the
                    // X rotation, spun by the Y rotation, then scaled by 2. The translation is set
                    // after scaling, so it isn't scaled.
                    matWorldGem = Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * matWorldGem;
                    matWorldGem *= Matrix.CreateScale(2.0f);
                    weaponScale.Y = 75.0f;
                    matWorldGem.Translation = g.Position + weaponScale;

                    propWeapon.SetWeapon(g.Weapon);
                    propWeapon.DrawPlayerWeapon(playerNum, data, data, matWorldGem, heldWeaponZeroPos);

                    // The jewel mesh is skipped here and drawn transparently in DrawAlpha.
                    for (int i = 0; i < propModel.Meshes.Count; i++)
                    {
                        if (propModel.Meshes[i].Name != PropStatics.PropPowerUP_Jewel)
                        {
                            drawMesh = propModel.Meshes[i];

                            for (int j = 0; j < drawMesh.MeshParts.Count; j++)
                            {
                                drawMeshPart = drawMesh.MeshParts[j];

                                drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(drawMeshPart.VertexBuffer,
                                    drawMeshPart.VertexOffset);

                                drawMeshPart.Effect.GraphicsDevice.Indices = drawMeshPart.IndexBuffer;

                                // Lighting uses player 0's position, 20 units up, in every
                                // viewport.
                                eyePosition.X = LevelBaseMenu.Players[0].vecPosition.X;
                                eyePosition.Y = LevelBaseMenu.Players[0].vecPosition.Y + 20.0f;
                                eyePosition.Z = LevelBaseMenu.Players[0].vecPosition.Z;

                                ((PropEffectParams)drawMeshPart.Tag).eyePosition.SetValue(eyePosition);
                                ((PropEffectParams)drawMeshPart.Tag).matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] * matWorld[playerNum]);
                                ((PropEffectParams)drawMeshPart.Tag).matViewProj.SetValue(matViewProj);

                                drawMeshPart.Effect.CurrentTechnique.Passes[0].Apply();

                                drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                    0, 0, drawMeshPart.NumVertices, drawMeshPart.StartIndex,
                                    drawMeshPart.PrimitiveCount);
                            }
                        }
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------------------------------
    public override void DrawAlpha(PlayerBase data, int playerNum)
    {
        matViewProj = data.mDataQueue[playerNum].view * data.mDataQueue[playerNum].projection;

        foreach (WeaponDrop g in WeaponDrops)
        {
            if (g.IsActive)
            {
                if (g.RemainingTime < 0.0f)
                {
                    //Render transparent gem
                    float finalScalar = (g.LightScale * 1.2f) > 1.0f ? 1.0f : (g.LightScale * 1.2f); 

                    // Size follows the flicker from Update, capped at 1. For example, 0.8 gives
                    // 0.96, and 0.9 gives 1.08, capped to 1.
                    matWorldGem = Matrix.CreateScale(finalScalar);
                    matWorldGem.Translation = g.Position;

                    for (int i = 0; i < propModel.Meshes.Count; i++)
                    {
                        if (propModel.Meshes[i].Name == PropStatics.PropPowerUP_Jewel)
                        {
                            drawMesh = propModel.Meshes[i];

                            for (int j = 0; j < drawMesh.MeshParts.Count; j++)
                            {
                                drawMeshPart = drawMesh.MeshParts[j];

                                // Additive blending, no depth writes and no culling are set on the
                                // device and left in place after this method.
                                drawMeshPart.Effect.GraphicsDevice.BlendState = BlendState.Additive;
                                EndGameEngine.GraphicMgr.GraphicsDevice.DepthStencilState = 
                                    EndGameEngine.DepthNoWrite;
                                drawMeshPart.Effect.GraphicsDevice.RasterizerState = 
                                    EndGameEngine.RasterCullNone;

                                drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(drawMeshPart.VertexBuffer,
                                    drawMeshPart.VertexOffset);

                                drawMeshPart.Effect.GraphicsDevice.Indices = drawMeshPart.IndexBuffer;

                                eyePosition.X = LevelBaseMenu.Players[0].vecPosition.X;
                                eyePosition.Y = LevelBaseMenu.Players[0].vecPosition.Y + 20.0f;
                                eyePosition.Z = LevelBaseMenu.Players[0].vecPosition.Z;

                                ((PropEffectParams)drawMeshPart.Tag).eyePosition.SetValue(eyePosition);
                                ((PropEffectParams)drawMeshPart.Tag).matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] * matWorldGem);
                                ((PropEffectParams)drawMeshPart.Tag).matViewProj.SetValue(matViewProj);

                                drawMeshPart.Effect.CurrentTechnique.Passes[10].Apply();

                                drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
                                    0, 0, drawMeshPart.NumVertices, drawMeshPart.StartIndex,
                                    drawMeshPart.PrimitiveCount);
                            }
                        }
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------------------------------
    public override void DrawPost(PlayerBase data, int playerNum)
    {
        // The text scale also feeds the centring and the button offset, so they stay aligned.
        float strScalar = 1.5f;

        // No prompts are drawn while the controlling player's camera is overridden.
        if (!LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideCamera)
        {
            for (int i = 0; i < WeaponDrops.Count; i++)
            {
                if (WeaponDrops[i].IsActive)
                {
                    // Every highlighted, available drop draws a prompt at the same screen spot.
                    if (WeaponDrops[i].RemainingTime <= 0.0f && WeaponDrops[i].IsHighlighted)
                    {
                        Viewport localVP = data.vpViewPort;
                        vecStringPosition.X = (float)localVP.TitleSafeArea.Center.X;
                        vecStringPosition.Y = (float)localVP.TitleSafeArea.Center.Y + 48;
                        // The text is centred by subtracting half its width at 1.5 scale from the
                        // title-safe centre, 48 pixels below the middle.
                        vecStringPosition.X -= Menu.defaultFont.MeasureString("Pick Up Item").X *
                            0.5f * strScalar;

                        rectButtonX.X = (int)vecStringPosition.X + (int)((Menu.defaultFont.MeasureString(
                            "X").X * strScalar)) - 2;

                        rectButtonX.Y = (int)vecStringPosition.Y - 4;
                        rectButtonX.Width = 38;
                        rectButtonX.Height = 38;

                        //draw X-Button
                        Menu.spriteBatch.Begin();

                        // The 38×38 button sits one scaled "X" width, less 2, right of the text
                        // start, and 4 pixels up.
                        Menu.spriteBatch.Draw(Menu.xButton, rectButtonX, Color.White);

                        Vector2 offset = new Vector2(-2.0f, -2.0f);

                        // The negative origin pushes the shadow down and to the right of the main
                        // text drawn next.
                        Menu.spriteBatch.DrawString(Menu.defaultFont, "Pick Up Item", vecStringPosition,
                            pickUpPromptColorShadow, 0.0f, offset, strScalar,
                            SpriteEffects.None, 0);

                        Menu.spriteBatch.DrawString(Menu.defaultFont, "Pick Up Item", vecStringPosition,
                            pickUpPromptColor, 0.0f, Vector2.Zero, strScalar,
                            SpriteEffects.None, 0);

                        Menu.spriteBatch.End();
                    }
                }
            }
        }
    }

    //--------------------------------------------------------------------------------------
    public void ResetWeaponDrops()
    {
        // Only the active and highlight flags are cleared. The countdown, weapon and position are
        // left as they were.
        foreach (WeaponDrop gem in WeaponDrops)
        {
            gem.IsActive = false;
            gem.IsHighlighted = false;
        }
    }
}

//------------------------------------------------------------------------------------------
public sealed class WeaponDrop
{
    /// <summary>
    /// Set by ActivateWeaponDrop and left on after pickup. Only ResetWeaponDrops clears it.
    /// </summary>
    public bool IsActive;
    /// <summary>
    /// Written by Update when a facing player is near; read by DrawPost.
    /// </summary>
    public bool IsHighlighted;

    /// <summary>
    /// Random flicker value set each Update while the drop is available; it scales the light and
    /// the jewel.
    /// </summary>
    public float LightScale;
    /// <summary>
    /// Spin in degrees.
    /// </summary>
    public float SpinAngle;
    /// <summary>
    /// Countdown; a value of zero or below means the drop is available to pick up.
    /// </summary>
    public float RemainingTime;
    public WeaponType Weapon;
    public Vector3 Position;

    public WeaponDrop()
    {
    }
}
