/*
 * Stores a message for the player, with an optional map position. It is saved as the message, a
 * has-position flag, then X, Y and Z floats, and the reader constructor reads that same order.
 */
using System.IO;
using Microsoft.Xna.Framework;

namespace Game
{
    /// <summary>
    /// A message posted to the player, optionally tied to a map position the camera can jump to.
    /// </summary>
    public sealed class Notification
    {
        private string mMessage;
        private bool mHasPosition;
        private Vector3 mPosition;

        public Notification(string message)
        {
            mMessage = message;
            mHasPosition = false;
            // A zero position is still written on save, so every saved record has the same layout
            // whatever HasPosition is.
            mPosition = Vector3.Zero;
        }

        public Notification(string message, Vector3 position)
        {
            mMessage = message;
            mHasPosition = true;
            mPosition = position;
        }

        public Notification(BinaryReader reader)
        {
            mMessage = reader.ReadString();
            mHasPosition = reader.ReadBoolean();
            // C# evaluates the arguments left to right, so the three floats are read as X, Y and
            // Z. They are read even without a position, matching Serialize.
            mPosition = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public string Message { get { return mMessage; } }

        public bool HasPosition { get { return mHasPosition; } }

        public Vector3 Position { get { return mPosition; } }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(mMessage);
            writer.Write(mHasPosition);
            writer.Write(mPosition.X);
            writer.Write(mPosition.Y);
            writer.Write(mPosition.Z);
        }
    }
}
