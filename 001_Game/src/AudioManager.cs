using System;
using System.Collections.Generic;

using IrrKlang;

using Microsoft.Xna.Framework;

namespace Game
{
	// Summary:
	//     The global audio manager used to load sound event definitions and to play songs
	//     and sound effects.
	//
	// Remarks:
	//     Songs and sound effects are played through the IrrKlang sound engine. Songs can be
	//     faded in, queued and faded out; sound effects are fired and forgotten.
	public sealed class AudioManager
	{
	#region Constructors

		/// <summary>
		/// AudioManager instance constructor. Initializes the audio manager
		/// and creates the IrrKlang sound engine.
		/// </summary>
		public AudioManager()
		{
			mMusicVolume = GnomanEmpire.Instance.Settings.MusicVolume;
			mSFXVolume = GnomanEmpire.Instance.Settings.SFXVolume;
			mMusicStyle = GnomanEmpire.Instance.Settings.MusicStyle;

			mMusicList = new List<Music>();

			mFireSFXLoopManagement = new Dictionary<string, List<ISound>>();

			mFadeOutTimer = 0f;
			mFadeOutMaxTimer = 0f;
			mUseHardFadeOut = GnomanEmpire.Instance.Settings.UseNewFade;

			try {
				mAudioEngine = new ISoundEngine((SoundOutputDriver) GnomanEmpire.Instance.Settings.AudioBackend);
				Console.WriteLine(String.Format("Audio engine using backend: {0}", mAudioEngine.Name));
			} catch {
				// With no engine, every play call returns early and the game runs silent instead
				// of failing to start.
				mAudioEngine = null;
			}

			mCurrentSong = null;
			mCurrentSongName = null;
		}

	#endregion

	#region Properties

		public float MusicVolume
		{
			get { return mMusicVolume; }
			set { SetMusicVolume(value); }
		}

		public float SFXVolume
		{
			get { return mSFXVolume; }
			set { SetSFXVolume(value); }
		}

		public uint MusicStyle
		{
			get { return mMusicStyle; }
			set { SetMusicStyle(value); }
		}

	#endregion

	#region LoadContent

		private void LoadSFXEvents()
		{
			mSFXDefs = new Dictionary<string, GameLibrary.SFXEventDef>();

			GameLibrary.SFXEventDef[] events = GnomanEmpire.Instance.Content.Load<GameLibrary.SFXEventDef[]>("SFXEnum");

			foreach (var entry in events)
			{
				// On a duplicate ID the first definition wins and later ones are only logged.
				if (!mSFXDefs.ContainsKey(entry.ID))
				{
					mSFXDefs.Add(entry.ID, entry);
				}
				else
				{
					Console.WriteLine(String.Format("Duplicate ID '{0}' in the sound list.", entry.ID));
				}
			}
		}

		/// <summary>
		/// Loads all the necessary content (sfx event definitions) for the audio manager. Errors
		/// while loading are ignored.
		/// </summary>
		public void LoadContent()
		{
			// If loading fails, mSFXDefs may be left null or partly filled.
			try {
				LoadSFXEvents();
			} catch {
			}
		}

	#endregion

	#region Update

		/// <summary>
		/// Updates the game's music and sound effects.
		/// </summary>
		/// <param name="dt">Elapsed game time in seconds.</param>
		public void Update(float dt)
		{
			UpdateMusic(dt);
			UpdateSFX(dt);
		}

		/// <summary>
		/// Starts the next song when the current one has finished and processes
		/// FadeIn or FadeOut effects on the current song.
		/// </summary>
		/// <param name="dt">Game time in seconds since the last update cycle.</param>
		private void UpdateMusic(float dt)
		{
			// When nothing is playing, the next queued song starts. If the queue is empty, a song
			// is picked for the time of day, so music never stays silent for more than one update.
			if (null == mCurrentSong || mCurrentSong.Finished)
			{
				if (mMusicList.Count > 0)
				{
					PlaySong(mMusicList[0].SongName, mMusicList[0].FadeTime);
					// The entry is removed even if PlaySong returns early because there is no
					// engine or the file failed to load, so a bad entry cannot block the queue.
					mMusicList.RemoveAt(0);
				}
				else
				{
					ChangeSong();
				}
				return;
			}

			if (null == mCurrentSong)
			{
				return;
			}

			if (mFadeOutTimer > 0)
			{
				mFadeOutTimer -= dt;

				if (mUseHardFadeOut)
				{
					if (mFadeOutTimer < 0)
					{
						mCurrentSong.Stop();
					}

					// Hard fade: volume falls from full music volume to zero as the timer runs
					// down, and the song is stopped once the timer passes below zero. For example,
					// with a 4 s fade, 1 s left gives 0.25 of the music volume.
					mCurrentSong.Volume = mMusicVolume * Math.Max(mFadeOutTimer / mFadeOutMaxTimer, 0f);
				}
				else
				{
					// Soft fade: the same timer drives the volume upward instead, from zero to
					// full. A fade-in started by PlaySong uses this branch, so a 2 s fade-in is at
					// half volume after 1 s.
					var volume = 1f - Math.Max(mFadeOutTimer / mFadeOutMaxTimer, 0f);
					mCurrentSong.Volume = mMusicVolume * volume;
				}
			}
			else if (mCurrentSong.PlayPosition + 1 >= mCurrentSong.PlayLength)
			{
				mFadeOutTimer = mFadeOutMaxTimer = 0f;
				mUseHardFadeOut = GnomanEmpire.Instance.Settings.UseNewFade;
			}
		}

		private void UpdateSFX(float dt)
		{
		}

	#endregion

	#region PlaySong

		/// <summary>
		/// Cues up and plays the music specified by the given cue name.
		/// </summary>
		/// <param name="songName">Name of the song to play.</param>
		/// <param name="fadeIn">Fade in time in seconds.</param>
		public void PlaySong(string songName, float fadeIn = 0f)
		{
			if (null == mAudioEngine)
			{
				return;
			}

			if (null == mCurrentSong || mCurrentSong.Finished)
			{
				// The song starts paused, so its volume can be set to zero before any
				// sound is heard and there is no click at the start of a fade-in.
				mCurrentSong = mAudioEngine.Play2D(SongPath(songName), false, true);

				if (null == mCurrentSong)
				{
					return;
				}

				if (fadeIn > 0f)
				{
					mUseHardFadeOut = false;
					mFadeOutMaxTimer = fadeIn;
					mFadeOutTimer = fadeIn;

					mCurrentSong.Volume = 0f;
				}
				else
				{
					mCurrentSong.Volume = mMusicVolume;
				}

				mCurrentSong.Paused = false;
				mCurrentSongName = songName;
			}
			else
			{
				mUseHardFadeOut = false;
				mFadeOutMaxTimer = fadeIn;
				// A tiny timer with the soft-fade branch brings the current song to full volume on
				// the next update rather than fading it. The requested song is queued as the only
				// entry and starts, with its own fade-in, once the current one finishes.
				mFadeOutTimer = 0.0001f;

				mMusicList.Clear();
				mMusicList.Add(new Music(songName, fadeIn));
			}
		}

		/// <summary>
		/// Changes the game's background music.
		/// </summary>
		public void ChangeSong()
		{
			if (null == mCurrentSong || mCurrentSong.Finished)
			{
				PlaySong(DecideSong());
			}
			else
			{
				mUseHardFadeOut = false;
				// Both timers are set to the same tiny value so the division in UpdateMusic never
				// divides by zero. The chosen song waits in the queue until the current song
				// finishes.
				mFadeOutMaxTimer = mFadeOutTimer = 0.0001f;

				mMusicList.Clear();
				mMusicList.Add(new Music(DecideSong(), 0f));
			}
		}

		/// <summary>
		/// Reloads the song being played with the needed folder reference
		/// </summary>
		private void ChangeSongType()
		{
			if (null == mCurrentSong || mCurrentSong.Finished || mAudioEngine == null)
			{
				return;
			}

			// The position is read before Stop so the track can be reloaded from the other style
			// folder at the same point. This assumes both styles share the same timing.
			uint tempPos = mCurrentSong.PlayPosition;
			mCurrentSong.Stop();

			mCurrentSong = mAudioEngine.Play2D(SongPath(mCurrentSongName), false, true);			
			if (null == mCurrentSong)
			{
				return;
			}
			mCurrentSong.PlayPosition = tempPos;

			mCurrentSong.Volume = mMusicVolume;
			mCurrentSong.Paused = false;
		}

		/// <summary>
		/// Plays a random acceptable song.
		/// </summary>
		private void PlaySong()
		{
			PlaySong(DecideSong());
		}

		/// <summary>
		/// Determines which song will be played based on the time of day
		/// </summary>
		/// <returns></returns>
		private string DecideSong()
		{
			List<string> songList = new List<string>();

			if (GnomanEmpire.Instance.Region == null)
			{
				songList.Add("music_main");
			}
			else if (GnomanEmpire.Instance.Region.IsDayTime())
			{
				songList.Add("music_main");	
				songList.Add("music_day1");
				songList.Add("music_day2");
				songList.Add("music_day3");
				songList.Add("music_day4");
				songList.Add("music_day5");
				// The song now playing is removed so the same track is not picked twice in a row.
				// The night list never holds "music_main", so after a daytime start that song
				// stays a candidate only in the day list.
				if (songList.Contains(mCurrentSongName))
				{
					songList.Remove(mCurrentSongName);
				}
			}
			else
			{
				songList.Add("music_night1");
				songList.Add("music_night2");
				songList.Add("music_night3");
				songList.Add("music_night4");
				songList.Add("music_night5");
				songList.Add("music_night6");
				if (songList.Contains(mCurrentSongName))
				{
					songList.Remove(mCurrentSongName);
				}
			}

			// The list always has at least five entries here, or one when there is no region, so
			// Next never receives zero.
			return songList[GnomanEmpire.Instance.Rand.Next(songList.Count)];
		}

		/// <summary>
		/// Gets the file path of the given sound effect
		/// </summary>
		/// <param name="sfxName"></param>
		/// <returns></returns>
		private string SFXPath(string sfxName)
		{
			return "Content/Sounds/" + sfxName + ".ogg";
		}

		/// <summary>
		/// Gets the file path of the song based on music style
		/// </summary>
		/// <returns></returns>
		private string SongPath(string songName)
		{
			// A name not known to SongNum maps to an empty file number, which yields a path such
			// as "Content/Sounds/Music/.ogg".
			return "Content/" + SongStyle() + SongNum(songName) + ".ogg";
		}

		/// <summary>
		/// Gets the path to the song based on the Music Style
		/// </summary>
		/// <returns></returns>
		private string SongStyle()
		{
			// This reads the settings value rather than mMusicStyle, so the folder follows the
			// saved setting. Style 1 selects the Mimic folder and every other value selects the
			// default folder.
			switch (GnomanEmpire.Instance.Settings.MusicStyle)
			{
				case 1: return "Sounds/Music/Mimic/";
				default: return "Sounds/Music/";
			}
		}

		/// <summary>
		/// File name of the song to be played
		/// </summary>
		/// <param name="songName"></param>
		/// <returns></returns>
		private string SongNum(string songName)
		{
			switch (songName)
			{
				case "music_main":
					return "1";
				case "music_day1":
					return "2";
				case "music_day2":
					return "3";
				case "music_day3":
					return "4";
				case "music_day4":
					return "5";
				case "music_day5":
					return "6";
				case "music_night1":
					return "7";
				case "music_night2":
					return "8";
				case "music_night3":
					return "9";
				case "music_night4":
					return "10";
				case "music_night5":
					return "11";
				case "music_night6":
					return "12";
				case "music_mainmenu":
					return "13";
				default:
					return "";
			}
		}

	#endregion

	#region FadeOut

		public void FadeOutSong(string songName, float fadeTime)
		{
			if (mCurrentSong != null && !mCurrentSong.Finished && mCurrentSongName == songName)
			{
				mUseHardFadeOut = true;
				mFadeOutMaxTimer = fadeTime;
				mFadeOutTimer = fadeTime;
			}
			else
			{
				// Only the first queued entry with the matching name is removed.
				for (int i = 0; i < mMusicList.Count; ++i)
				{
					if (songName == mMusicList[i].SongName)
					{
						mMusicList.RemoveAt(i);
						break;
					}
				}
			}
		}

		public void FadeOutAllSongs()
		{
			mUseHardFadeOut = false;
			// Zero timers stop any fade in progress and leave the current song playing at its
			// present volume. Only the queue is cleared.
			mFadeOutMaxTimer = 0f;
			mFadeOutTimer = 0f;
			mMusicList.Clear();
		}

	#endregion

	#region SFX

		/// <summary>
		/// Begins playing a random intro of the sfx event with the given name. This method is
		/// intended solely for non-world sounds (i.e. menu navigation, etc.).
		/// </summary>
		/// <param name="eventID">Name of SFX event to play.</param>
		public void FireSFXEvent2D(string eventID)
		{
			var def = GetSFXEventDef(eventID);

			if (null == def || def.IntroList.Count == 0)
			{
				return;
			}

			AddFireAndForgetSFX(def.IntroList[GnomanEmpire.Instance.Rand.Next(def.IntroList.Count)]);
		}

		/// <summary>
		/// Begins playing a random intro of the world sfx event with the given name, playing it out
		/// from the specified position if that position is visible. The volume is attenuated based on
		/// the distance from the center of the screen and the camera zoom.
		/// </summary>
		/// <param name="eventID">Name of SFX event to play.</param>
		public void FireSFXEvent3D(string eventID, Vector3 position)
		{
			if (eventID == null)
			{
				return;
			}

			var def = GetSFXEventDef(eventID);

			if (null == def || def.IntroList.Count == 0)
			{
				return;
			}

			if (!GnomanEmpire.Instance.Camera.IsCellVisible(position))
			{
				return;
			}

			AddFireAndForgetSFX(def.IntroList[GnomanEmpire.Instance.Rand.Next(def.IntroList.Count)], position);
		}

		private void AddFireAndForgetSFX(string sfxName)
		{
			if (null == mAudioEngine)
			{
				return;
			}

			var volume = 1f;
			// The effect starts paused so its volume is applied before it becomes audible. It is
			// not looped, so the engine frees it once it ends.
			ISound sfx = mAudioEngine.Play2D(SFXPath(sfxName), false, true);

			if (null == sfx)
			{
				return;
			}

			sfx.Volume = mSFXVolume * volume;
			sfx.Paused = false;
		}

		private void AddFireAndForgetSFX(string sfxName, Vector3 position)
		{
			if (null == mAudioEngine)
			{
				return;
			}

			ISound sfx = mAudioEngine.Play2D(SFXPath(sfxName), false, true);

			if (null == sfx)
			{
				return;
			}

			sfx.Volume = ComputeAdjustedSFXVolume(position);
			sfx.Paused = false;
		}

		public ISound CreateSFX(string sfxName, Vector3 position)
		{
			if (null == mAudioEngine)
			{
				return null;
			}

			// Unlike fire-and-forget effects, this sound is looped and left paused. The caller
			// owns it and must unpause and stop it.
			ISound sfx = mAudioEngine.Play2D(SFXPath(sfxName), true, true);
			
			if ( null != sfx )
			{
				sfx.Volume = ComputeAdjustedSFXVolume(position);
			}
			else
			{
				Console.WriteLine(String.Format("SFX Sound Failed to Play:"));
			}
			return sfx;
		}

		public float ComputeAdjustedSFXVolume(Vector3 position)
		{
			Camera cam = GnomanEmpire.Instance.Camera;
			float baseVolume = 1.0f;

			// The distance factor comes from the camera and scales the volume before the zoom
			// adjustments.
			baseVolume = mSFXVolume * baseVolume * cam.MappedDistanceFromCenterScreen(position);

			if (cam.Zoom < Camera.ZOOM_NEAR_INITIAL)
			{
				// When zoomed in past the near threshold, volume is scaled toward
				// MIN_SFX_VOLUME_NEAR. The lerp amount is the raw zoom offset from ZOOM_NEAR_FINAL
				// and is not normalised.
				baseVolume *= MathHelper.Lerp(Camera.MIN_SFX_VOLUME_NEAR, 1f, cam.Zoom - Camera.ZOOM_NEAR_FINAL);
			}
			else if (cam.Zoom > Camera.ZOOM_FAR_INITIAL)
			{
				// When zoomed out past the far threshold, the offset is normalised over the far
				// zoom range, so the volume moves from full at ZOOM_FAR_INITIAL to
				// MIN_SFX_VOLUME_FAR at ZOOM_FAR_FINAL.
				baseVolume *= MathHelper.Lerp(Camera.MIN_SFX_VOLUME_FAR, 1f, (cam.Zoom - Camera.ZOOM_FAR_INITIAL) * (1f / (Camera.ZOOM_FAR_FINAL - Camera.ZOOM_FAR_INITIAL)));
			}

			return baseVolume;
		}

	#endregion

	#region SetVolume

		public void SetMusicVolume(float volume)
		{
			if (volume != mMusicVolume)
			{
				mMusicVolume = volume;

				if (null != mCurrentSong) mCurrentSong.Volume = mMusicVolume;
			}
		}

		public void SetSFXVolume(float volume)
		{
			if (volume != mSFXVolume)
			{
				mSFXVolume = volume;
			}
		}

		private void SetMusicStyle(uint value)
		{
			if (value != mMusicStyle)
			{
				mMusicStyle = value;
				ChangeSongType();
			}
		}
	#endregion

		public GameLibrary.SFXEventDef GetSFXEventDef(string id)
		{
			GameLibrary.SFXEventDef def;
			
			// mSFXDefs must have been built by LoadContent first. A null id throws here;
			// FireSFXEvent3D checks for null, but FireSFXEvent2D does not.
			if (mSFXDefs.TryGetValue(id, out def))
			{
				return def;
			}

			return null;
		}

		protected IrrKlang.ISoundEngine mAudioEngine;
		protected IrrKlang.ISound mCurrentSong;
		protected string mCurrentSongName;

		private Dictionary<string, GameLibrary.SFXEventDef> mSFXDefs;

		private float mMusicVolume;
		private float mSFXVolume;
		private uint mMusicStyle;
		private List<Music> mMusicList;

		private Dictionary<string, List<ISound>> mFireSFXLoopManagement;

		private float mFadeOutTimer;
		private float mFadeOutMaxTimer;
		private bool mUseHardFadeOut;
	}
}
