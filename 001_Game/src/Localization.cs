using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// The game's own text table, looked up by a visible key. A key the table lacks gives the key
    /// itself, so a missing entry shows up on screen instead of failing.
    /// </summary>
    public static class Localization
    {
        static readonly Dictionary<string, string> mStrings = new Dictionary<string, string>
        {
            { "unit_for", "{0}" },
            { "title_ambassador", "Ambassador of {0}" },
            { "title_joindate", "Joined on {0}" },
            { "label_race", "Race: {0}" },
            { "label_gender", "Gender: {0}" },
            { "label_condition", "Condition: " },
            { "status_suffocating", "Suffocating" },
            { "status_bleeding", "Bleeding" },
            { "status_dying_of_thirst", "Dying of thirst" },
            { "status_dying_of_hunger", "Starving" },
            { "status_dying_of_exhaustion", "Exhausted" },
            { "status_unstable", "Unstable" },
            { "status_thirsty", "Thirsty" },
            { "status_hungry", "Hungry" },
            { "status_tired", "Tired" },
            { "status_unhappy", "Unhappy" },
            { "buff_healthy", "Healthy" },
            { "title_titled", "Title: {0}" },
            { "title_robot_fuel_percent", "Fuel: {0:0}%" },
            { "title_robot_value", "Value: {0}" },
            { "label_button_working", "Status:" },
            { "label_idle", "Idle" },
            { "label_idle_sleeping", "Sleeping" },
            { "address_with", "Wants to talk about {0}" },
            { "label_button_find", "Find" },
            { "label_button_follow", "Follow" },
            { "status_leaving_faction", "Leaving" },
            { "status_arrived_at", "Dismiss" },
            { "button_order_disassemble", "Disassemble" },
            { "NOTIFICATION_UNKNOWN_ENEMY_KILLING_TEMPLATE", "{0} has made a name for itself by killing: it is now known as {1}." },
        };

        public static string Get(string key)
        {
            string text;
            return mStrings.TryGetValue(key, out text) ? text : key;
        }

        public static string BuildString(string key)
        {
            return Get(key);
        }
    }
}
