/*
 * Companion passes over the other definition arrays each refresh the shared LocalizationEnabled
 * flag from the "Rus" setting and return the array they were given. Liquids, races and skills are
 * translated in place from hard-coded tables when the flag is set, while the plant, storage,
 * mechanism, trap and blueprint passes only refresh the flag. Lookups use exact, case-sensitive
 * keys, and for races and skills the new values are read from the table before the key field
 * itself is overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameLibrary;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        /// <summary>
        /// Translates the Description of liquids whose SpriteID names one of the two mapped tiles;
        /// other liquids, and all liquids when the setting is off, keep their text.
        /// </summary>
        public LiquidDef[] liquiddef(LiquidDef[] defs)
        {
            // This also refreshes the shared LocalizationEnabled field, as every pass here does.
            LocalizationEnabled = LoadConfig("Rus");

            if (LocalizationEnabled)
            {
                Dictionary<TileID, string> DescriptionRu = new Dictionary<TileID, string>();

                //Rus translate
                DescriptionRu.Add(TileID.AquaDeep0, "Глубоко");
                DescriptionRu.Add(TileID.AquaShallow0, "Мелко");

                foreach (LiquidDef liquid in defs)
                {
                    TileID tileID;
                    // Enum.TryParse is case-sensitive, returns false for a null SpriteID and also
                    // accepts numeric strings, so "AquaDeep0" maps to "Глубоко" while "aquadeep0"
                    // is left alone.
                    if (Enum.TryParse(liquid.SpriteID, out tileID) && DescriptionRu.ContainsKey(tileID))
                    {
                        liquid.Description = DescriptionRu[tileID];
                    }

                } //End foreach
            } //End if Rus
            return defs;
        } //End liquiddef

        /// <summary>
        /// This pass and the next four only reload the setting and return the array unchanged, so
        /// they still update LocalizationEnabled as a side effect.
        /// </summary>
        public PlantDef[] plantdef(PlantDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");
            return defs;
        } //End plantdef

        public StorageDef[] storagedef(StorageDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");
            return defs;
        } //End storagedef

        public MechanismDef[] mechanismdef(MechanismDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");
            return defs;
        } //End mechanism

        public TrapDef[] trapdef(TrapDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");
            return defs;
        } //End trapdef

        public BlueprintDef[] blueprintdef(BlueprintDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");
            return defs;
        } //End blueprintdef

        /// <summary>
        /// Translates race names and their gender names from one shared table, editing the RaceDef
        /// objects in place.
        /// </summary>
        public RaceDef[] racedef(RaceDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");

            if (LocalizationEnabled)
            {
                Dictionary<string, string> NameRu = new Dictionary<string, string>();

                //Rus translate
                NameRu.Add("Gnome", "Гном");
                NameRu.Add("", "");
                NameRu.Add("Human", "Человек");
                NameRu.Add("Orc", "Орк");
                NameRu.Add("", "");
                NameRu.Add("Goblin", "Гоблин");
                NameRu.Add("Elf", "Эльф");
                NameRu.Add("", "");
                NameRu.Add("Troll", "Тролль");
                NameRu.Add("Dwarf", "Дварф");
                NameRu.Add("Ogre", "Огр");
                NameRu.Add("", "");
                NameRu.Add("Kobold", "Кобольд");
                NameRu.Add("", "Мёртвая нетна");
                NameRu.Add("", "");
                NameRu.Add("Halfling", "Халфлинг");
                NameRu.Add("", "");

                // Only races whose Name is a key are touched, and the gender step runs inside that
                // check.
                foreach (RaceDef race in defs)
                {
                    if (NameRu.ContainsKey(race.Name))
                    {
                        // Genders[0] is read without a guard, so a matched race needs at least one
                        // gender; both genders are renamed only when the first gender's name is
                        // itself a key.
                        if (NameRu.ContainsKey(race.Genders[0].Name))
                        {
                            race.Genders[0].Name = NameRu[race.Genders[0].Name];

                            // The second gender is looked up with the indexer rather than
                            // ContainsKey, so its name has to be a key whenever the first one is;
                            // any further genders are not renamed.
                            if (race.Genders.Count() > 1)
                                race.Genders[1].Name = NameRu[race.Genders[1].Name];
                        }

                        // The race name is replaced after the genders, and because race and gender
                        // names share one table, a gender named like a race, such as "Human",
                        // becomes "Человек" too.
                        race.Name = NameRu[race.Name];
                    } //еnd if

                } //End foreach
            } //End if Rus
            return defs;
        } //End racedef

        /// <summary>
        /// Sets a translated Name and Title for each skill whose Name is a key in the table,
        /// editing the SkillDef objects in place.
        /// </summary>
        public SkillDef[] skilldef(SkillDef[] defs)
        {
            LocalizationEnabled = LoadConfig("Rus");

            if (LocalizationEnabled)
            {
                //Rus translate
                Dictionary<string, List<string>> SkillRu = new Dictionary<string, List<string>>();

                SkillRu.Add("Construction", new List<string>() { "Постройка", "Строитель" });
                SkillRu.Add("Repair", new List<string>() { "Ремонт", "Ремонтник" });
                SkillRu.Add("Digging", new List<string>() { "Копание", "Шахтер" });
                SkillRu.Add("Butcher", new List<string>() { "Разделка", "Мясник" });
                SkillRu.Add("Fisher", new List<string>() { "Подледная рыбалка", "Рыбак" });
                SkillRu.Add("Dice", new List<string>() { "Травник", "Травница" });
                SkillRu.Add("Mush", new List<string>() { "Грибовод", "Грибовод" });
                SkillRu.Add("Gardening", new List<string>() { "Садоводство", "Садовод" });
                SkillRu.Add("Cook", new List<string>() { "Повар", "Повар" });
                SkillRu.Add("Wep", new List<string>() { "Кузнец", "Кузнец" });
                SkillRu.Add("Armor", new List<string>() { "Бронник", "Бронник" });
                SkillRu.Add("Mining", new List<string>() { "Горняк", "Горняк" });
                SkillRu.Add("Brew", new List<string>() { "Пивоваренье", "Пивовар" });
                SkillRu.Add("Art", new List<string>() { "Ремесленник", "Ремесленник" });
                SkillRu.Add("Craft", new List<string>() { "Искусство", "Художник" });
                SkillRu.Add("Smith", new List<string>() { "Строитель механизмов", "Кузнец" });
                SkillRu.Add("Engin", new List<string>() { "Инжинер", "Инжинер" });
                SkillRu.Add("Tailor", new List<string>() { "Швея", "Швея" });
                SkillRu.Add("Taming", new List<string>() { "Скотовод", "Укротитель" });
                SkillRu.Add("Divine", new List<string>() { "Магия", "Магик" });
                SkillRu.Add("Combat", new List<string>() { "Сражение", "Воин" });
                SkillRu.Add("Miltary", new List<string>() { "Маневренный полководец", "Полководец" });
                SkillRu.Add("Malee", new List<string>() { "Рукопашный бой", "Боец" });
                SkillRu.Add("Marks", new List<string>() { "Стрелок", "Стрелок" });
                SkillRu.Add("Evasion", new List<string>() { "Скорость", "Быстрый" });
                SkillRu.Add("Nature", new List<string>() { "Лесник", "Обитатель леса" });
                SkillRu.Add("Study", new List<string>() { "Ученый", "Ученый" });
                SkillRu.Add("Alch", new List<string>() { "Алхимия", "Алхимик" });
                SkillRu.Add("Libra", new List<string>() { "Библиотекарь", "Библиотекарь" });
                SkillRu.Add("Medic", new List<string>() { "Лекарь", "Лекарь" });
                SkillRu.Add("Astro", new List<string>() { "Астролог", "Астролог" });
                SkillRu.Add("Necro", new List<string>() { "Искусство Судьбы", "Некромант" });
                SkillRu.Add("Calligr", new List<string>() { "Каллиграфия", "Каллиграф" });
                SkillRu.Add("Haul", new List<string>() { "Таскание", "Грузчик" });
                SkillRu.Add("Hunter", new List<string>() { "Охотник", "Охотник" });
                SkillRu.Add("Trap", new List<string>() { "Механик", "Механик" });
                SkillRu.Add("Writ", new List<string>() { "Писатель", "Писатель" });
                SkillRu.Add("Fab", new List<string>() { "Мастер", "Мастер" });
                SkillRu.Add("Dodge", new List<string>() { "Уклонение", "Уклонист" });
                SkillRu.Add("Farmhand", new List<string>() { "Фермер", "Фермер" });
                SkillRu.Add("Cartogr", new List<string>() { "Картограф", "Картограф" });
                SkillRu.Add("Clean", new List<string>() { "Домохозяйство", "Домохозяйка" });
                SkillRu.Add("Woodcut", new List<string>() { "Лесоруб", "Лесоруб" });
                SkillRu.Add("Music", new List<string>() { "Мелодист", "Музыкант" });

                foreach (SkillDef skill in defs)
                {
                    // Skills with names outside the table keep both Name and Title.
                    if (SkillRu.ContainsKey(skill.Name))
                    {
                        // Title is written before Name because both reads use skill.Name as the
                        // key; for example, "Combat" gives Title "Воин" and then Name "Сражение".
                        skill.Title = SkillRu[skill.Name][1];
                        skill.Name = SkillRu[skill.Name][0];
                    } //еnd if

                } //End foreach
            } //End if Rus
            // The same array is returned whether or not anything was translated.
            return defs;
        } //End skilldef

    } //End class
} //End namespace
