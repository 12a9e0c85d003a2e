/*
 * Rebuilds localized phrases and handles hotkeys. closure pairs each word of a generated phrase
 * with the part of speech at the same position in the rendered rule, swaps words for dictionary
 * forms or transliterations, then makes the adjective agree with the requested rule or with the
 * gender GetGrammaticalGender reads from a noun's last letter. keys compares two keyboard states
 * so each hotkey acts once per press; most hotkeys first re-read SpecialFeatures through
 * LoadConfig and act only in single player, changing difficulty, tile sheet or speed, or copying
 * and reloading a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Game;
using Game.Common;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ConfigTools
{
	public partial class AdjectiveCatalog
	{
		/// <summary>
		/// Words are split on single spaces and must not outnumber renderedRule's parts, or
		/// indexing that list throws outside any try block.
		/// </summary>
		public string closure(string words, SpeechRule requestedRule, SpeechRule renderedRule)
		{
			int gender = 0;
			int partIndex = 0;
			int adjectiveIndex = -1;
			string pattern = StringDecoder.Decode("");
			string nounForm = string.Empty;
			string key = string.Empty;
			List<KeyValuePair<string, PartOfSpeech>> partByWord = new List<KeyValuePair<string, PartOfSpeech>>();
			List<string> outputWords = new List<string>();
			words = words.Replace(StringDecoder.Decode("pūɧ̡"), StringDecoder.Decode(""));
			string[] wordList = words.Split(new char[]
			{
				' '
			});
			// When counts differ, the first match of pattern is trimmed, kept as key and cut from
			// the text before re-splitting; words equal to the decoded comparison string are then
			// paired with key instead.
			if (wordList.Length != renderedRule.SpeechParts.Count)
			{
				MatchCollection matchCollection = new Regex(pattern).Matches(words);
				if (matchCollection.Count > 0)
				{
					key = matchCollection[0].Groups[0].Value.Trim();
					words = words.Replace(key, StringDecoder.Decode("")).Trim();
					wordList = words.Split(new char[]
					{
						' '
					});
				}
				foreach (string word in wordList)
				{
					if (word.Equals(StringDecoder.Decode("")))
					{
						partByWord.Add(new KeyValuePair<string, PartOfSpeech>(key, renderedRule.SpeechParts[partIndex]));
					}
					else
					{
						partByWord.Add(new KeyValuePair<string, PartOfSpeech>(word, renderedRule.SpeechParts[partIndex]));
					}
					partIndex++;
				}
				partIndex = 0;
			}
			else
			{
				wordList = words.Split(new char[]
				{
					' '
				});
				foreach (string word in wordList)
				{
					partByWord.Add(new KeyValuePair<string, PartOfSpeech>(word, renderedRule.SpeechParts[partIndex]));
					partIndex++;
				}
				partIndex = 0;
			}
			// partIndex grows only after a word is added, so it always equals outputWords.Count
			// and adjectiveIndex is a valid index into outputWords. A word whose lookup throws is
			// left out of the result.
			foreach ((string word, PartOfSpeech wordPart) in partByWord)
			{
				try
				{
					switch (wordPart)
					{
					case PartOfSpeech.Adjective:
						outputWords.Add(word);
						break;
					case PartOfSpeech.Noun:
						outputWords.Add(word);
						break;
					// Form 0 is the default; form 1 is taken when requestedRule has a Noun and
					// form 2 when it has an Adjective, the later check winning if both are
					// present. The chosen form sets gender.
					case PartOfSpeech.LadjectiveN:
						nounForm = Nouns()[word.ToLower()][0];
						if (requestedRule.SpeechParts.Contains(PartOfSpeech.Noun))
						{
							nounForm = Nouns()[word.ToLower()][1];
						}
						if (requestedRule.SpeechParts.Contains(PartOfSpeech.Adjective))
						{
							nounForm = Nouns()[word.ToLower()][2];
						}
						gender = this.GetGrammaticalGender(nounForm);
						outputWords.Add(nounForm);
						break;
					case PartOfSpeech.Ladjective:
						gender = this.GetGrammaticalGender(word);
						outputWords.Add(word);
						break;
					// Only the position is kept, because the adjective's form depends on gender,
					// which a later word may set.
					case PartOfSpeech.LadjectiveA:
						adjectiveIndex = partIndex;
						outputWords.Add(word);
						break;
					case PartOfSpeech.LadjectiveV:
						nounForm = Nouns()[word.ToLower()][2];
						outputWords.Add(nounForm);
						break;
					case PartOfSpeech.Verb:
						outputWords.Add(word);
						break;
					// Any character outside a to z after lowercasing throws in
					// cyrillic_from_latin, and the name is then left out.
					case PartOfSpeech.ProperNoun:
					case PartOfSpeech.FirstName:
					case PartOfSpeech.LastName:
					case PartOfSpeech.Nickname:
					case PartOfSpeech.PlaceName:
						outputWords.Add(this.cyrillic_from_latin(word));
						break;
					default:
						outputWords.Add(word);
						break;
					}
					partIndex++;
				}
				catch
				{
				}
			}
			// These lookups run outside the try, so an adjective missing from Adjectives() throws
			// out of closure. The gender branch runs last and overrides the form picked from
			// requestedRule; gender holds the value of the last LadjectiveN or Ladjective word, 0
			// if none. Gender 2 or 3 picks form 2, 1 picks form 1, anything else form 0.
			if (adjectiveIndex != -1)
			{
				string adjective = outputWords[adjectiveIndex].ToLower();
				if (requestedRule.SpeechParts.Contains(PartOfSpeech.Noun))
				{
					outputWords[adjectiveIndex] = Adjectives()[adjective][1];
				}
				if (requestedRule.SpeechParts.Contains(PartOfSpeech.Adjective))
				{
					outputWords[adjectiveIndex] = Adjectives()[adjective][3];
				}
				if (renderedRule.SpeechParts.Contains(PartOfSpeech.LadjectiveN) || renderedRule.SpeechParts.Contains(PartOfSpeech.Ladjective))
				{
					switch (gender)
					{
					case 1:
						outputWords[adjectiveIndex] = Adjectives()[adjective][1];
						break;
					case 2:
						outputWords[adjectiveIndex] = Adjectives()[adjective][2];
						break;
					case 3:
						outputWords[adjectiveIndex] = Adjectives()[adjective][2];
						break;
					default:
						outputWords[adjectiveIndex] = Adjectives()[adjective][0];
						break;
					}
				}
			}
			// Each word is capitalized by UppercaseFirst and prefixed with the decoded separator;
			// Trim removes leading and trailing whitespace from the joined text.
			words = string.Empty;
			foreach (string outputWord in outputWords)
			{
				words = words + StringDecoder.Decode("!") + LanguageSettings.UppercaseFirst(outputWord);
			}
			return words.Trim();
		}

		/// <summary>
		/// Changes the passed rule in place and returns it; only the first occurrence of oldPart is
		/// replaced, and an absent part leaves the rule unchanged.
		/// </summary>
		public SpeechRule part(SpeechRule rule, PartOfSpeech oldPart, PartOfSpeech newPart)
		{
			if (!rule.SpeechParts.Contains(oldPart))
			{
				return rule;
			}
			int index = rule.SpeechParts.FindIndex((PartOfSpeech w) => w == oldPart);
			if (index >= 0)
			{
				rule.SpeechParts[index] = newPart;
			}
			return rule;
		}

		/// <summary>
		/// Reads only the final character: е or о gives 1, а or я gives 2, и or ы gives 3, anything
		/// else 0. An empty word throws because index -1 is read.
		/// </summary>
		public int GetGrammaticalGender(string word)
		{
			char[] letters = word.ToCharArray();
			char lastLetter = letters[letters.Length - 1];
			int result;
			switch (lastLetter)
			{
			case 'е':
			case 'о':
				result = 1;
				break;
			case 'а':
			case 'я':
				result = 2;
				break;
			case 'и':
			case 'ы':
				result = 3;
				break;
			default:
				result = 0;
				break;
			}
			return result;
		}

		/// <summary>
		/// Lowercases the input and concatenates the table entry for each letter; only the 26 Latin
		/// letters are keys, so spaces, digits or other characters throw KeyNotFoundException.
		/// </summary>
		public string cyrillic_from_latin(string latin)
		{
			Dictionary<char, string> dictionary = new Dictionary<char, string>();
			dictionary.Add('a', StringDecoder.Decode("б"));
			dictionary.Add('b', StringDecoder.Decode("а"));
			dictionary.Add('c', StringDecoder.Decode("ч"));
			dictionary.Add('d', StringDecoder.Decode("е"));
			dictionary.Add('e', StringDecoder.Decode("й"));
			dictionary.Add('f', StringDecoder.Decode("х"));
			dictionary.Add('g', StringDecoder.Decode("в"));
			dictionary.Add('h', StringDecoder.Decode("ф"));
			dictionary.Add('i', StringDecoder.Decode("й"));
			dictionary.Add('j', StringDecoder.Decode("жԷ"));
			dictionary.Add('k', StringDecoder.Decode("л"));
			dictionary.Add('l', StringDecoder.Decode("к"));
			dictionary.Add('m', StringDecoder.Decode("н"));
			dictionary.Add('n', StringDecoder.Decode("м"));
			dictionary.Add('o', StringDecoder.Decode("п"));
			dictionary.Add('p', StringDecoder.Decode("о"));
			dictionary.Add('q', StringDecoder.Decode("иՂ"));
			dictionary.Add('r', StringDecoder.Decode("с"));
			dictionary.Add('s', StringDecoder.Decode("р"));
			dictionary.Add('t', StringDecoder.Decode("у"));
			dictionary.Add('u', StringDecoder.Decode("т"));
			dictionary.Add('v', StringDecoder.Decode("г"));
			dictionary.Add('w', StringDecoder.Decode("г"));
			dictionary.Add('x', StringDecoder.Decode("иՀ"));
			dictionary.Add('y', StringDecoder.Decode("вԸ"));
			dictionary.Add('z', StringDecoder.Decode("ж"));
			return string.Concat(Enumerable.Select<char, string>(latin.ToLower(), (char x) => dictionary[x]));
		}

		/// <summary>
		/// Each action fires only on the frame a key goes from up to down, so holding it repeats
		/// nothing; current is returned so the caller can pass it back as previous. A config hotkey
		/// with SpecialFeatures off returns at once, skipping the checks for keys below it.
		/// </summary>
		public KeyboardState keys(KeyboardState current, KeyboardState previous)
		{
			// Runs without the config or single-player checks and only writes two random item
			// names for the player faction's language to the console.
			if (current.IsKeyDown(Keys.F2) && previous.IsKeyUp(Keys.F2))
			{
				Console.WriteLine(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomItemName(GnomanEmpire.Instance.World.AIDirector.PlayerFaction.FactionDef.LanguageID, ItemID.Sword.ToString()));
				Console.WriteLine(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomItemName(GnomanEmpire.Instance.World.AIDirector.PlayerFaction.FactionDef.LanguageID, ItemID.Shield.ToString()));
			}
			if (GnomanEmpire.Instance.IsSinglePlayer() && (current.IsKeyDown(Keys.F12) && previous.IsKeyUp(Keys.F12)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return current;
				}
				// Cycles Peaceful, Easy, Normal, Hard, SuddenDeath and back to Peaceful; Custom
				// also goes to Peaceful.
				switch (GnomanEmpire.Instance.World.DifficultySettings.Difficulty)
				{
				case GameMode.Normal:
					GnomanEmpire.Instance.World.DifficultySettings.Difficulty = GameMode.Hard;
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					break;
				case GameMode.Peaceful:
					GnomanEmpire.Instance.World.DifficultySettings.Difficulty = GameMode.Easy;
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					break;
				case GameMode.Easy:
					GnomanEmpire.Instance.World.DifficultySettings.Difficulty = GameMode.Normal;
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					break;
				case GameMode.Hard:
					GnomanEmpire.Instance.World.DifficultySettings.Difficulty = GameMode.SuddenDeath;
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					break;
				case GameMode.SuddenDeath:
					GnomanEmpire.Instance.World.DifficultySettings.Difficulty = GameMode.Peaceful;
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					break;
				case GameMode.Custom:
					GnomanEmpire.Instance.World.DifficultySettings.Difficulty = GameMode.Peaceful;
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					break;
				}
			}
			if (GnomanEmpire.Instance.IsSinglePlayer() && (current.IsKeyDown(Keys.F10) && previous.IsKeyUp(Keys.F10)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return current;
				}
				string[] files = Directory.GetFiles(StringDecoder.Decode(""));
				List<string> tileSheets = files.ToList<string>();
				// With one file or none the sheet is kept, but the tile set below is still
				// rebuilt. An unlisted sheet gives IndexOf -1, which is below Count - 1, so the
				// first file is chosen; the last file wraps to index 0.
				if (tileSheets.Count > 1)
				{
					int index = tileSheets.IndexOf(GnomanEmpire.Instance.World.TileSheet.Replace(StringDecoder.Decode("."), StringDecoder.Decode("]")));
					if (index < tileSheets.Count - 1)
					{
						GnomanEmpire.Instance.World.TileSheet = tileSheets[index + 1].Replace(StringDecoder.Decode("]"), StringDecoder.Decode("."));
					}
					else
					{
						GnomanEmpire.Instance.World.TileSheet = tileSheets[0].Replace(StringDecoder.Decode("]"), StringDecoder.Decode("."));
					}
				}
				GnomanEmpire.Instance.Map.TileSet = new TileSet(GnomanEmpire.Instance.World.GetTilesheet(), new Vector2(32f, 16f));
				// The message uses the third '/'-separated segment of the sheet path, so the path
				// needs at least three segments.
				GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode("") + GnomanEmpire.Instance.World.TileSheet.Split(new char[]
				{
					'/'
				})[2].Replace(StringDecoder.Decode("*ųɬͦ"), StringDecoder.Decode("")), false);
			}
			if (GnomanEmpire.Instance.IsSinglePlayer() && (current.IsKeyDown(Keys.F5) && previous.IsKeyUp(Keys.F5)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return current;
				}
				// Blocks the calling thread, polling every 500 ms, until the background save job
				// completes, so the copy below reads a finished file.
				GnomanEmpire.Instance.GuiManager.HUD.SaveGame();
				while (!GnomanEmpire.Instance.BackgroundJob.IsCompleted)
				{
					Thread.Sleep(500);
				}
				string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				directoryName += StringDecoder.Decode("");
				using (Dictionary<string, GameSaveHeader>.Enumerator enumerator = GnomanEmpire.Instance.SaveFileHeaders(false).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, GameSaveHeader> keyValuePair = enumerator.Current;
						// Only the first header whose faction name matches the player faction is
						// used; the target directory is emptied or created only then, and the copy
						// overwrites an existing file.
						if (keyValuePair.Value.FactionName == GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name)
						{
							if (Directory.Exists(directoryName))
							{
								DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
								FileInfo[] files = directoryInfo.GetFiles();
								for (int i = 0; i < files.Length; i++)
								{
									FileInfo fileInfo = files[i];
									File.Delete(fileInfo.FullName);
								}
							}
							else
							{
								Directory.CreateDirectory(directoryName);
							}
							File.Copy(GnomanEmpire.SaveFolderPath(null) + StringDecoder.Decode("") + keyValuePair.Key, directoryName + keyValuePair.Key, true);
							GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
							break;
						}
					}
				}
			}
			if (GnomanEmpire.Instance.IsSinglePlayer() && (current.IsKeyDown(Keys.F1) && previous.IsKeyUp(Keys.F1)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return current;
				}
				// Presses step the speed from paused to 1 and unpaused, then 2, 4, 8, and 16,
				// which exceeds 8 and becomes 0 with the game paused again.
				if (GnomanEmpire.Instance.World.Paused.Value)
				{
					GnomanEmpire.Instance.World.GameSpeed.Value = 1f;
					GnomanEmpire.Instance.World.Paused.Value = !GnomanEmpire.Instance.World.Paused.Value;
				}
				else
				{
					GnomanEmpire.Instance.World.GameSpeed.Value = GnomanEmpire.Instance.World.GameSpeed.Value * 2f;
					if (GnomanEmpire.Instance.World.GameSpeed.Value > 8f)
					{
						GnomanEmpire.Instance.World.GameSpeed.Value = 0f;
						GnomanEmpire.Instance.World.Paused.Value = !GnomanEmpire.Instance.World.Paused.Value;
					}
				}
			}
			// Unlike the other config hotkeys, this one is not limited to single player on entry;
			// the notifications below appear only in single player.
			if (current.IsKeyDown(Keys.F9) && previous.IsKeyUp(Keys.F9))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return current;
				}
				string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				directoryName += StringDecoder.Decode("");
				string saveFolderPath = GnomanEmpire.SaveFolderPath(null);
				if (Directory.Exists(directoryName))
				{
					FileListWorker worker = new FileListWorker();
					worker.files = new List<string>();
					DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
					FileInfo[] files = directoryInfo.GetFiles();
					for (int i = 0; i < files.Length; i++)
					{
						FileInfo fileInfo = files[i];
						worker.files.Add(Path.GetFileName(fileInfo.FullName));
					}
					if (worker.files.Count > 0)
					{
						// In single player the calling thread waits, polling every 500 ms, for
						// ResumeGame to end before FinishLoadingGame; otherwise BeginLoadGame runs
						// on its own thread and this method returns without waiting.
						if (GnomanEmpire.Instance.IsSinglePlayer())
						{
							Thread thread = new Thread(new ThreadStart(worker.ResumeGame));
							thread.Start();
							while (thread.IsAlive)
							{
								Thread.Sleep(500);
							}
							GnomanEmpire.Instance.FinishLoadingGame();
							GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
						}
						else
						{
							Thread thread = new Thread(new ThreadStart(worker.BeginLoadGame));
							thread.Start();
						}
					}
					else if (GnomanEmpire.Instance.IsSinglePlayer())
					{
						GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
					}
				}
				else if (GnomanEmpire.Instance.IsSinglePlayer())
				{
					GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode(""), false);
				}
			}
			return current;
		}
	}
}
