/*
 * Translates game definition data into Russian when LoadConfig("rus.cfg") returns true, and
 * reorders speech rules. factiondef and helptopicdef each re-read the flag into
 * LocalizationEnabled, replace matching strings in place, and return the same array they received.
 * rules copies a rule's part list, then reorders and renames entries, using part from the other
 * half of the class for single swaps.
 */
using GameLibrary;
using System.Collections.Generic;

namespace ConfigTools
{
	public partial class AdjectiveCatalog
	{
		/// <summary>
		/// Each dictionary value holds the translated name at index 0 and the description at index
		/// 1; factions whose SubType is not a key keep their text.
		/// </summary>
		public FactionDef[] factiondef(FactionDef[] orig)
		{
			LocalizationEnabled = LoadConfig("rus.cfg");
			if (LocalizationEnabled)
			{
				Dictionary<string, List<string>> factionsdefs = new Dictionary<string, List<string>>();
				factionsdefs.Add("Human", new List<string>() { "Люди", "Звагуриан королевство – одно из сильнейших человечности сообществ мировые, и сообщества агрессивный среди них." });
				factionsdefs.Add("Dwarf", new List<string>() { "Гномы", "Семь Подземелья королевство – родина жизни для многих гоблины и гномы." });
				factionsdefs.Add("Goblin", new List<string>() { "Гоблины", "Гномы и гоблины два главных рас Семь Подземелья. В то время как состояние гоблины был друг власти, собственность создатель."});
				factionsdefs.Add("Elf", new List<string>() { "Эльфы", "Эльфы король основал его Вест-Империя, Зараготical Эмпайр, с первоначального горстки колонистов люди. Кризис пришел когда колонисты доставлены из цивилизация привет сопротивление эльфы." });
				foreach (FactionDef faction in orig)
				{
					// Description is written before SubType because the lookup key is the old
					// SubType; after SubType is replaced, the translated name is not a key and the
					// lookup would throw.
					if (factionsdefs.ContainsKey(faction.SubType))
					{
						faction.Description = factionsdefs[faction.SubType][1];
						faction.SubType = factionsdefs[faction.SubType][0];
					}
				}
			}
			return orig;
		}

		/// <summary>
		/// Matching is by whole, exact string. Titles are checked at five nesting levels, from the
		/// array items down to fourthTopic, and body items from the second level down. Every
		/// visited Topics and BodyItems list must be non-null, since foreach over null throws.
		/// </summary>
		public HelpTopic[] helptopicdef(HelpTopic[] orig)
		{
			LocalizationEnabled = LoadConfig("rus.cfg");
			if (!LocalizationEnabled)
				return orig;
			
			Dictionary<string, string> titlesdef = new Dictionary<string, string>();
			titlesdef.Add("The Basics", "Основы");
			titlesdef.Add("General Gameplay", "Общий геймплей");
			titlesdef.Add("Getting Started", "Начало");
			titlesdef.Add("Main Menu", "Главное меню");
			titlesdef.Add("Main Game Window", "Главное окно игры");
			titlesdef.Add("Controller Support", "Контроллеры");
			titlesdef.Add("Saving and Restoring Games", "Сохранение и загрузка игр");
			titlesdef.Add("What to Do", "Что делать");
			Dictionary<string, string> bodydef = new Dictionary<string, string>();
			bodydef.Add("(C) Jane Doe / John Roe 2011", "(C) Jane Doe / John Roe 2011");
			bodydef.Add("This is Beta 8. Please report all bugs.", "Это Бета 8. Пожалуйста, сообщите обо всех ошибках.");
			bodydef.Add("Please register on the forums at www.gnomoria.com.", "Пожалуйста, зарегистрируйтесь на форумах не www.gnomoria.com.");
			bodydef.Add("Credits", "Кредиты");
			bodydef.Add("It is advised that you play a tutorial game or view the YouTube tutorials before attempting your first game. However, we put together some basic information here for those eager to dive into their first game!", 
			            "Он советуем, что вы играете учебник игры или просмотра YouTube учебники перед попыткой игра первый. Однако, мы собраны вместе некоторые основную информацию здесь для тех, кто с нетерпением ждет, чтобы нырять их первые игры!");

			foreach (HelpTopic topic in orig)
			{
				if (titlesdef.ContainsKey(topic.Title))
					topic.Title = titlesdef[topic.Title];
				foreach (HelpTopic subTopic in topic.Topics)
				{
					if (titlesdef.ContainsKey(subTopic.Title))
						subTopic.Title = titlesdef[subTopic.Title];
					foreach (HelpBodyItem item in subTopic.BodyItems)
					{
						if (bodydef.ContainsKey(item.Body))
							item.Body = bodydef[item.Body];
					}
					foreach (HelpTopic subsubTopic in subTopic.Topics)
					{
						if (titlesdef.ContainsKey(subsubTopic.Title))
							subsubTopic.Title = titlesdef[subsubTopic.Title];
						foreach (HelpBodyItem item in subsubTopic.BodyItems)
						{
							if (bodydef.ContainsKey(item.Body))
								item.Body = bodydef[item.Body];
						}
						foreach (HelpTopic thirdTopic in subsubTopic.Topics)
						{
							if (titlesdef.ContainsKey(thirdTopic.Title))
								thirdTopic.Title = titlesdef[thirdTopic.Title];
							foreach (HelpBodyItem item in thirdTopic.BodyItems)
							{
								if (bodydef.ContainsKey(item.Body))
									item.Body = bodydef[item.Body];
							}
							foreach (HelpTopic fourthTopic in thirdTopic.Topics)
							{
								if (titlesdef.ContainsKey(fourthTopic.Title))
									fourthTopic.Title = titlesdef[fourthTopic.Title];
								foreach (HelpBodyItem item in fourthTopic.BodyItems)
								{
									if (bodydef.ContainsKey(item.Body))
										item.Body = bodydef[item.Body];
								}
							}
						}
					}
				}
			}
			return orig;
		}

		/// <summary>
		/// Its only effect is to refresh LocalizationEnabled from "rus.cfg".
		/// </summary>
		public void words()
		{
			LocalizationEnabled = LoadConfig("rus.cfg");
			if (LocalizationEnabled)
			{
			}
		}
		
		/// <summary>
		/// Works on a copied part list, so the caller's rule is unchanged. Example: [ItemName, Or,
		/// FloatTotalSum] loses Or, FloatTotalSum is moved to the end, and ItemName becomes
		/// IntTotalCount, giving [IntTotalCount, FloatTotalSum].
		/// </summary>
		public SpeechRule rules(SpeechRule rule)
		{
			SpeechRule newrule = new SpeechRule();
			newrule.SpeechParts = new List<PartOfSpeech>(rule.SpeechParts);
			// List.Remove drops only the first occurrence, so a second Or or PAnd stays.
			if (rule.SpeechParts.Contains(PartOfSpeech.Or))
				newrule.SpeechParts.Remove(PartOfSpeech.Or);
			if (rule.SpeechParts.Contains(PartOfSpeech.PAnd))
				newrule.SpeechParts.Remove(PartOfSpeech.PAnd);
			// This tests the original list, so the original must not be empty, and an Or at its
			// front still counts as the first part.
			if (!rule.SpeechParts[0].Equals(PartOfSpeech.FloatTotalSum))
			{
				// FloatTotalSum is re-added at the end only when Remove found it, so it is never
				// added when missing.
				if (newrule.SpeechParts.Remove(PartOfSpeech.FloatTotalSum))
					newrule.SpeechParts.Add(PartOfSpeech.FloatTotalSum);
				newrule = part(newrule, PartOfSpeech.ItemName, PartOfSpeech.IntTotalCount);
			}
			// A list starting with ItemString needs a second part here; ItemString followed by
			// IntTotalSum becomes IntTotalSum first, with ItemString last.
			if (newrule.SpeechParts[0].Equals(PartOfSpeech.ItemString) && newrule.SpeechParts[1].Equals(PartOfSpeech.IntTotalSum))
			{
				newrule.SpeechParts.Remove(PartOfSpeech.ItemString);
				newrule.SpeechParts.Add(PartOfSpeech.ItemString);
			}
			// part replaces only the first match; if the step above already turned the first
			// ItemName into IntTotalCount, the next ItemName is the one replaced.
			newrule = part(newrule, PartOfSpeech.IntTotalSkill, PartOfSpeech.ItemString);
			newrule = part(newrule, PartOfSpeech.ItemName, PartOfSpeech.ItemString);
			return newrule;
		}
	}
}
