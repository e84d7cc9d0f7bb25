namespace Scenes.Matching
{
    /// <summary>
    /// Battle constants shared by the raid screens.
    /// </summary>
    public static class BATTLE_ENUM
    {
        /// <summary>
        /// Attribute of an enemy's barrier, by attribute kind code.
        /// </summary>
        public enum CHECK_BARRIER
        {
            FIRE = 10,
            WATER = 11,
            WIND = 12,
            LIGHT = 20,
            DARK = 21,
        }
    }
}
