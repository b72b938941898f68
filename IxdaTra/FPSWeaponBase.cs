using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// A first-person weapon: the one in its owner's hands, which it fires, reloads and draws.
    /// weapon holds one shared entry of stats and ammunition for each weapon type; RPGRockets is
    /// the pool of enemy rockets, flown by the controlling player's weapon update.
    /// </summary>
    public sealed class FPSWeaponBase
    {
        public static List<WeaponData> weapon = new List<WeaponData>();
        public static RocketPool RPGRockets = new RocketPool();
        public static Model WeaponModel;

        /// <summary>
        /// Seconds a switched weapon takes to come up.
        /// </summary>
        public const float SwitchTime = 0.5f;

        public PlayerBase Owner;
        public WeaponData CurrentWeapon;
        public WeaponType CurWeaponType = WeaponType.AssaultRifle;
        public bool CanSightWeaponOverride;

        private float fireTimer;
        private float reloadTimer;
        private float switchTimer;
        private float flashTimer;

        static FPSWeaponBase()
        {
            WeaponType[] types = (WeaponType[])System.Enum.GetValues(typeof(WeaponType));
            for (int i = 0; i < types.Length; i++)
            {
                if (types[i] != WeaponType.NumOf)
                {
                    weapon.Add(WeaponData.Create(types[i]));
                }
            }
        }

        public static void PreLoad()
        {
            WeaponModel = EndGameEngine.GameAssetMgr.Load<Model>("models/weapons/weapon");
        }

        /// <summary>
        /// Loads the weapon models (once for all weapons) and takes up the current weapon.
        /// </summary>
        public void LoadContent(int index)
        {
            if (WeaponModel == null)
            {
                PreLoad();
            }
            SetWeapon(CurWeaponType);
        }

        public static WeaponData SharedWeapon(WeaponType type)
        {
            for (int i = 0; i < weapon.Count; i++)
            {
                if (weapon[i].WepType == type)
                {
                    return weapon[i];
                }
            }
            return weapon[weapon.Count - 1];
        }

        public void SetWeapon(WeaponType type)
        {
            CurWeaponType = type;
            CurrentWeapon = SharedWeapon(type);
        }

        /// <summary>
        /// Takes up another weapon; it cannot fire until it is up.
        /// </summary>
        public void SwitchWeapon(WeaponType type)
        {
            SetWeapon(type);
            switchTimer = SwitchTime;
            reloadTimer = 0.0f;
        }

        /// <summary>
        /// Fires when asked and ready: a grenade in grenade mode, else a shot down the owner's aim
        /// that the level's owner tests against its bots. An empty magazine reloads from the
        /// reserve by itself.
        /// </summary>
        public void Update(float elapsed, int queue, bool fire)
        {
            fireTimer -= elapsed;
            switchTimer -= elapsed;
            flashTimer -= elapsed;
            if (Owner != null && EndGameEngine.controllingPlayer.HasValue && Owner.playerIndex == EndGameEngine.controllingPlayer.Value)
            {
                RPGRockets.Update(elapsed, queue);
            }
            if (CurrentWeapon == null)
            {
                SetWeapon(CurWeaponType);
            }
            if (reloadTimer > 0.0f)
            {
                reloadTimer -= elapsed;
                if (reloadTimer <= 0.0f)
                {
                    int refill = System.Math.Min(CurrentWeapon.BulletsMagMax - CurrentWeapon.BulletsInMag, CurrentWeapon.BulletsTotal);
                    CurrentWeapon.BulletsInMag += refill;
                    CurrentWeapon.BulletsTotal -= refill;
                }
                return;
            }
            if (!fire || fireTimer > 0.0f || switchTimer > 0.0f)
            {
                return;
            }
            if (CurrentWeapon.NaderToggled || CurrentWeapon.WepType == WeaponType.Grenade)
            {
                ThrowGrenade(queue);
                return;
            }
            if (CurrentWeapon.BulletsInMag <= 0)
            {
                if (CurrentWeapon.BulletsTotal > 0)
                {
                    reloadTimer = CurrentWeapon.ReloadTime;
                }
                return;
            }
            CurrentWeapon.BulletsInMag--;
            fireTimer = CurrentWeapon.FireDelay;
            flashTimer = 0.05f;
            Owner.CurrentBulletsFiredCount++;
            Vector3 eye = Owner.mDataQueue[queue].cameraPos;
            Vector3 aim = Owner.vecDirection;
            AIBase.RayCast(queue, ref eye, ref aim, CurrentWeapon, 5800.0f * CurrentWeapon.MaxRangeRatio);
        }

        private void ThrowGrenade(int queue)
        {
            WeaponData grenades = SharedWeapon(WeaponType.Grenade);
            if (grenades.BulletsTotal <= 0)
            {
                return;
            }
            grenades.BulletsTotal--;
            fireTimer = grenades.FireDelay;
            Vector3 velocity = (Owner.vecDirection + Vector3.Up * 0.3f) * 1200.0f;
            GrenadeBase.Throw((int)Owner.playerIndex, Owner.vecPosition, velocity);
        }

        /// <summary>
        /// Where the weapon sits in its owner's hands: a little right of and below the eye,
        /// pointing along the view.
        /// </summary>
        public Matrix HandMatrix(PlayerBase player, int queue)
        {
            Matrix hand = Matrix.Invert(player.mDataQueue[queue].view);
            hand.Translation += hand.Right * 12.0f - hand.Up * 10.0f + hand.Forward * 20.0f;
            return hand;
        }

        public void DrawPlayerWeapon(int queue, PlayerBase viewer, PlayerBase owner, Matrix world, Vector2 shaderParams)
        {
            EndGameEngine.MaterialEffectParams material = EndGameEngine.MaterialParams;
            material.matWorld.SetValue(world);
            material.matViewProj.SetValue(viewer.mDataQueue[queue].view * viewer.mDataQueue[queue].projection);
            EndGameEngine.DrawModel(WeaponModel, EndGameEngine.MaterialEffect);
        }

        /// <summary>
        /// The weapon in the depth pass, where it casts its shadow.
        /// </summary>
        public void DrawDepth(int queue, PlayerBase player)
        {
            DrawPlayerWeapon(queue, player, player, HandMatrix(player, queue), Vector2.Zero);
        }

        /// <summary>
        /// A flash at the muzzle for a moment after each shot.
        /// </summary>
        public void DrawMuzzleFlash(int queue, PlayerBase player)
        {
            if (flashTimer <= 0.0f)
            {
                return;
            }
            Rectangle bounds = player.vpViewPort.Bounds;
            Menu.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            Menu.spriteBatch.Draw(LevelBaseMenu.texWhite, new Rectangle(bounds.Center.X + bounds.Width / 10, bounds.Center.Y + bounds.Height / 8, 24, 24), Color.Yellow);
            Menu.spriteBatch.End();
        }
    }
}
