/*
 * Rewrites the display text of item definitions in place when the setting read by LoadConfig is
 * on, and returns the same array either way. Each call fills four lookup tables keyed by the exact
 * stored text: item names to a new name plus ObtainDescription, prefixes, group names, and
 * descriptions. Each item then passes through the tables in a fixed order (name, prefix, group,
 * description), so a group match can overwrite the ObtainDescription set by the name step. A
 * failure inside one item is swallowed, and the loop moves on to the next item while keeping any
 * changes already made to that item.
 */
using System;
using System.Collections.Generic;
using GameLibrary;
using System.ComponentModel;
using ConfigTools;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        /// <summary>
        /// Takes the item definition array, edits the items it holds and returns the same
        /// reference, so callers can use either the argument or the result. Nothing is added,
        /// removed or reordered, and an item with no matching entries comes back unchanged.
        /// </summary>
        public ItemDef[] itemdef(ItemDef[] defs)
        {
            // The result is also kept in the LocalizationEnabled field shared with the other
            // definition passes in this partial class, so the field holds whatever the most recent
            // pass loaded.
            this.LocalizationEnabled = LoadConfig(StringDecoder.Decode("Qŷɲ"));
            // When the setting is off, the tables are never built and the array is handed back
            // untouched.
            if (this.LocalizationEnabled)
            {
                // Maps an exact stored item name to a two-element list: index 0 is the replacement
                // Name and index 1 the replacement ObtainDescription. Both slots are written on a
                // match, so a null or empty slot clears the item's existing ObtainDescription
                // instead of keeping it. All four tables are rebuilt on every call and discarded
                // afterwards.
                Dictionary<string, List<string>> namesAndDescriptions = new Dictionary<string, List<string>>();
                // Maps a stored prefix to its replacement; a null value is written through as it
                // is.
                Dictionary<string, string> prefixes = new Dictionary<string, string>();
                // Maps a stored group name to its replacement; after a match the group step may
                // also set ObtainDescription from the new group name.
                Dictionary<string, string> group_list = new Dictionary<string, string>();
                // Maps a stored Description to its replacement; this table is consulted last for
                // each item.
                Dictionary<string, string> desc_list = new Dictionary<string, string>();

                // Dictionary.Add throws on a key that is already present, and these calls run
                // before the per-item try block, so a repeated key here ends the whole call with
                // an exception instead of skipping one item.
                namesAndDescriptions.Add(StringDecoder.Decode("fŨɶͯѱ"), new List<string> { StringDecoder.Decode("жՄـܶ1"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("oŭɦ"), new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("lŰɤ"), new List<string> { StringDecoder.Decode("фՀضܱ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("lŪɦͤ"), new List<string> { StringDecoder.Decode("эԾـ݂1"), "" });
                // A null second slot sets ObtainDescription to null for the matched item, not to
                // an empty string.
                namesAndDescriptions.Add(StringDecoder.Decode("wŦɧͥ"), new List<string> { "", null });
                // Keys are compared ordinally and case-sensitively, so an item stored as "Жабья
                // кожа" does not hit this entry; only the lowercase form does.
                namesAndDescriptions.Add("жабья кожа", new List<string> { "Жабья кожа", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("bŶɢͫѯ"), new List<string> { StringDecoder.Decode("вԱكܿ?"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("fťɦ"), new List<string> { StringDecoder.Decode("ыԺلܿ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("gŶɦͣѥ"), new List<string> { StringDecoder.Decode("сԸطܰ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("iŦɣ͵"), new List<string> { StringDecoder.Decode("иՌكܿ"), "" });
                namesAndDescriptions.Add("вампира", new List<string> { "Вампира", "" });
                namesAndDescriptions.Add("охоты", new List<string> { "Охоты", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("iŪɮͪ"), new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("sŪɬͤ"), new List<string> { StringDecoder.Decode("жԻؿܿ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("fŦɧͳ"), new List<string> { StringDecoder.Decode("лԻذܿ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("fŬɬͤ"), new List<string> { StringDecoder.Decode("пԺق݀M"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("vůɶͮѭ"), new List<string> { StringDecoder.Decode("тԱكܷ>"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("gŨɬ͡Ѫ"), new List<string> { StringDecoder.Decode("еԸؼܻ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("uŨɢͬѪ"), new List<string> { StringDecoder.Decode("бԺقܸ1"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("aţɳ"), new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("dŧɬ"), new List<string> { "Ulhshr", "" });
                namesAndDescriptions.Add("dethstone", new List<string> { StringDecoder.Decode("еԻؿ݃"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("qŭɥ"), new List<string> { StringDecoder.Decode("лՃف݃"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("cŦɣͳ"), new List<string> { "Plahean", "" });
                namesAndDescriptions.Add("kinkkih", new List<string> { "Kinkkih", "" });
                // Bracketed keys keep their brackets in both the key and the replacement; a match
                // here also sets ObtainDescription to null.
                namesAndDescriptions.Add("[ягодица]", new List<string> { "[Ягодица]", null });
                namesAndDescriptions.Add("[нож]", new List<string> { "[Нож]", null });
                namesAndDescriptions.Add(StringDecoder.Decode("gŬɫͯ"), new List<string> { "[Топор]", null });
                namesAndDescriptions.Add("банка", new List<string> { "Банка", null });
                namesAndDescriptions.Add(StringDecoder.Decode("vŪɬͦ"), new List<string> { "", null });
                namesAndDescriptions.Add("карета", new List<string> { "Карета", null });
                namesAndDescriptions.Add(StringDecoder.Decode("eŻɮͤ"), new List<string> { StringDecoder.Decode("нՃٍ"), "" });
                namesAndDescriptions.Add("пумоки", new List<string> { "Пумоки", "" });
                namesAndDescriptions.Add("", new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("išɵͧѳ"), new List<string> { StringDecoder.Decode("хՏلܲ2"), "" });
                namesAndDescriptions.Add("[клинок ардо-брон]", new List<string> { "[Клинок ардо-брон]", "" });
                namesAndDescriptions.Add("от 9 за сдается", new List<string> { "от 9 за сдается", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("mťɷ͡ѩ"), new List<string> { StringDecoder.Decode("иՌػ"), "" });
                // The key keeps its leading colon, so only a stored name that begins with ":["
                // matches; the replacement drops the colon and keeps the closing parenthesis.
                namesAndDescriptions.Add(":[напёрсток fergorn])", new List<string> { "[напёрсток fergorn])", "" });
                // A match here replaces the name with an empty string.
                namesAndDescriptions.Add("я 0", new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("tŪɮͤ"), new List<string> { "[Люк]", null });
                namesAndDescriptions.Add("[лубочный]", new List<string> { StringDecoder.Decode("ыՊغܻ"), null });
                namesAndDescriptions.Add("[бисерный]", new List<string> { StringDecoder.Decode("дԺلܸ1"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("aţɦ"), new List<string> { StringDecoder.Decode("фՇؿܸ1"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("`Ŭɭͳ"), new List<string> { StringDecoder.Decode("бԶض݂M"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("qťɡͮѤ"), new List<string> { StringDecoder.Decode("хՁؼܺ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("fŬɢͫѳ"), new List<string> { StringDecoder.Decode("хՁفܺ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("aŧɥ"), new List<string> { "", "" });
                namesAndDescriptions.Add("[скоп фб]", new List<string> { "", "" });
                namesAndDescriptions.Add("[скоп.пони]", new List<string> { "", null });
                namesAndDescriptions.Add("[скоп.фб]", new List<string> { StringDecoder.Decode("пԼكܸ1"), null });
                namesAndDescriptions.Add("[скоп. пони]", new List<string> { "", null });
                namesAndDescriptions.Add("[скоп. фб]", new List<string> { StringDecoder.Decode("пԷن"), null });
                namesAndDescriptions.Add("зелье", new List<string> { "Зелье", null });
                // Matching includes whitespace: this key needs its trailing space, so a stored
                // "сурьма т" without it finds no entry, while plain "сурьма" hits its own separate
                // key.
                namesAndDescriptions.Add("сурьма т ", new List<string> { StringDecoder.Decode("йԺظܼC"), null });
                namesAndDescriptions.Add("сурьма", new List<string> { "", null });
                namesAndDescriptions.Add("каменная пыль", new List<string> { "Каменная пыль", null });
                namesAndDescriptions.Add("[гать]", new List<string> { "[Гать]", null });
                namesAndDescriptions.Add("зефирка", new List<string> { StringDecoder.Decode("ъԺك"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("qūɱ͡ѩ"), new List<string> { StringDecoder.Decode("сԴعܷ:"), null });
                namesAndDescriptions.Add("покой", new List<string> { StringDecoder.Decode("ьԸطܽ"), null });
                namesAndDescriptions.Add("о(.)(.)(.)(.)(.)о", new List<string> { "", null });
                namesAndDescriptions.Add("(-)(^.^)(-)", new List<string> { "", null });
                namesAndDescriptions.Add("сыворотка света", new List<string> { "Сыворотка света", null });
                namesAndDescriptions.Add("педаль", new List<string> { "Педаль", null });
                namesAndDescriptions.Add(StringDecoder.Decode("fŬɭ͵"), new List<string> { "Каменный разум", null });
                namesAndDescriptions.Add("игольница фосерлита", new List<string> { "Игольница фосерлита", null });
                namesAndDescriptions.Add("[мини атака]", new List<string> { "[Мини-атака]", null });
                namesAndDescriptions.Add("[балансировка]", new List<string> { "[Балансировка]", null });
                namesAndDescriptions.Add("[вечная колба]", new List<string> { "[Вечная колба]", null });
                namesAndDescriptions.Add("[гардин]", new List<string> { "[Гардин]", null });
                namesAndDescriptions.Add("[иглы белой крысы]", new List<string> { "[Иглы белой крысы]", null });
                namesAndDescriptions.Add("[иней]", new List<string> { StringDecoder.Decode("цՃفܾ"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("hŪɯͣ"), new List<string> { "[Коробейка]", null });
                namesAndDescriptions.Add("[нож плеймора]", new List<string> { "[Нож Плеймора]", null });
                namesAndDescriptions.Add("[палица рваного когтя]", new List<string> { "[Палица Рваного Когтя]", null });
                namesAndDescriptions.Add("[резинка]", new List<string> { "[Резинка]", null });
                namesAndDescriptions.Add("[цирепик - коготь червеборак]", new List<string> { "[Цирепик - Коготь Червеборак]", null });
                namesAndDescriptions.Add("[эбонока]", new List<string> { "[Эбонока]", null });
                namesAndDescriptions.Add("журнал", new List<string> { "", null });
                namesAndDescriptions.Add("бирка", new List<string> { "", null });
                namesAndDescriptions.Add("биологическая руда", new List<string> { "", null });
                namesAndDescriptions.Add("первая", new List<string> { StringDecoder.Decode("фՆؽܹ0"), null });
                namesAndDescriptions.Add("часы", new List<string> { "Часы", "" });
                namesAndDescriptions.Add("трос стихийной стали", new List<string> { "Трос стихийной стали", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("vŰɪ͡Ѫ"), new List<string> { StringDecoder.Decode("кԴظܸ1"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("hŬɭͬ"), new List<string> { "Без воды", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("lŪɮ͵"), new List<string> { "Пилоруб", "" });
                namesAndDescriptions.Add("труба", new List<string> { "Труба", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("nŪɪͤѤ"), new List<string> { StringDecoder.Decode("оԼط"), "" });
                namesAndDescriptions.Add("сахар", new List<string> { "Сахар", "" });
                namesAndDescriptions.Add("пыль_нихарры", new List<string> { "Пыль_нихарры", "" });
                namesAndDescriptions.Add("компонент oleon cloak", new List<string> { StringDecoder.Decode("кՄزܲ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("iŬɮͥ"), new List<string> { StringDecoder.Decode("сԺكܾ1"), "" });
                namesAndDescriptions.Add("owl necklace", new List<string> { "", "" });
                namesAndDescriptions.Add("элементарный стихийный реагент", new List<string> { StringDecoder.Decode("иԶهܹ"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("dŪɵͫѭ"), new List<string> { "", "" });
                namesAndDescriptions.Add("сборка пила пулемет", new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("bŪɮͤ"), new List<string> { "Толче КА КА Лу", "" });
                namesAndDescriptions.Add("[niphra]", new List<string> { "", "" });
                namesAndDescriptions.Add("[нихиум]", new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("lŢɤ͵"), new List<string> { StringDecoder.Decode("хՇلܸ1"), "" });
                namesAndDescriptions.Add("железная цельная руда", new List<string> { "", "" });
                namesAndDescriptions.Add("полотно от 10 за выход", new List<string> { "", "" });
                namesAndDescriptions.Add("адаман", new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("vŰɱͣѶ"), new List<string> { "", "" });
                namesAndDescriptions.Add("металлическая маска", new List<string> { "", null });
                namesAndDescriptions.Add("ваммель", new List<string> { "", "" });
                namesAndDescriptions.Add("набедренник онигерит", new List<string> { "", "" });
                namesAndDescriptions.Add("80 водоросль", new List<string> { "", "" });
                namesAndDescriptions.Add("120 дерево", new List<string> { "", "" });
                namesAndDescriptions.Add("120 красная глина", new List<string> { "", "" });
                namesAndDescriptions.Add("120 песок", new List<string> { "", "" });
                namesAndDescriptions.Add("120 уголь", new List<string> { "", "" });
                // Leading digits and underscores are plain characters of the key and must appear
                // exactly in the stored name.
                namesAndDescriptions.Add("520_пыль_нихарры", new List<string> { "", "" });
                namesAndDescriptions.Add("501_смазка", new List<string> { "", "" });
                namesAndDescriptions.Add("84 губка", new List<string> { "", "" });
                namesAndDescriptions.Add("56 синяя глина", new List<string> { "", "" });
                // The double space and the trailing space are part of the key and must appear in
                // the stored name for a match.
                namesAndDescriptions.Add("52  зола ", new List<string> { "", "" });
                namesAndDescriptions.Add("48 глина", new List<string> { "", "" });
                namesAndDescriptions.Add("वैराग्य", new List<string> { "", "" });
                namesAndDescriptions.Add("durlakors 99  0  140 григ", new List<string> { "", "" });
                namesAndDescriptions.Add("[мертвый_луч]", new List<string> { "", "" });
                namesAndDescriptions.Add("[свистун]", new List<string> { "", "" });
                namesAndDescriptions.Add("[трубка_духа]", new List<string> { "", "" });
                namesAndDescriptions.Add("[хлопущка]", new List<string> { "", "" });
                namesAndDescriptions.Add("[цветные_лампы]", new List<string> { "", "" });
                namesAndDescriptions.Add("majic chian", new List<string> { "", "" });
                namesAndDescriptions.Add("базальтовый", new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("vŴɪͩѤ"), new List<string> { StringDecoder.Decode("ыԺؾ"), "" });
                namesAndDescriptions.Add("broken boulders", new List<string> { "", "" });
                namesAndDescriptions.Add("glutton s", new List<string> { "", "" });
                namesAndDescriptions.Add("groundscaper id water", new List<string> { "", "" });
                namesAndDescriptions.Add("if wla", new List<string> { "", "" });
                namesAndDescriptions.Add("itch", new List<string> { StringDecoder.Decode("пԺؿܼ5"), "" });
                namesAndDescriptions.Add("mighty axle", new List<string> { StringDecoder.Decode("ьԹز݅"), "" });
                namesAndDescriptions.Add("mizgor pretty", new List<string> { "", null });
                namesAndDescriptions.Add("pale", new List<string> { "", null });
                namesAndDescriptions.Add(StringDecoder.Decode("vŧɱͧѶ"), new List<string> { StringDecoder.Decode("эՇك݁>"), "" });
                namesAndDescriptions.Add("regalsilver", new List<string> { "", "" });
                namesAndDescriptions.Add("sculpted head", new List<string> { "", "" });
                // "sculpted head" and "sculpted heads" are separate keys, each with its own value,
                // and neither is reached through the other's name.
                namesAndDescriptions.Add("sculpted heads", new List<string> { StringDecoder.Decode("тՉف"), "" });
                namesAndDescriptions.Add("soft brown", new List<string> { "", "" });
                namesAndDescriptions.Add("squirk", new List<string> { "", "" });
                namesAndDescriptions.Add("winteroot", new List<string> { StringDecoder.Decode("лԸظܷC"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("wŧɠ"), new List<string> { StringDecoder.Decode("фԲظ"), "" });
                namesAndDescriptions.Add("[диоптаз]", new List<string> { StringDecoder.Decode("чԴلܸ1"), null });
                namesAndDescriptions.Add("[лелантрин]", new List<string> { "", null });
                namesAndDescriptions.Add("[пекелит]", new List<string> { "", null });
                namesAndDescriptions.Add("[ронауллин]", new List<string> { "", "" });
                namesAndDescriptions.Add("[фаролин]", new List<string> { StringDecoder.Decode("зԱط݂?"), "" });
                namesAndDescriptions.Add(StringDecoder.Decode("wŢɡͪ"), new List<string> { StringDecoder.Decode("йԱًܼ;"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("pŪɮͤ"), new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("tŢɬͤ"), new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("bŰɬ"), new List<string> { StringDecoder.Decode("фՀظܱ"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("lŢɬͥ"), new List<string> { "", null });
                namesAndDescriptions.Add(StringDecoder.Decode("oŧɦ"), new List<string> { StringDecoder.Decode("йԽرܱ"), null });
                namesAndDescriptions.Add(StringDecoder.Decode("bŬɭ͵"), new List<string> { StringDecoder.Decode("фՆؽܽ1"), null });
                namesAndDescriptions.Add("сумка,ларь", new List<string> { "", null });
                namesAndDescriptions.Add(StringDecoder.Decode("mŦɤ͢ѫԥ٧ݬࡰ।"), new List<string> { "", "" });
                namesAndDescriptions.Add(StringDecoder.Decode("gŬɰͤ"), new List<string> { StringDecoder.Decode("ыԷقܿ"), null });

                // These Add calls also run before the loop, so any failure while filling this
                // table stops the call before any item is edited.
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                desc_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));

                // Prefix keys are matched against the item's stored Prefix exactly, with no case
                // folding.
                prefixes.Add(StringDecoder.Decode("qţɶ"), StringDecoder.Decode(""));
                // A prefix matching this key is replaced with null instead of a string.
                prefixes.Add(StringDecoder.Decode(""), null);
                prefixes.Add(StringDecoder.Decode("`ŷɵ"), StringDecoder.Decode(""));
                prefixes.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                prefixes.Add(StringDecoder.Decode("sŬɰͯ"), StringDecoder.Decode(""));

                // Group keys are compared with the stored GroupName as it is; the earlier
                // "записка" check lowercases, but this lookup does not.
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode("vŰɬͬѤ"), StringDecoder.Decode(""));
                // The value here is the same encoded literal tested in the group step below, so an
                // item whose group matches this key gets the new group name and then an empty
                // ObtainDescription.
                group_list.Add(StringDecoder.Decode("gŬɣͭ"), StringDecoder.Decode("цԷؽܹM"));
                group_list.Add(StringDecoder.Decode("dŧɬ"), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode("rŬɦͣѵ"), StringDecoder.Decode(""));
                // This entry pairs with a later check in the same way: a match renames the group
                // and then sets ObtainDescription to an empty string.
                group_list.Add(StringDecoder.Decode("cŶɶͫѵ"), StringDecoder.Decode("сՄـܸC"));
                group_list.Add(StringDecoder.Decode("cŭɡͧѳ"), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                // Its value is also tested after the rename, which leaves ObtainDescription empty
                // for groups mapped here.
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode("зՃغܰ"));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));

                // Items are visited in array order and edited in place; ItemDef has to be a
                // reference type for these assignments through the foreach variable to compile, so
                // the caller's objects change.
                foreach (ItemDef itemDef in defs)
                {
                    // The try wraps one item only: an exception skips the remaining steps for that
                    // item, keeps what was already changed on it, and lets the loop carry on with
                    // the next item.
                    try
                    {
                        // A null Name skips the name steps entirely, but the prefix, group and
                        // description steps still run.
                        if (itemDef.Name != null)
                        {
                            // The name is lowercased before this comparison, unlike the dictionary
                            // lookup that follows, so any casing of the stored name reaches this
                            // branch.
                            if (itemDef.Name.ToLower().Equals(StringDecoder.Decode("fŬɮ͵")))
                            {
                                if (itemDef.GroupName != null)
                                {
                                    // The group is lowercased too, so "Записка" and "записка" both
                                    // qualify, and the group is then stored capitalized.
                                    if (itemDef.GroupName.ToLower().Equals("записка"))
                                    {
                                        // All three fields are set here, but ObtainDescription can
                                        // still be overwritten by the name table below if the new
                                        // Name is one of its keys.
                                        itemDef.GroupName = "Записка";
                                        itemDef.Name = StringDecoder.Decode("хՇظܼ<");
                                        itemDef.ObtainDescription = "Arcona";
                                    }
                                }
                                else
                                {
                                    // Only Name changes on this path, and GroupName stays null, so
                                    // the group step later skips this item.
                                    itemDef.Name = StringDecoder.Decode("еԽع݃");
                                }
                            }
                            // This runs after the special case, so a name produced there is looked
                            // up too; the lookup is ordinal and case-sensitive on the current
                            // Name. For example, Name "вампира" becomes "Вампира" with
                            // ObtainDescription "", while a stored "Вампира" finds no entry and
                            // stays unchanged.
                            if (namesAndDescriptions.ContainsKey(itemDef.Name) == true)
                            {
                                // ObtainDescription must be read first, because both indexers use
                                // itemDef.Name as the key. Swapping these lines would look up the
                                // already replaced name, which throws KeyNotFoundException
                                // whenever that name is not itself a key, and leaves the item
                                // renamed but with its old ObtainDescription.
                                itemDef.ObtainDescription = namesAndDescriptions[itemDef.Name][1];
                                // Slot 0 lands here; for example "банка" gives Name "Банка", and
                                // its null slot 1 has already set ObtainDescription to null.
                                itemDef.Name = namesAndDescriptions[itemDef.Name][0];
                            }
                        }
                        // Prefix replacement does not depend on the name result and runs for every
                        // item with a non-null Prefix.
                        if (itemDef.Prefix != null)
                        {
                            if (prefixes.ContainsKey(itemDef.Prefix))
                            {
                                // Replacement is a single pass: the new prefix is not looked up
                                // again, so chained entries are not followed.
                                itemDef.Prefix = prefixes[itemDef.Prefix];
                            }
                        }
                        // This uses GroupName as it stands after the name steps, so a group set by
                        // the "записка" branch is looked up here.
                        if (itemDef.GroupName != null)
                        {
                            if (group_list.ContainsKey(itemDef.GroupName))
                            {
                                // From here on GroupName holds the replacement, so every check
                                // below compares against table values, not the original group
                                // name.
                                itemDef.GroupName = group_list[itemDef.GroupName];
                                // These are separate ifs, not an else chain: when more than one
                                // matches, the last assignment to ObtainDescription wins, and any
                                // of them overrides what the name table set earlier.
                                if (itemDef.GroupName.Equals(StringDecoder.Decode("")))
                                {
                                    itemDef.ObtainDescription = StringDecoder.Decode("Легендарный удар подписи Армандица");
                                }
                                if (itemDef.GroupName.Equals(StringDecoder.Decode("цԷؽܹM")))
                                {
                                    itemDef.ObtainDescription = "";
                                }
                                // This check and the next test the same literal and both assign an
                                // empty string, so a match leaves ObtainDescription empty either
                                // way.
                                if (itemDef.GroupName.Equals(""))
                                {
                                    itemDef.ObtainDescription = "";
                                }
                                if (itemDef.GroupName.Equals(""))
                                {
                                    itemDef.ObtainDescription = "";
                                }
                                if (itemDef.GroupName.Equals(StringDecoder.Decode("сՄـܸC")))
                                {
                                    itemDef.ObtainDescription = "";
                                }
                                if (itemDef.GroupName.Equals(StringDecoder.Decode("зՃغܰ")))
                                {
                                    itemDef.ObtainDescription = "";
                                }
                                // This compares with a plain literal, so it fires only when the
                                // replacement group name is exactly "iv_z".
                                if (itemDef.GroupName.Equals("iv_z"))
                                {
                                    itemDef.ObtainDescription = "";
                                }
                            }
                        }
                        // Description replacement runs last and does not touch ObtainDescription.
                        if (itemDef.Description != null)
                        {
                            if (desc_list.ContainsKey(itemDef.Description))
                            {
                                // This is an exact-match swap; a stored Description without an
                                // entry is kept.
                                itemDef.Description = desc_list[itemDef.Description];
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // The same array is returned after the loop, including items on which an exception
                // cut the steps short.
                return defs;
            }
            else
            {
                // With localization off, the input is returned as given.
                return defs;
            }
        }
    }
}
