namespace Game
{
    using GameLibrary;

    /// <summary>
    /// One damage entry of an attack: its type and amount. A class, so a body part can lower the
    /// amount that passes on to the next part in place.
    /// </summary>
    public sealed class Damage
    {
        public DamageType mType;
        public float mDamage;

        public Damage(DamageType type, float amount)
        {
            mType = type;
            mDamage = amount;
        }
    }
}
