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
		public string closure(string ac, SpeechRule ad, SpeechRule ae)
		{
			int num = 0;
			int num2 = 0;
			int num4 = -1;
			string text = StringDecoder.Decode("");
			string text2 = string.Empty;
			string key = string.Empty;
			Dictionary<string, PartOfSpeech> dictionary = new Dictionary<string, PartOfSpeech>();
			List<string> list = new List<string>();
			ac = ac.Replace(StringDecoder.Decode("pūɧ̡"), StringDecoder.Decode(""));
			string[] array = ac.Split(new char[]
			{
				' '
			});
			if (array.Length != ae.SpeechParts.Count)
			{
				MatchCollection matchCollection = new Regex(text).Matches(ac);
				if (matchCollection.Count > 0)
				{
					key = matchCollection[0].Groups[0].Value.Trim();
					ac = ac.Replace(key, StringDecoder.Decode("")).Trim();
					array = ac.Split(new char[]
					{
						' '
					});
				}
				foreach (string key2 in array)
				{
					if (key2.Equals(StringDecoder.Decode("")))
					{
						dictionary.Add(key, ae.SpeechParts[num2]);
					}
					else
					{
						dictionary.Add(key2, ae.SpeechParts[num2]);
					}
					num2++;
				}
				num2 = 0;
			}
			else
			{
				array = ac.Split(new char[]
				{
					' '
				});
				foreach (string key3 in array)
				{
					dictionary.Add(key3, ae.SpeechParts[num2]);
					num2++;
				}
				num2 = 0;
			}
			foreach (string text3 in dictionary.Keys)
			{
				try
				{
					switch (dictionary[text3])
					{
					case PartOfSpeech.Adjective:
						list.Add(text3);
						break;
					case PartOfSpeech.Noun:
						list.Add(text3);
						break;
					case PartOfSpeech.LadjectiveN:
						text2 = Nouns()[text3.ToLower()][0];
						if (ad.SpeechParts.Contains(PartOfSpeech.Noun))
						{
							text2 = Nouns()[text3.ToLower()][1];
						}
						if (ad.SpeechParts.Contains(PartOfSpeech.Adjective))
						{
							text2 = Nouns()[text3.ToLower()][2];
						}
						num = this.GetGrammaticalGender(text2);
						list.Add(text2);
						break;
					case PartOfSpeech.Ladjective:
						num = this.GetGrammaticalGender(text3);
						list.Add(text3);
						break;
					case PartOfSpeech.LadjectiveA:
						num4 = num2;
						list.Add(text3);
						break;
					case PartOfSpeech.LadjectiveV:
						text2 = Nouns()[text3.ToLower()][2];
						list.Add(text2);
						break;
					case PartOfSpeech.Verb:
						list.Add(text3);
						break;
					case PartOfSpeech.ProperNoun:
					case PartOfSpeech.FirstName:
					case PartOfSpeech.LastName:
					case PartOfSpeech.Nickname:
					case PartOfSpeech.PlaceName:
						list.Add(this.cyrillic_from_latin(text3));
						break;
					default:
						list.Add(text3);
						break;
					}
					num2++;
				}
				catch
				{
				}
			}
			if (num4 != -1)
			{
				if (ad.SpeechParts.Contains(PartOfSpeech.Noun))
				{
					list[num4] = Adjectives()[list[num4].ToLower()][1];
				}
				if (ad.SpeechParts.Contains(PartOfSpeech.Adjective))
				{
					list[num4] = Adjectives()[list[num4].ToLower()][3];
				}
				if (ae.SpeechParts.Contains(PartOfSpeech.LadjectiveN) || ae.SpeechParts.Contains(PartOfSpeech.Ladjective))
				{
					switch (num)
					{
					case 1:
						list[num4] = Adjectives()[list[num4].ToLower()][1];
						break;
					case 2:
						list[num4] = Adjectives()[list[num4].ToLower()][2];
						break;
					case 3:
						list[num4] = Adjectives()[list[num4].ToLower()][2];
						break;
					default:
						list[num4] = Adjectives()[list[num4].ToLower()][0];
						break;
					}
				}
			}
			ac = string.Empty;
			foreach (string str in list)
			{
				ac = ac + StringDecoder.Decode("!") + LanguageSettings.UppercaseFirst(str);
			}
			return ac.Trim();
		}

		public SpeechRule part(SpeechRule ac, PartOfSpeech ad, PartOfSpeech ae)
		{
			if (!ac.SpeechParts.Contains(ad))
			{
				return ac;
			}
			int num = ac.SpeechParts.FindIndex((PartOfSpeech w) => w == ad);
			if (num >= 0)
			{
				ac.SpeechParts[num] = ae;
			}
			return ac;
		}

		public int GetGrammaticalGender(string ac)
		{
			char[] array = ac.ToCharArray();
			char c = array[array.Length - 1];
			int result;
			switch (c)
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

		public string cyrillic_from_latin(string ac)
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
			return string.Concat(Enumerable.Select<char, string>(ac.ToLower(), (char x) => dictionary[x]));
		}

		public KeyboardState keys(KeyboardState ac, KeyboardState ad)
		{
			if (ac.IsKeyDown(Keys.F2) && ad.IsKeyUp(Keys.F2))
			{
				Console.WriteLine(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomItemName(GnomanEmpire.Instance.World.AIDirector.PlayerFaction.FactionDef.LanguageID, ItemID.Sword.ToString()));
				Console.WriteLine(GnomanEmpire.Instance.GameDefs.LanguageSettings.RandomItemName(GnomanEmpire.Instance.World.AIDirector.PlayerFaction.FactionDef.LanguageID, ItemID.Shield.ToString()));
			}
			if (GnomanEmpire.Instance.IsSinglePlayer() && (ac.IsKeyDown(Keys.F12) && ad.IsKeyUp(Keys.F12)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return ac;
				}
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
			if (GnomanEmpire.Instance.IsSinglePlayer() && (ac.IsKeyDown(Keys.F10) && ad.IsKeyUp(Keys.F10)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return ac;
				}
				string[] files = Directory.GetFiles(StringDecoder.Decode(""));
				List<string> list = files.ToList<string>();
				if (list.Count > 1)
				{
					int num = list.IndexOf(GnomanEmpire.Instance.World.TileSheet.Replace(StringDecoder.Decode("."), StringDecoder.Decode("]")));
					if (num < list.Count - 1)
					{
						GnomanEmpire.Instance.World.TileSheet = list[num + 1].Replace(StringDecoder.Decode("]"), StringDecoder.Decode("."));
					}
					else
					{
						GnomanEmpire.Instance.World.TileSheet = list[0].Replace(StringDecoder.Decode("]"), StringDecoder.Decode("."));
					}
				}
				GnomanEmpire.Instance.Map.TileSet = new TileSet(GnomanEmpire.Instance.World.GetTilesheet(), new Vector2(32f, 16f));
				GnomanEmpire.Instance.World.NotificationManager.AddNotification(StringDecoder.Decode("") + GnomanEmpire.Instance.World.TileSheet.Split(new char[]
				{
					'/'
				})[2].Replace(StringDecoder.Decode("*ųɬͦ"), StringDecoder.Decode("")), false);
			}
			if (GnomanEmpire.Instance.IsSinglePlayer() && (ac.IsKeyDown(Keys.F5) && ad.IsKeyUp(Keys.F5)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return ac;
				}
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
						if (keyValuePair.Value.FactionName == GnomanEmpire.Instance.World.AIDirector.PlayerFaction.Name)
						{
							if (Directory.Exists(directoryName))
							{
								DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
								FileInfo[] files2 = directoryInfo.GetFiles();
								for (int i = 0; i < files2.Length; i++)
								{
									FileInfo fileInfo = files2[i];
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
			if (GnomanEmpire.Instance.IsSinglePlayer() && (ac.IsKeyDown(Keys.F1) && ad.IsKeyUp(Keys.F1)))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return ac;
				}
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
			if (ac.IsKeyDown(Keys.F9) && ad.IsKeyUp(Keys.F9))
			{
				SpecialFeatures = this.LoadConfig(StringDecoder.Decode(""));
				if (!SpecialFeatures)
				{
					return ac;
				}
				string directoryName2 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				directoryName2 += StringDecoder.Decode("");
				string text = GnomanEmpire.SaveFolderPath(null);
				if (Directory.Exists(directoryName2))
				{
					FileListWorker worker = new FileListWorker();
					worker.files = new List<string>();
					DirectoryInfo directoryInfo2 = new DirectoryInfo(directoryName2);
					FileInfo[] files3 = directoryInfo2.GetFiles();
					for (int i = 0; i < files3.Length; i++)
					{
						FileInfo fileInfo2 = files3[i];
						worker.files.Add(Path.GetFileName(fileInfo2.FullName));
					}
					if (worker.files.Count > 0)
					{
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
							Thread thread2 = new Thread(new ThreadStart(worker.BeginLoadGame));
							thread2.Start();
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
			return ac;
		}
	}
}
