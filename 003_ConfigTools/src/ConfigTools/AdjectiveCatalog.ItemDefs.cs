using System;
using System.Collections.Generic;
using GameLibrary;
using System.ComponentModel;
using ConfigTools;

namespace ConfigTools
{
    public partial class AdjectiveCatalog
    {
        public ItemDef[] itemdef(ItemDef[] il)
        {
            this.LocalizationEnabled = LoadConfig(StringDecoder.Decode("Qŷɲ"));
            if (this.LocalizationEnabled)
            {
                Dictionary<string, List<string>> dt = new Dictionary<string, List<string>>();
                Dictionary<string, string> dt1 = new Dictionary<string, string>();
                Dictionary<string, string> group_list = new Dictionary<string, string>();
                Dictionary<string, string> desc_list = new Dictionary<string, string>();

                dt.Add(StringDecoder.Decode("fŨɶͯѱ"), new List<string> { StringDecoder.Decode("жՄـܶ1"), "" });
                dt.Add(StringDecoder.Decode("oŭɦ"), new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("lŰɤ"), new List<string> { StringDecoder.Decode("фՀضܱ"), "" });
                dt.Add(StringDecoder.Decode("lŪɦͤ"), new List<string> { StringDecoder.Decode("эԾـ݂1"), "" });
                dt.Add(StringDecoder.Decode("wŦɧͥ"), new List<string> { "", null });
                dt.Add("жабья кожа", new List<string> { "Жабья кожа", "" });
                dt.Add(StringDecoder.Decode("bŶɢͫѯ"), new List<string> { StringDecoder.Decode("вԱكܿ?"), "" });
                dt.Add(StringDecoder.Decode("fťɦ"), new List<string> { StringDecoder.Decode("ыԺلܿ"), "" });
                dt.Add(StringDecoder.Decode("gŶɦͣѥ"), new List<string> { StringDecoder.Decode("сԸطܰ"), "" });
                dt.Add(StringDecoder.Decode("iŦɣ͵"), new List<string> { StringDecoder.Decode("иՌكܿ"), "" });
                dt.Add("вампира", new List<string> { "Вампира", "" });
                dt.Add("охоты", new List<string> { "Охоты", "" });
                dt.Add(StringDecoder.Decode("iŪɮͪ"), new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("sŪɬͤ"), new List<string> { StringDecoder.Decode("жԻؿܿ"), "" });
                dt.Add(StringDecoder.Decode("fŦɧͳ"), new List<string> { StringDecoder.Decode("лԻذܿ"), "" });
                dt.Add(StringDecoder.Decode("fŬɬͤ"), new List<string> { StringDecoder.Decode("пԺق݀M"), "" });
                dt.Add(StringDecoder.Decode("vůɶͮѭ"), new List<string> { StringDecoder.Decode("тԱكܷ>"), "" });
                dt.Add(StringDecoder.Decode("gŨɬ͡Ѫ"), new List<string> { StringDecoder.Decode("еԸؼܻ"), "" });
                dt.Add(StringDecoder.Decode("uŨɢͬѪ"), new List<string> { StringDecoder.Decode("бԺقܸ1"), "" });
                dt.Add(StringDecoder.Decode("aţɳ"), new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("dŧɬ"), new List<string> { "Ulhshr", "" });
                dt.Add("dethstone", new List<string> { StringDecoder.Decode("еԻؿ݃"), "" });
                dt.Add(StringDecoder.Decode("qŭɥ"), new List<string> { StringDecoder.Decode("лՃف݃"), "" });
                dt.Add(StringDecoder.Decode("cŦɣͳ"), new List<string> { "Plahean", "" });
                dt.Add("kinkkih", new List<string> { "Kinkkih", "" });
                dt.Add("[ягодица]", new List<string> { "[Ягодица]", null });
                dt.Add("[нож]", new List<string> { "[Нож]", null });
                dt.Add(StringDecoder.Decode("gŬɫͯ"), new List<string> { "[Топор]", null });
                dt.Add("банка", new List<string> { "Банка", null });
                dt.Add(StringDecoder.Decode("vŪɬͦ"), new List<string> { "", null });
                dt.Add("карета", new List<string> { "Карета", null });
                dt.Add(StringDecoder.Decode("eŻɮͤ"), new List<string> { StringDecoder.Decode("нՃٍ"), "" });
                dt.Add("пумоки", new List<string> { "Пумоки", "" });
                dt.Add("", new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("išɵͧѳ"), new List<string> { StringDecoder.Decode("хՏلܲ2"), "" });
                dt.Add("[клинок ардо-брон]", new List<string> { "[Клинок ардо-брон]", "" });
                dt.Add("от 9 за сдается", new List<string> { "от 9 за сдается", "" });
                dt.Add(StringDecoder.Decode("mťɷ͡ѩ"), new List<string> { StringDecoder.Decode("иՌػ"), "" });
                dt.Add(":[напёрсток fergorn])", new List<string> { "[напёрсток fergorn])", "" });
                dt.Add("я 0", new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("tŪɮͤ"), new List<string> { "[Люк]", null });
                dt.Add("[лубочный]", new List<string> { StringDecoder.Decode("ыՊغܻ"), null });
                dt.Add("[бисерный]", new List<string> { StringDecoder.Decode("дԺلܸ1"), "" });
                dt.Add(StringDecoder.Decode("aţɦ"), new List<string> { StringDecoder.Decode("фՇؿܸ1"), null });
                dt.Add(StringDecoder.Decode("`Ŭɭͳ"), new List<string> { StringDecoder.Decode("бԶض݂M"), null });
                dt.Add(StringDecoder.Decode("qťɡͮѤ"), new List<string> { StringDecoder.Decode("хՁؼܺ"), "" });
                dt.Add(StringDecoder.Decode("fŬɢͫѳ"), new List<string> { StringDecoder.Decode("хՁفܺ"), "" });
                dt.Add(StringDecoder.Decode("aŧɥ"), new List<string> { "", "" });
                dt.Add("[скоп фб]", new List<string> { "", "" });
                dt.Add("[скоп.пони]", new List<string> { "", null });
                dt.Add("[скоп.фб]", new List<string> { StringDecoder.Decode("пԼكܸ1"), null });
                dt.Add("[скоп. пони]", new List<string> { "", null });
                dt.Add("[скоп. фб]", new List<string> { StringDecoder.Decode("пԷن"), null });
                dt.Add("зелье", new List<string> { "Зелье", null });
                dt.Add("сурьма т ", new List<string> { StringDecoder.Decode("йԺظܼC"), null });
                dt.Add("сурьма", new List<string> { "", null });
                dt.Add("каменная пыль", new List<string> { "Каменная пыль", null });
                dt.Add("[гать]", new List<string> { "[Гать]", null });
                dt.Add("зефирка", new List<string> { StringDecoder.Decode("ъԺك"), null });
                dt.Add(StringDecoder.Decode("qūɱ͡ѩ"), new List<string> { StringDecoder.Decode("сԴعܷ:"), null });
                dt.Add("покой", new List<string> { StringDecoder.Decode("ьԸطܽ"), null });
                dt.Add("о(.)(.)(.)(.)(.)о", new List<string> { "", null });
                dt.Add("(-)(^.^)(-)", new List<string> { "", null });
                dt.Add("сыворотка света", new List<string> { "Сыворотка света", null });
                dt.Add("педаль", new List<string> { "Педаль", null });
                dt.Add(StringDecoder.Decode("fŬɭ͵"), new List<string> { "Каменный разум", null });
                dt.Add("игольница фосерлита", new List<string> { "Игольница фосерлита", null });
                dt.Add("[мини атака]", new List<string> { "[Мини-атака]", null });
                dt.Add("[балансировка]", new List<string> { "[Балансировка]", null });
                dt.Add("[вечная колба]", new List<string> { "[Вечная колба]", null });
                dt.Add("[гардин]", new List<string> { "[Гардин]", null });
                dt.Add("[иглы белой крысы]", new List<string> { "[Иглы белой крысы]", null });
                dt.Add("[иней]", new List<string> { StringDecoder.Decode("цՃفܾ"), null });
                dt.Add(StringDecoder.Decode("hŪɯͣ"), new List<string> { "[Коробейка]", null });
                dt.Add("[нож плеймора]", new List<string> { "[Нож Плеймора]", null });
                dt.Add("[палица рваного когтя]", new List<string> { "[Палица Рваного Когтя]", null });
                dt.Add("[резинка]", new List<string> { "[Резинка]", null });
                dt.Add("[цирепик - коготь червеборак]", new List<string> { "[Цирепик - Коготь Червеборак]", null });
                dt.Add("[эбонока]", new List<string> { "[Эбонока]", null });
                dt.Add("журнал", new List<string> { "", null });
                dt.Add("бирка", new List<string> { "", null });
                dt.Add("биологическая руда", new List<string> { "", null });
                dt.Add("первая", new List<string> { StringDecoder.Decode("фՆؽܹ0"), null });
                dt.Add("часы", new List<string> { "Часы", "" });
                dt.Add("трос стихийной стали", new List<string> { "Трос стихийной стали", "" });
                dt.Add(StringDecoder.Decode("vŰɪ͡Ѫ"), new List<string> { StringDecoder.Decode("кԴظܸ1"), "" });
                dt.Add(StringDecoder.Decode("hŬɭͬ"), new List<string> { "Без воды", "" });
                dt.Add(StringDecoder.Decode("lŪɮ͵"), new List<string> { "Пилоруб", "" });
                dt.Add("труба", new List<string> { "Труба", "" });
                dt.Add(StringDecoder.Decode("nŪɪͤѤ"), new List<string> { StringDecoder.Decode("оԼط"), "" });
                dt.Add("сахар", new List<string> { "Сахар", "" });
                dt.Add("пыль_нихарры", new List<string> { "Пыль_нихарры", "" });
                dt.Add("компонент oleon cloak", new List<string> { StringDecoder.Decode("кՄزܲ"), "" });
                dt.Add(StringDecoder.Decode("iŬɮͥ"), new List<string> { StringDecoder.Decode("сԺكܾ1"), "" });
                dt.Add("owl necklace", new List<string> { "", "" });
                dt.Add("элементарный стихийный реагент", new List<string> { StringDecoder.Decode("иԶهܹ"), "" });
                dt.Add(StringDecoder.Decode("dŪɵͫѭ"), new List<string> { "", "" });
                dt.Add("сборка пила пулемет", new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("bŪɮͤ"), new List<string> { "Толче КА КА Лу", "" });
                dt.Add("[niphra]", new List<string> { "", "" });
                dt.Add("[нихиум]", new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("lŢɤ͵"), new List<string> { StringDecoder.Decode("хՇلܸ1"), "" });
                dt.Add("железная цельная руда", new List<string> { "", "" });
                dt.Add("полотно от 10 за выход", new List<string> { "", "" });
                dt.Add("адаман", new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("vŰɱͣѶ"), new List<string> { "", "" });
                dt.Add("металлическая маска", new List<string> { "", null });
                dt.Add("ваммель", new List<string> { "", "" });
                dt.Add("набедренник онигерит", new List<string> { "", "" });
                dt.Add("80 водоросль", new List<string> { "", "" });
                dt.Add("120 дерево", new List<string> { "", "" });
                dt.Add("120 красная глина", new List<string> { "", "" });
                dt.Add("120 песок", new List<string> { "", "" });
                dt.Add("120 уголь", new List<string> { "", "" });
                dt.Add("520_пыль_нихарры", new List<string> { "", "" });
                dt.Add("501_смазка", new List<string> { "", "" });
                dt.Add("84 губка", new List<string> { "", "" });
                dt.Add("56 синяя глина", new List<string> { "", "" });
                dt.Add("52  зола ", new List<string> { "", "" });
                dt.Add("48 глина", new List<string> { "", "" });
                dt.Add("वैराग्य", new List<string> { "", "" });
                dt.Add("durlakors 99  0  140 григ", new List<string> { "", "" });
                dt.Add("[мертвый_луч]", new List<string> { "", "" });
                dt.Add("[свистун]", new List<string> { "", "" });
                dt.Add("[трубка_духа]", new List<string> { "", "" });
                dt.Add("[хлопущка]", new List<string> { "", "" });
                dt.Add("[цветные_лампы]", new List<string> { "", "" });
                dt.Add("majic chian", new List<string> { "", "" });
                dt.Add("базальтовый", new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("vŴɪͩѤ"), new List<string> { StringDecoder.Decode("ыԺؾ"), "" });
                dt.Add("broken boulders", new List<string> { "", "" });
                dt.Add("glutton s", new List<string> { "", "" });
                dt.Add("groundscaper id water", new List<string> { "", "" });
                dt.Add("if wla", new List<string> { "", "" });
                dt.Add("itch", new List<string> { StringDecoder.Decode("пԺؿܼ5"), "" });
                dt.Add("mighty axle", new List<string> { StringDecoder.Decode("ьԹز݅"), "" });
                dt.Add("mizgor pretty", new List<string> { "", null });
                dt.Add("pale", new List<string> { "", null });
                dt.Add(StringDecoder.Decode("vŧɱͧѶ"), new List<string> { StringDecoder.Decode("эՇك݁>"), "" });
                dt.Add("regalsilver", new List<string> { "", "" });
                dt.Add("sculpted head", new List<string> { "", "" });
                dt.Add("sculpted heads", new List<string> { StringDecoder.Decode("тՉف"), "" });
                dt.Add("soft brown", new List<string> { "", "" });
                dt.Add("squirk", new List<string> { "", "" });
                dt.Add("winteroot", new List<string> { StringDecoder.Decode("лԸظܷC"), "" });
                dt.Add(StringDecoder.Decode("wŧɠ"), new List<string> { StringDecoder.Decode("фԲظ"), "" });
                dt.Add("[диоптаз]", new List<string> { StringDecoder.Decode("чԴلܸ1"), null });
                dt.Add("[лелантрин]", new List<string> { "", null });
                dt.Add("[пекелит]", new List<string> { "", null });
                dt.Add("[ронауллин]", new List<string> { "", "" });
                dt.Add("[фаролин]", new List<string> { StringDecoder.Decode("зԱط݂?"), "" });
                dt.Add(StringDecoder.Decode("wŢɡͪ"), new List<string> { StringDecoder.Decode("йԱًܼ;"), null });
                dt.Add(StringDecoder.Decode("pŪɮͤ"), new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("tŢɬͤ"), new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("bŰɬ"), new List<string> { StringDecoder.Decode("фՀظܱ"), null });
                dt.Add(StringDecoder.Decode("lŢɬͥ"), new List<string> { "", null });
                dt.Add(StringDecoder.Decode("oŧɦ"), new List<string> { StringDecoder.Decode("йԽرܱ"), null });
                dt.Add(StringDecoder.Decode("bŬɭ͵"), new List<string> { StringDecoder.Decode("фՆؽܽ1"), null });
                dt.Add("сумка,ларь", new List<string> { "", null });
                dt.Add(StringDecoder.Decode("mŦɤ͢ѫԥ٧ݬࡰ।"), new List<string> { "", "" });
                dt.Add(StringDecoder.Decode("gŬɰͤ"), new List<string> { StringDecoder.Decode("ыԷقܿ"), null });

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

                dt1.Add(StringDecoder.Decode("qţɶ"), StringDecoder.Decode(""));
                dt1.Add(StringDecoder.Decode(""), null);
                dt1.Add(StringDecoder.Decode("`ŷɵ"), StringDecoder.Decode(""));
                dt1.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                dt1.Add(StringDecoder.Decode("sŬɰͯ"), StringDecoder.Decode(""));

                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode("vŰɬͬѤ"), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode("gŬɣͭ"), StringDecoder.Decode("цԷؽܹM"));
                group_list.Add(StringDecoder.Decode("dŧɬ"), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode("rŬɦͣѵ"), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode("cŶɶͫѵ"), StringDecoder.Decode("сՄـܸC"));
                group_list.Add(StringDecoder.Decode("cŭɡͧѳ"), StringDecoder.Decode(""));
                group_list.Add(StringDecoder.Decode(""), StringDecoder.Decode(""));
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

                foreach (ItemDef id in il)
                {
                    try
                    {
                        if (id.Name != null)
                        {
                            if (id.Name.ToLower().Equals(StringDecoder.Decode("fŬɮ͵")))
                            {
                                if (id.GroupName != null)
                                {
                                    if (id.GroupName.ToLower().Equals("записка"))
                                    {
                                        id.GroupName = "Записка";
                                        id.Name = StringDecoder.Decode("хՇظܼ<");
                                        id.ObtainDescription = "Arcona";
                                    }
                                }
                                else
                                {
                                    id.Name = StringDecoder.Decode("еԽع݃");
                                }
                            }
                            if (dt.ContainsKey(id.Name) == true)
                            {
                                id.ObtainDescription = dt[id.Name][1];
                                id.Name = dt[id.Name][0];
                            }
                        }
                        if (id.Prefix != null)
                        {
                            if (dt1.ContainsKey(id.Prefix))
                            {
                                id.Prefix = dt1[id.Prefix];
                            }
                        }
                        if (id.GroupName != null)
                        {
                            if (group_list.ContainsKey(id.GroupName))
                            {
                                id.GroupName = group_list[id.GroupName];
                                if (id.GroupName.Equals(StringDecoder.Decode("")))
                                {
                                    id.ObtainDescription = StringDecoder.Decode("Легендарный удар подписи Армандица");
                                }
                                if (id.GroupName.Equals(StringDecoder.Decode("цԷؽܹM")))
                                {
                                    id.ObtainDescription = "";
                                }
                                if (id.GroupName.Equals(""))
                                {
                                    id.ObtainDescription = "";
                                }
                                if (id.GroupName.Equals(""))
                                {
                                    id.ObtainDescription = "";
                                }
                                if (id.GroupName.Equals(StringDecoder.Decode("сՄـܸC")))
                                {
                                    id.ObtainDescription = "";
                                }
                                if (id.GroupName.Equals(StringDecoder.Decode("зՃغܰ")))
                                {
                                    id.ObtainDescription = "";
                                }
                                if (id.GroupName.Equals("iv_z"))
                                {
                                    id.ObtainDescription = "";
                                }
                            }
                        }
                        if (id.Description != null)
                        {
                            if (desc_list.ContainsKey(id.Description))
                            {
                                id.Description = desc_list[id.Description];
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                return il;
            }
            else
            {
                return il;
            }
        }
    }
}
