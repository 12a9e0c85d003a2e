using System;
using IrrKlang;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// A class to control the playing of  SFX that need to change dynamically during playback.
    /// Of course you probably could work around this by using multiple ambient SFXes, however
    /// this is the cleaner solution.
    /// </summary>
    public sealed class SFXEvent
    {
        private GameLibrary.SFXEventDef Def;
        private bool                    PlayIntro;
        private ISound                  Sound;
        private Vector3                 m_position;

        public SFXEvent( string eventID, Vector3 position )
        {
            Def = GnomanEmpire.Instance.AudioManager.GetSFXEventDef( eventID );
            PlayIntro = ( false );
            m_position = position;

            if ( Def != null )
            {
                // Some events don't have intros, so be sure not to play nonexistent sounds.
                if ( Def.IntroList.Count > ( 0 ) )
                {
                    PlayIntro = ( true );
                }

                // With no matching def, Play is never called and Sound stays null, so every other
                // member does nothing.
                Play();
            }
        }

        public Vector3 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public bool Paused
        {
            get {
                // Before any sound exists, or if CreateSFX returned null, the event reports itself
                // as not paused.
                if ( Sound == null )
                {
                    return ( false );
                }

                return Sound.Paused; }
            set {
                if ( Sound == null )
                {
                    return;
                }

                Sound.Paused = value; }
        }

        /// <summary>
        /// Keep this playing until specifically told to stop.
        /// </summary>
        public void Update()
        {
            if ( Sound == null )
            {
                return;
            }

            // Is the current sound finished?
            if ( Sound.Finished )
            {
                // A finished intro or shuffle clip is replaced by the next one, so the event keeps
                // sounding.
                Play();
            }

            // Cull the volume if the position is out of view
            Camera cam = GnomanEmpire.Instance.Camera;
            if ( !cam.IsCellVisible( m_position ) )
            {
                // The sound keeps running at zero volume rather than stopping, so it resumes in
                // place when the cell is back on screen.
                Sound.Volume = ( 0 );
            }
            else
            {
                Sound.Volume = GnomanEmpire.Instance.AudioManager.ComputeAdjustedSFXVolume(m_position);
            }
        }

        /// <summary>
        /// In this case, stop the constant playback.
        /// </summary>
        public void Stop()
        {
            if ( Sound == null )
            {
                return;
            }
            Sound.Stop();
        }

        private void Play()
        {
            // Play intros if we're supposed to
            if ( PlayIntro )
            {
                // Only the first Play call can take an intro; clearing the flag here means later
                // replays go to the loop or a shuffle clip, so the intro is heard once.
                Sound = GnomanEmpire.Instance.AudioManager.CreateSFX( Def.IntroList[GnomanEmpire.Instance.Rand.Next( Def.IntroList.Count )], m_position );
                PlayIntro = ( false );
            }
            // Play the loop if available
            else if ( Def.Loop != null )
            {
                Sound = GnomanEmpire.Instance.AudioManager.CreateSFX( Def.Loop, m_position );
                if ( Sound != null )
                {
                    // A looped sound never reports Finished, so Update won't replace it again; it
                    // keeps playing until Stop is called.
                    Sound.Looped = ( true );
                }
            }
            // Just play some random shuffle sound if nothing else is specified
            else
            {
                // Reached when there is neither a pending intro nor a loop; Rand.Next needs a
                // non-empty ShuffeList here.
                Sound = GnomanEmpire.Instance.AudioManager.CreateSFX( Def.ShuffeList[GnomanEmpire.Instance.Rand.Next( Def.ShuffeList.Count )], m_position );
            }

            if ( Sound != null )
            {
                Sound.Paused = ( false );
            }
        }
    }
    /// <summary>
    /// A class to hold important information about song playback.
    /// </summary>
    public sealed class Music
    {
        private string songName;
        private float  fadeTime;

        /// <summary>
        /// Fade time defaults to zero when the caller gives none.
        /// </summary>
        public Music( string songName, float fadeTime = 0.0f )
        {
            this.songName = songName;
            this.fadeTime = fadeTime;
        }

        public string SongName
        {
            get { return this.songName; }
        }

        public float FadeTime
        {
            get { return this.fadeTime; }
        }
    }
}
