/*
 * Turns the controlling player's right trigger into fire from a bot weapon held in front of an
 * overridden player camera. Initialize must run first, because it creates the BaseData and
 * BotWeapon that the other methods use. Each UpdateAim hands the weapon the matrix built on the
 * previous call, fires and adds recoil, tracks heat with an overheat lockout and clamps the view
 * angles. It then computes the camera position, direction, up vector and field of view, and
 * rebuilds the weapon matrix. Draw and DrawMuzzleFlash pass the heat level to the weapon;
 * heatLevel is static, so all instances share it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxdaTra;

public sealed class BotWeaponController
{
    private BotWeapon weapon;
    private BaseData botData;

    /// <summary>
    /// Heat rises 0.35 per shot and falls 2 per unit of time. Above 12, firing locks until heat
    /// drops below 3, so a lockout needs 9 units of cooling, which takes 4.5 units of time.
    /// </summary>
    public static float overheatResetLevel = 3;
    public static float overheatLimit = 12;

    public static float heatLevel = 0;
    /// <summary>
    /// needTriggerRelease holds the previous tick's fire request, so a held trigger gets lighter
    /// vibration than the first shot.
    /// </summary>
    private bool needTriggerRelease;
    private bool overheated;

    private Vector3 pushInPos = new Vector3(-20, 380, 680);
    private Vector3 vecWepAim = Vector3.Zero;

    private Matrix wepMatrix = Matrix.Identity;

    private float pushDistance = 1;
    private float pushOutDistance = 10;
    private float pushRoll = 1.81f;

    private float moveBackRoll = 15;
    private float moveBackRollTarget = 12.3f;
    private float moveBackForward = 15;

    private float visorYPos = 46;
    private float visorYPosTarget = 61;

    private float cameraHeight = 380;
    private float cameraHeightSighted = 377;

    private Matrix[] posmatrix = new Matrix[32];

    private static Matrix MatWepScale = Matrix.CreateScale(0.7f);

    private static Vector2 vecParams = Vector2.Zero;

    #region UPDATE
    public void Initialize()
    {
        // Creates the BaseData and BotWeapon that UpdateAim and Draw rely on, and the weapon
        // starts as an M1911 with firing off.
        botData = new BaseData(false);
        weapon = new BotWeapon(botData);
        weapon.CurrentWeaponType = DataContent.WeaponType.M1911;
        weapon.FireWeapon = false;
        weapon.Reset();
    }

    public void UpdateAim(float time, int ID)
    {
        Matrix matYaw = Matrix.Identity;
        Matrix matRot = Matrix.Identity;
        Vector3 vecDir = Vector3.Zero;
        Vector3 axis = Vector3.Zero;
        Vector3 vecYawAxis = Vector3.UnitY;
        Vector3 vecShotFrom = Vector3.Zero;

        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].fpsWeapon.CanSightWeaponOverride = false;

        //update matrix of model
        weapon.WeaponMatrix[ID] = wepMatrix;

        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideButtonTriggerRight = true;
        // A shot is requested only while the trigger is held and the weapon is not locked out by
        // overheating; overheated is set from the heat level further down, so this reads the
        // value from the previous frame.
        weapon.FireWeapon = (!overheated && LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].currentGamePadState.IsButtonDown(Buttons.RightTrigger));

        botData.DistanceScalar = 0;
        weapon.UpdateWeapon(time, ID);

        // TargetDirection comes from the Down axis of the matrix built on the previous call. The
        // shot ray below travels along it for up to 3000 units.
        botData.TargetDirection = Vector3.Normalize(wepMatrix.Down);

        //endless ammo
        weapon.BulletsInMag = weapon.CurrentWeapon.BulletsMagMax;

        if (weapon.shotFired)
        {
            // Each shot lowers Angles.Y by 0.25 and moves Angles.X by a random amount in [-1, 1).
            // The clamps further down keep the kicked angles in range.
            heatLevel += 0.35f;

            //new rotation effect through shooting
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.Y -= 0.25f;
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X += ((float)EndGameEngine.randGenerator.NextDouble() - 0.5f) * 2.0f;

            //vibration
            if (needTriggerRelease)
            {
                ControllerBase.SetVibration(EndGameEngine.controllingPlayer.Value, 0.125f, 0.125f, 0.7f, 0.7f);
            }
            else
            {
                ControllerBase.SetVibration(EndGameEngine.controllingPlayer.Value, 0.2f, 0.2f, 1, 1);
            }

            vecShotFrom = wepMatrix.Translation;
            AIBase.RayCast(ID, ref vecShotFrom, ref botData.TargetDirection, weapon.CurrentWeapon, 3000);
        }

        heatLevel -= time * 2.0f;
        heatLevel = (heatLevel < 0.0f) ? 0.0f : heatLevel;

        // When heat overshoots, it is held at the limit. overheated then stays set until heat
        // falls below overheatResetLevel, and between the two levels the flag keeps its last
        // value.
        if (heatLevel > overheatLimit)
        {
            overheated = true;
            heatLevel = overheatLimit;
            EndGameEngine.SoundBnk.GetCue("recoilstop").Play(); //recoil stop
        }
        else if (heatLevel < overheatResetLevel)
            overheated = false;

        needTriggerRelease = weapon.FireWeapon;

        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverridePosition = true;   //body movement
        bool SightWeapon = LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].isSighted[ID];

        // Angles.X is kept between -160 and -20 degrees, while Angles.Y is only capped above, at
        // 15.
        if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X < -160)
        {
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X = -160;
        }
        if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X > -20)
        {
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X = -20;
        }
        if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.Y > 15)
        {
            LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.Y = 15;
        }

        Matrix.CreateRotationY(MathHelper.ToRadians(LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X), out matYaw);

        //yaw rotations in model space
        vecYawAxis = Vector3.UnitY;
        // vecDir starts as UnitX and is turned by Angles.X degrees about world Y. It is then
        // turned by Angles.Y degrees about the horizontal axis perpendicular to it, and that axis
        // crossed with vecDir also gives the camera's up vector.
        Matrix.CreateFromAxisAngle(ref vecYawAxis, MathHelper.ToRadians(LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.X), out matYaw);

        vecDir = Vector3.UnitX;
        Vector3.Transform(ref vecDir, ref matYaw, out vecDir);

        Vector3.Cross(ref vecYawAxis, ref vecDir, out axis);
        Matrix.CreateFromAxisAngle(ref axis, MathHelper.ToRadians(LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].Angles.Y), out matRot);

        Vector3.Transform(ref vecDir, ref matRot, out vecDir);

        vecDir.Normalize();

        float heightTarget = SightWeapon ? cameraHeightSighted : cameraHeight;
        // Both lerps move 75% toward their target per tick. The visor offset starts at 46 but
        // targets -46 or -61, so the first unsighted tick gives -23 and the next gives -40.25. A
        // shot adds a further -1.
        pushInPos.Y = MathHelper.Lerp(pushInPos.Y, heightTarget, 0.75f);
        float visorTarget = SightWeapon ? -visorYPosTarget : -46;
        visorYPos = MathHelper.Lerp(visorYPos, visorTarget, 0.75f);
        visorYPos = weapon.shotFired ? (visorYPos - 1) : visorYPos;

        // A negative visor offset places the camera behind pushInPos along the view direction, 46
        // units back once it has settled unsighted.
        Vector3 camPosition = pushInPos + vecDir * visorYPos;

        //final vectors to override
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverridePos = camPosition;   //override acutal position
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideDir = vecDir;
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideUp = Vector3.Cross(vecDir, axis);

        //pos for model and ai
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecPosition = camPosition;
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].vecDirection = vecDir;

        //fov
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].OverrideProjection = SightWeapon;
        LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].ZoomOverride = SightWeapon ? (MathHelper.Pi / 6) : (MathHelper.PiOver4);

        //weapon/model position
        vecWepAim = Vector3.Lerp(vecWepAim * 100, vecDir * 100, 0.75f);

        vecWepAim.Normalize();

        // Right and Up are rebuilt from the aim and world up so that the basis is orthogonal. The
        // matrix is then turned -90° about Right and 180° about reversed Forward, and the
        // resulting Down axis becomes the next tick's shot direction.
        wepMatrix.Forward = vecWepAim;      // x
        wepMatrix.Up = Vector3.UnitY;       //y

        //compute the right axis for world    
        Vector3 rightAxis = Vector3.Cross(wepMatrix.Forward, wepMatrix.Up); //cross product between Forward and UnitY  
        rightAxis.Normalize();

        //assigment conpuated cross axis to right axis   
        wepMatrix.Right = rightAxis;

        wepMatrix.Up = -Vector3.Cross(wepMatrix.Forward, wepMatrix.Right);

        wepMatrix *= Matrix.CreateFromAxisAngle(wepMatrix.Right, MathHelper.ToRadians(-90));
        wepMatrix *= Matrix.CreateFromAxisAngle(-wepMatrix.Forward, MathHelper.ToRadians(180));

        // The weapon settles 5 units ahead when unsighted or 10 when sighted. Each shot pulls it
        // back 2.5 units, which the lerp recovers over later ticks.
        float pushTarget = SightWeapon ? pushOutDistance : 5;
        pushDistance = MathHelper.Lerp(pushDistance, pushTarget, 0.75f);

        pushDistance = weapon.shotFired ? (pushDistance - 2.5f) : pushDistance;

        Vector3 weaponPosition = camPosition + vecWepAim * pushDistance;  //end position

        float moveBackTarget = SightWeapon ? moveBackRollTarget : moveBackRoll;
        moveBackForward = MathHelper.Lerp(moveBackForward, moveBackTarget, 0.8f);

        // Forward here is the rotated matrix axis, not vecWepAim. The model is offset along it by
        // moveBackForward and by 1.81 units against Right.
        wepMatrix.Translation = weaponPosition + wepMatrix.Forward * moveBackForward + wepMatrix.Right * -pushRoll;
    }

    public void Draw(PlayerBase player, int ID)
    {
        Matrix sm = Matrix.Identity;
        // Heat, which runs from 0 to 12, reaches the weapon as 0 to 1.2. X is 40 when sighted and
        // 25 otherwise, and vecParams is static, so every instance shares it.
        vecParams.Y = heatLevel * 0.1f;

        if (LevelBaseMenu.Players[(int)EndGameEngine.controllingPlayer.Value].isSighted[ID])
            vecParams.X = 40;
        else
            vecParams.X = 25;

        weapon.Draw(ID, player, ref sm, vecParams);
    }

    public void DrawMuzzleFlash(PlayerBase player, int ID)
    {
        // The flash is drawn only on ticks where UpdateAim fired a shot.
        if (weapon.shotFired)
        {
            weapon.DrawMuzzleFlash(ID, player, heatLevel * 0.1f);
        }
    }

    public void OnTick(int ID)
    {
    }

    #endregion
}
