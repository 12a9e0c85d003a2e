namespace Game
{
    /// <summary>
    /// The game's own tuning values for happiness, combat worth and pumps, read by name.
    /// Happiness runs from MinHappinessLevel to MaxHappinessLevel and drifts to neutral.
    /// </summary>
    public static class GameConfigUtils
    {
        public const float MinHappinessLevel = 0f;
        public const float MaxHappinessLevel = 100f;
        public const float NeutralHappinessLevel = 50f;
        public const float MaxStartHappinessLevel = 75f;
        public const float ModerateUnhappinessLevelThreshold = 25f;
        public const float SevereUnhappinessLevelThreshold = 35f;
        public const float MaxTrainingHappinessLevel = 75f;
        public const float MaxHappinessLevelAdjustMultiplier = 0.5f;
        public const float HappinessLevelAdjustRate = 0.1f;

        public const float DEFAULT_COMBAT = 1f;
        public const float DEFAULT_SQUAD_VALUE = 1f;
        public const float BEST_ENEMY_COMBAT = 2f;

        public const float DefaultPumpAmountPerSecond = 1f;
    }
}
