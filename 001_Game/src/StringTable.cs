/*
 * Each constant holds its own identifier as text and serves as a value name for VarCategory.Get.
 * Var.Get looks a value up by the exact, case-sensitive key category.name and indexes its
 * dictionary directly, so a name with no matching line in Content/Vars.txt throws
 * KeyNotFoundException when it is read. Being const, each value is copied into the code that uses
 * it at compile time.
 */
namespace Game
{
    /// <summary>
    /// Names of the tuning values Region reads from Content/Vars.txt.
    /// </summary>
    public static partial class StringTable
    {
        /// <summary>
        /// The entries follow ordinal string order; the order has no effect on lookups and only
        /// helps in finding where a new name belongs.
        /// </summary>
        public const string AnglePrediction = "AnglePrediction";
        public const string AnglePrediction2 = "AnglePrediction2";
        public const string Day = "Day";
        public const string Day2 = "Day2";
        public const string DayChange = "DayChange";
        public const string DayLengthChange = "DayLengthChange";
        public const string DayTime = "DayTime";
        public const string DaysInSeason = "DaysInSeason";
        public const string DaysInYear = "DaysInYear";
        public const string Fall = "Fall";
        public const string Fall2 = "Fall2";
        public const string FirstDay = "FirstDay";
        public const string FormatDay = "FormatDay";
        public const string FormatSeason = "FormatSeason";
        public const string FullDayLength = "FullDayLength";
        public const string FullDayLength2 = "FullDayLength2";
        public const string Infinite = "Infinite";
        public const string Inside = "Inside";
        public const string Latitude = "Latitude";
        public const string Light = "Light";
        public const string MaxSunLight = "MaxSunLight";
        public const string Minutes = "Minutes";
        public const string NBuild = "NBuild";
        public const string NSeasons = "NSeasons";
        public const string NoRainSpawn = "NoRainSpawn";
        public const string NthDay = "NthDay";
        public const string OutsideLight = "OutsideLight";
        public const string Pitch = "Pitch";
        public const string Rain = "Rain";
        /// <summary>
        /// Rain10 to Rain19 come before Rain2 because ordinal order compares '1' below '2' at the
        /// fifth character, and Rain alone precedes them as the shorter prefix.
        /// </summary>
        public const string Rain10 = "Rain10";
        public const string Rain11 = "Rain11";
        public const string Rain12 = "Rain12";
        public const string Rain13 = "Rain13";
        public const string Rain14 = "Rain14";
        public const string Rain15 = "Rain15";
        public const string Rain16 = "Rain16";
        public const string Rain17 = "Rain17";
        public const string Rain18 = "Rain18";
        public const string Rain19 = "Rain19";
        public const string Rain2 = "Rain2";
        public const string Rain3 = "Rain3";
        public const string Rain4 = "Rain4";
        public const string Rain5 = "Rain5";
        public const string Rain6 = "Rain6";
        public const string Rain7 = "Rain7";
        public const string Rain8 = "Rain8";
        public const string Rain9 = "Rain9";
        /// <summary>
        /// RainAmount sorts after Rain9 because 'A' is above every digit in ordinal order.
        /// </summary>
        public const string RainAmount = "RainAmount";
        public const string SecondDay = "SecondDay";
        public const string SolarDay = "SolarDay";
        public const string Source = "Source";
        public const string SpawnTime = "SpawnTime";
        public const string Spring = "Spring";
        public const string Spring2 = "Spring2";
        public const string StartingDay = "StartingDay";
        public const string StartingDaySeason = "StartingDaySeason";
        public const string StartingYear = "StartingYear";
        public const string StartingYearSolar = "StartingYearSolar";
        public const string Summer = "Summer";
        public const string Summer2 = "Summer2";
        public const string ThirdDay = "ThirdDay";
        public const string Tilt = "Tilt";
        public const string Winter = "Winter";
        public const string Winter2 = "Winter2";
        /// <summary>
        /// The lower-case first letter puts this name last in ordinal order, and it has to stay
        /// lower case because the lookup key is case-sensitive.
        /// </summary>
        public const string gDefsCommon = "gDefsCommon";
    }
}
