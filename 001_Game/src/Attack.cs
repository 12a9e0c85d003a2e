/*
 * Builds the damage of one strike once, in the constructor, from a weapon, an attack definition, a
 * base damage and a velocity, and then only exposes the results. Attacks that need ammo take their
 * damage types from the ammo definition and scale each by the weapon's projectile damage. Other
 * attacks take their types from the attack definition; physical ones are scaled by the weapon's
 * physical damage at the given velocity, and the rest keep the scaled base damage unchanged.
 */
namespace Game
{
    using System.Collections.Generic;
    using GameLibrary;

    public sealed class Attack
    {
        private Weapon weapon;
        private AttackDef attackDef;
        private List<Damage> damages;
        private WeaponStatusEffectType statusEffect;

        public Attack(Weapon weapon, AttackDef attackDef, float baseDamage, float velocity)
        {
            this.weapon = weapon;
            this.attackDef = attackDef;
            statusEffect = weapon.WeaponDef.StatusEffect;
            // Scaling happens before any entry is made, so every damage entry carries it; for
            // example, a base of 10 with a DamageScale of 1.5 becomes 15.
            baseDamage *= this.attackDef.DamageScale;
            damages = new List<Damage>();
            if (this.attackDef.RequiresAmmo)
            {
                var gameDefs = GnomanEmpire.Instance.GameDefs;
                // The ammo definition is found by mapping the weapon's ammo item ID to an ammo ID.
                // The velocity argument is not used on this branch.
                var ammoDef = gameDefs.AmmoDef(gameDefs.ItemSettings.ItemIDToAmmoID(this.weapon.WeaponDef.AmmoItemID));
                foreach (var damageType in ammoDef.DamageTypes)
                    damages.Add(new Damage(damageType, baseDamage * this.weapon.CalculateProjectileDamage(ammoDef, damageType)));
            }
            else
            {
                foreach (var damageType in attackDef.DamageTypes)
                {
                    // The physical check does not depend on the damage type, so within one attack
                    // all entries take the same branch.
                    if (this.attackDef.IsPhysicalAttack())
                        damages.Add(new Damage(damageType, baseDamage * this.weapon.CalculatePhysicalDamage(damageType, velocity)));
                    else
                        damages.Add(new Damage(damageType, baseDamage));
                }
            }
        }

        public Weapon Weapon
        {
            get
            {
                return weapon;
            }
        }

        public AttackDef AttackDef
        {
            get
            {
                return attackDef;
            }
        }

        public List<Damage> Damages
        {
            get
            {
                return damages;
            }
        }

        public WeaponStatusEffectType StatusEffect
        {
            get
            {
                return statusEffect;
            }
        }
    }
}
