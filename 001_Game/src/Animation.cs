using System;
using System.Collections.Generic;
using System.Linq;

using Game.Common;

using GameLibrary;

namespace Game
{
    /// <summary>
    /// Stateful animation player for a sequence of <see cref="AnimFrame"/>s.
    /// </summary>
    public sealed class Animation
    {
        /// <summary>
        /// Creates a new animation player with the specified sequence of frames.
        /// </summary>
        /// <param name="frames">The sequence of <see cref="AnimFrame"/>s to play. Cannot be null.</param>
        public Animation(AnimFrame[] frames)
        {
            // Frames are copied into a new list, so later changes to the caller's array do not
            // affect playback; a null array throws here.
            mFrames = new List<AnimFrame>(frames.Length);
            foreach (AnimFrame f in frames)
            {
                mFrames.Add(f);
            }
            mCurrentFrame = 0;
            mElapsed = 0.0f;
            mStopped = false;
            mLoop = false;
        }
        /// <summary>
        /// Gets the current frame index.
        /// </summary>
        /// <value>Returns the index of the frame currently shown.</value>
        public int CurrentFrame
        {
            get { return mCurrentFrame; }
        }
        /// <summary>
        /// Updates the current animation state based on the elapsed change in time
        /// since the last update.
        /// </summary>
        /// <param name="dt">The change in time since the last update.</param>
        public void Update(float dt)
        {
            if (mStopped)
                return;

            mElapsed += dt;
            // Loops so that a large dt can skip several frames in one update. A frame with Time
            // zero or less never leaves this loop once looping is on, and an empty frame list
            // throws here.
            while (mElapsed >= mFrames[mCurrentFrame].Time)
            {
                // Carries leftover time into the next frame, e.g. 0.25 elapsed against a 0.1 frame
                // leaves 0.15 to test against the following frame.
                mElapsed -= mFrames[mCurrentFrame++].Time;
                if (mCurrentFrame >= mFrames.Count)
                {
                    if (mLoop)
                        mCurrentFrame %= mFrames.Count;
                    else
                    {
                        // A one-shot animation holds on its last frame and stops, so later updates
                        // leave it unchanged.
                        mCurrentFrame = mFrames.Count - 1;
                        mStopped = true;
                    }
                }
            }
        }
        /// <summary>
        /// Enables animation looping.
        /// </summary>
        /// <seealso cref="PlayOnce"/>
        public void PlayLoop()
        {
            mStopped = false;
            mLoop = true;
        }
        /// <summary>
        /// Plays an animation once. This is the default.
        /// </summary>
        /// <seealso cref="PlayLoop"/>
        public void PlayOnce()
        {
            mStopped = false;
            mLoop = false;
        }
        /// <summary>
        /// Resets the animation to its first frame.
        /// </summary>
        public void Restart()
        {
            // Does not clear the stopped flag; a finished one-shot animation needs PlayOnce or
            // PlayLoop to move again.
            mCurrentFrame = 0;
            mElapsed = 0.0f;
        }
        /// <summary>
        /// Stops the animation at its current <see cref="CurrentFrame"/>.
        /// </summary>
        public void Stop()
        {
            mStopped = true;
        }
        /// <summary>
        /// Moves the animation to its last frame.
        /// </summary>
        public void LastFrame()
        {
            mCurrentFrame = mFrames.Count - 1;
            mElapsed = 0.0f;
        }
        /// <summary>
        /// Gets the sprite descriptions of the current frame.
        /// </summary>
        /// <returns>Returns the sprite descriptions of the current frame, or null
        /// when the animation has no frames.</returns>
        public SpriteDesc[] TileDescs()
        {
            if (mFrames.Count == 0)
                return null;

            // Index stays within range as long as frames exist, because Update clamps or wraps it.
            return (mFrames[mCurrentFrame].SpriteIDs);
        }

        private float mElapsed;
        private int mCurrentFrame;
        private List<AnimFrame> mFrames;
        private bool mStopped;
        private bool mLoop;
    }
}
