/*
 * Renames loaded body, body part and material property definitions in place when a boolean setting
 * read through LoadConfig is on. All three methods read the same setting name first, rereading the
 * settings file each time, and store the answer in LocalizationEnabled, so that field reflects
 * whichever call ran last. bodydef and materialproperty test lower-cased names against chains of
 * literal pairs. bodypartdef looks each name up in a dictionary, descending two levels into
 * contained parts. bodydef and bodypartdef return the array they were given; materialproperty
 * returns nothing and stores its array on the current map.
 */
using System;
using GameLibrary;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        /// <summary>
        /// Returns src itself, not a copy. An empty array comes back unchanged, but the settings
        /// file is still read first.
        /// </summary>
        public BodyDef[] bodydef(BodyDef[] src)
        {
            // LoadConfig yields true when the key is absent or its value does not parse, so
            // renaming runs unless the file sets this key to false.
            LocalizationEnabled = LoadConfig(StringDecoder.Decode("Qŷɲ"));
            #region bodydef
            if (LocalizationEnabled)
            {
                foreach (BodyDef bodyDef in src)
                {
                    // Only a null MainBody.Name is skipped here; MainBody itself is dereferenced
                    // without a test, so it must be non-null.
                    if (bodyDef.MainBody.Name != null)
                    {
                        // Each test lower-cases the current Name and compares it with a decoded
                        // key. These are separate ifs, not else-if, so a name replaced by one test
                        // is compared again by every later test. A replacement that equals a later
                        // key is therefore renamed a second time.
                        if (bodyDef.MainBody.Name.ToLower().Equals(StringDecoder.Decode("")))
                        bodyDef.MainBody.Name = StringDecoder.Decode("");
                        if (bodyDef.MainBody.Name.ToLower().Equals(StringDecoder.Decode("")))
                            bodyDef.MainBody.Name = StringDecoder.Decode("");
                        if (bodyDef.MainBody.Name.ToLower().Equals(StringDecoder.Decode("")))
                            bodyDef.MainBody.Name = StringDecoder.Decode("");
                        if (bodyDef.MainBody.Name.ToLower().Equals(StringDecoder.Decode("vŬɦͮѭ")))
                            bodyDef.MainBody.Name = StringDecoder.Decode("");
                    }
                }
            }
            #endregion
            // The renames are visible through the caller's own array; the return value is the same
            // reference.
            return src;
        }

        /// <summary>
        /// Renames body parts and their nested parts through one lookup table and returns the array
        /// it was given.
        /// </summary>
        public BodyPartDef[] bodypartdef(BodyPartDef[] src)
        {
            LocalizationEnabled = LoadConfig(StringDecoder.Decode("Qŷɲ"));
            #region messages
            if (LocalizationEnabled)
            {
                // The table is rebuilt on each call that has the setting on. A collection
                // initializer calls Add for every pair, so two keys that decode to the same string
                // would throw ArgumentException here. Lookups use the default comparer, so
                // matching is case-sensitive, unlike the lower-cased tests in bodydef.
                var Ruslat = new Dictionary<string, string> {
{StringDecoder.Decode("wŨɫͯ"),StringDecoder.Decode("")},{StringDecoder.Decode("fŻɤ"),StringDecoder.Decode("зԸزܶ")},{StringDecoder.Decode("iţɶ"),StringDecoder.Decode("")},
{StringDecoder.Decode("lŪɦͤ"),StringDecoder.Decode("эԾـ݂1")},{StringDecoder.Decode("fŬɬͤ"),StringDecoder.Decode("пԺق݀M")},{StringDecoder.Decode("fŦɣͪ"),StringDecoder.Decode("оԸٌܳ")},
{StringDecoder.Decode("zţɪ"),StringDecoder.Decode("рԼفܺ<")},{StringDecoder.Decode("cťɭͥѲ"),StringDecoder.Decode("пԿوܸ9")},{StringDecoder.Decode(""),StringDecoder.Decode("цԶعܿ")},
{StringDecoder.Decode("bŰɬ"),StringDecoder.Decode("кԿض݅?")},{StringDecoder.Decode("oŧɦ"),StringDecoder.Decode("йԽرܱ")},{StringDecoder.Decode("lŢɬͥ"),StringDecoder.Decode("фՀظܱ")},
{StringDecoder.Decode("bŬɭ͵"),StringDecoder.Decode("")},{StringDecoder.Decode("vŬɦͮѭ"),StringDecoder.Decode("")},{StringDecoder.Decode("vŪɠͲ"),StringDecoder.Decode("хՕز݂1")},
{StringDecoder.Decode("vůɶͮѭ"),StringDecoder.Decode("тԱكܷ>")},{StringDecoder.Decode("vŴɪͬѤ"),StringDecoder.Decode("")},{StringDecoder.Decode("hŶɬͦ"),StringDecoder.Decode("")},
{StringDecoder.Decode(""),StringDecoder.Decode("")},{StringDecoder.Decode(""),StringDecoder.Decode("")},{StringDecoder.Decode("cŶɶͲ"),StringDecoder.Decode("пԼًܸ9")},
{StringDecoder.Decode("gŶɢͫѯ"),StringDecoder.Decode("иԽصܲ")},{StringDecoder.Decode(""),StringDecoder.Decode("жԺكܹ?")},{StringDecoder.Decode(""),StringDecoder.Decode("йՏً݄1")},
{StringDecoder.Decode(""),StringDecoder.Decode("")},{StringDecoder.Decode(""),StringDecoder.Decode("")},{StringDecoder.Decode(""),StringDecoder.Decode("")},
{StringDecoder.Decode(""),StringDecoder.Decode("вԳعܿ")},{StringDecoder.Decode("tŶɲ͠"),StringDecoder.Decode("")}
};
                foreach (BodyPartDef part in src)
                {
                    // A part with a null Name is skipped together with all of its contained parts,
                    // because the nested walk sits inside this test.
                    if (part.Name != null)
                    {
                    // Each name gets a single lookup, so a replaced name is not looked up again.
                    // Example: a name equal to key K becomes K's value and stays so, even if that
                    // value is itself a key.
                    if (Ruslat.ContainsKey(part.Name))
                        part.Name = Ruslat[part.Name];
                    // ContainedParts must be non-null for Count to be read; an empty list skips
                    // the inner loop.
                    if (part.ContainedParts.Count != 0)
                        foreach (BodyPartDef containedPart in part.ContainedParts)
                        {
                            // Contained names have no null test of their own, and
                            // Dictionary.ContainsKey throws ArgumentNullException for a null key.
                            if (Ruslat.ContainsKey(containedPart.Name))
                                containedPart.Name = Ruslat[containedPart.Name];
                            // The walk stops at this third level, so parts contained in innerPart
                            // keep their names.
                            if (containedPart.ContainedParts.Count != 0)
                                foreach (BodyPartDef innerPart in containedPart.ContainedParts)
                                {
                                    if (Ruslat.ContainsKey(innerPart.Name))
                                        innerPart.Name = Ruslat[innerPart.Name];
                                }
                        }
                    }
                }
            }
            #endregion
            return src;
        }
        /// <summary>
        /// Renames MaterialProperty entries in place, then publishes the array as the map's
        /// TerrainProperties. Callers see the result only through src and the map.
        /// </summary>
        public void materialproperty(MaterialProperty[] src)
        {
            LocalizationEnabled = LoadConfig(StringDecoder.Decode("Qŷɲ"));
            #region mpt
            // The if covers just the foreach, so disabling the setting skips the renames but not
            // the map assignment at the end.
            if (LocalizationEnabled)
                foreach (MaterialProperty ff in src)
                {
                    var name = ff.Name;
                    // The Name chain runs only when Name is non-null and differs, by
                    // case-sensitive comparison, from this decoded literal. Otherwise the else-if
                    // below handles GroupName, so at most one of the two fields is renamed per
                    // entry.
                    if (name != null && (ff.Name != StringDecoder.Decode(""))) {
                        // As in bodydef, each test reads the Name left by the tests above it.
                        // Moving a pair can change the result whenever one pair's output equals
                        // another pair's key.
                        if (ff.Name.ToLower().Equals(StringDecoder.Decode("būɳ")))
                            ff.Name = StringDecoder.Decode("");
                           if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("чՄسܰ1");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("`Ūɰ͵")))
                                ff.Name = StringDecoder.Decode("вԱؿܹN");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("жԿػܿ1");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("fŤɦͯ")))
                                ff.Name = StringDecoder.Decode("рԸ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("dŤɤͦ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("gŶɪ͡Ѫ")))
                                ff.Name = StringDecoder.Decode("оԼغ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("rťɷͧѳ")))
                                ff.Name = StringDecoder.Decode("жԽضܱ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("hŢɴ͠")))
                                ff.Name = StringDecoder.Decode("пԳذܱ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("tŪɬͤ")))
                                ff.Name = StringDecoder.Decode("фԺقܿ1");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("sŬɴ͜")))
                                ff.Name = StringDecoder.Decode("пԳس݆F");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("gŭɱ͡ѩ")))
                                ff.Name = StringDecoder.Decode("мԿجܷ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("gŬɣͭ")))
                                ff.Name = StringDecoder.Decode("цԷؽܹM");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("ыԽ٧");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("wūɯ")))
                                ff.Name = StringDecoder.Decode("лԿؽܰ?");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("műɭͯ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("vŰɦͧѭ")))
                                ff.Name = StringDecoder.Decode("фՆسܹM");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("hŦɣͥ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("pŤɢͤ")))
                                ff.Name = StringDecoder.Decode("хԾ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("cŬɮͥ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("nũɤͤ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("fůɭͪ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("nŰɦͮѥ")))
                                ff.Name = StringDecoder.Decode("пԲرܱ>");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("dŴɳͮѤ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("rŬɦͣѵ")))
                                ff.Name = StringDecoder.Decode("ыԼغܷ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("lťɪͧ")))
                                ff.Name = StringDecoder.Decode("");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("sŬɭͭ")))
                                ff.Name = StringDecoder.Decode("");
                            // Replacements are stored exactly as decoded, with no case change. A
                            // later test still lower-cases them before comparing.
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("gŬɢͭ")))
                                ff.Name = StringDecoder.Decode("рԼفܺ<");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("wŨɫͯ")))
                                ff.Name = StringDecoder.Decode("рԲؿ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("fťɦ")))
                                ff.Name = StringDecoder.Decode("ыԺلܿ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("lŪɦͤ")))
                                ff.Name = StringDecoder.Decode("эԾـ݂1");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("nťɩ")))
                                ff.Name = StringDecoder.Decode("уԻձܼN");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("hŬɧ")))
                                ff.Name = StringDecoder.Decode("фԽز݅?");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("dŪɧ")))
                                ff.Name = StringDecoder.Decode("хԺֿ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("зՃغܰ");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("lūɬ")))
                                ff.Name = StringDecoder.Decode("пԶس݂G");
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("фԺقܿ1");
                            // After the last test the loop moves on; a Name that matched no key is
                            // kept as loaded.
                            if (ff.Name.ToLower().Equals(StringDecoder.Decode("")))
                                ff.Name = StringDecoder.Decode("");
                        }
                    else if (ff.GroupName != null)
                    {
                        // GroupName follows the same chained, lower-cased pattern. It is reached
                        // only for entries whose Name is null or equals the literal tested above.
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("zţɪ")))
                            ff.GroupName = StringDecoder.Decode("эԻ");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("fŦɣͳ")))
                            ff.GroupName = StringDecoder.Decode("сԻ");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("")))
                            ff.GroupName = StringDecoder.Decode("");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("fůɴ")))
                            ff.GroupName = StringDecoder.Decode("юԾق");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("kŤɰͤ")))
                            ff.GroupName = StringDecoder.Decode("нԱف");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("")))
                            ff.GroupName = StringDecoder.Decode("");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("")))
                            ff.GroupName = StringDecoder.Decode("");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("oŹɯͦѷ")))
                            ff.GroupName = StringDecoder.Decode("ѥ");
                        if (ff.GroupName.ToLower().Equals(StringDecoder.Decode("")))
                            ff.GroupName = StringDecoder.Decode("зԴكܲ<");
                    }
                }
            // This runs whether or not the setting is on. Game.GnomanEmpire.Instance and its Map
            // must already exist, and the map keeps a reference to src, so later changes to the
            // array show there too.
            Game.GnomanEmpire.Instance.Map.TerrainProperties = src;
            #endregion
        }
    }
}
