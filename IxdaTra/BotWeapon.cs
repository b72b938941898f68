using Microsoft.Xna.Framework;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// A bot's gun: it fires while FireWeapon is set, at its weapon's rate, until the magazine is
    /// empty. A bot's shot hits the player it targets by chance, less often at higher difficulty
    /// levels missed and less often when the player is pinned down.
    /// </summary>
    public sealed class BotWeapon
    {
        public static int DifficultyLevel = 0;
        public static float PinnedDownAccuracey = 1.0f;

        public WeaponData CurrentWeapon;
        public bool FireWeapon;
        public bool shotFired;
        public bool IsReloading;
        public Matrix[] WeaponMatrix = new Matrix[] { Matrix.Identity, Matrix.Identity };

        private BaseData owner;
        private float fireTimer;
        private float reloadTimer;

        public BotWeapon(BaseData ownerData)
        {
            owner = ownerData;
            CurrentWeapon = WeaponData.Create(WeaponType.MA5D);
        }

        public WeaponType CurrentWeaponType
        {
            get { return CurrentWeapon.WepType; }
            set { CurrentWeapon = WeaponData.Create(value); }
        }

        public int BulletsInMag
        {
            get { return CurrentWeapon.BulletsInMag; }
            set { CurrentWeapon.BulletsInMag = value; }
        }

        /// <summary>
        /// A full magazine, not firing and not reloading.
        /// </summary>
        public void Reset()
        {
            CurrentWeapon = WeaponData.Create(CurrentWeapon.WepType);
            FireWeapon = false;
            shotFired = false;
            IsReloading = false;
            fireTimer = 0.0f;
        }

        public void Reload()
        {
            if (!IsReloading && CurrentWeapon.BulletsInMag < CurrentWeapon.BulletsMagMax)
            {
                IsReloading = true;
                reloadTimer = CurrentWeapon.ReloadTime;
            }
        }

        /// <summary>
        /// Runs the reload, or fires one shot when the trigger is held and the gun is ready.
        /// A bot's magazine refills in full: bots do not run out of ammunition.
        /// </summary>
        public void UpdateWeapon(float dt, int id)
        {
            shotFired = false;
            fireTimer -= dt;
            if (IsReloading)
            {
                reloadTimer -= dt;
                if (reloadTimer <= 0.0f)
                {
                    IsReloading = false;
                    CurrentWeapon.BulletsInMag = CurrentWeapon.BulletsMagMax;
                }
                return;
            }
            if (FireWeapon && fireTimer <= 0.0f && CurrentWeapon.BulletsInMag > 0)
            {
                CurrentWeapon.BulletsInMag--;
                fireTimer = CurrentWeapon.FireDelay;
                shotFired = true;
                if (owner.isAttackModel)
                {
                    ShootAtTarget();
                }
            }
        }

        /// <summary>
        /// The chance to hit is 30% plus 15% a difficulty level, scaled down to a quarter as the
        /// player stays pinned down, and down with range.
        /// </summary>
        private void ShootAtTarget()
        {
            PlayerBase player = owner.TargetPlayer;
            if (player == null || !owner.HaveSight || !AIStateMachine.AttackPlayerEnabled || player.Health <= 0)
            {
                return;
            }
            float range = 5800.0f * CurrentWeapon.MaxRangeRatio;
            float chance = (0.3f + 0.15f * DifficultyLevel) * (0.25f + 0.75f * PinnedDownAccuracey)
                * (1.0f - MathHelper.Clamp(owner.DistTargetSqr / (range * range), 0.0f, 1.0f));
            if (BaseData.RandGenerator.NextDouble() < chance)
            {
                player.Health -= CurrentWeapon.Damage * 0.25f;
                AIStateMachine.AddHitIndicator(player, owner.Position);
                if (player.Health <= 0.0f)
                {
                    Vector3 direction = owner.TargetDirection;
                    player.ProcessDeath(DamegePacketType.Bullet, ref direction);
                }
            }
        }
    }
}
