// Stand-in for IrrKlang (a sound engine library for .NET). It plays nothing; it keeps the state
// the game reads and sets on a sound (volume, paused, looped, finished, position). Like the real
// engine, Play2D gives null for a file it cannot open. Only the members the game calls are present.
using System.IO;

namespace IrrKlang
{
	public enum SoundOutputDriver
	{
		AutoDetect = 0,
		DirectSound8,
		DirectSound,
		WinMM,
		ALSA,
		CoreAudio,
		NullDriver,
	}

	public sealed class ISoundEngine
	{
		readonly SoundOutputDriver driver;

		public ISoundEngine(SoundOutputDriver driver) { this.driver = driver; }

		public string Name { get { return "Silent (" + driver + ")"; } }

		public ISound Play2D(string soundFileName, bool playLooped, bool startPaused)
		{
			if (!File.Exists(soundFileName))
				return null;
			return new ISound { Looped = playLooped, Paused = startPaused };
		}
	}

	public sealed class ISound
	{
		public float Volume { get; set; } = 1f;
		public bool Paused { get; set; }
		public bool Looped { get; set; }
		public bool Finished { get; private set; }
		public uint PlayPosition { get; set; }
		public uint PlayLength { get { return 0; } }

		public void Stop() { Finished = true; }
	}
}
