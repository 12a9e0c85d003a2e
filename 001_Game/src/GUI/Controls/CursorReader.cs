namespace Game.GUI.Controls
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Xna.Framework.Content;

    /// <summary>
    /// The CursorReader is a XNA ContentReader which is used by the XNA ContentManager to load and read a Cursor
    /// </summary>
    public sealed class CursorReader : ContentTypeReader<Cursor>
    {
        #region Native Methods

        /// <summary>
        /// Loads a cursor from a cursor file.
        /// </summary>
        /// <param name="fileName">The path of the cursor file.</param>
        /// <returns>The handle of the loaded cursor.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadCursorFromFile(string fileName);

        #endregion

        #region Content Reading

        /// <summary>
        /// Reads an <see cref="Cursor"/> from the supplied input data stream
        /// </summary>
        /// <param name="input">The stream containing our data</param>
        /// <param name="existingInstance">An existing <see cref="Cursor"/> that we should read into</param>
        /// <returns>Returns the read <see cref="Cursor"/>.</returns>
        protected override Cursor Read(ContentReader input, Cursor existingInstance)
        {
            // A cursor already loaded is returned as is, so the native load runs at most once per
            // instance.
            if (existingInstance == null)
            {
                // The cursor file is stored as a length-prefixed byte block; the length must be
                // read first to know how many bytes follow.
                int StreamLength = input.ReadInt32();
                byte[] ByteArray = input.ReadBytes(StreamLength);
                // LoadCursorFromFile only accepts a path, so the bytes are written to a temporary
                // file first.
                string FilePath = Path.GetTempFileName();
                File.WriteAllBytes(FilePath, ByteArray);
                ///new Cursor(LoadCursorFromFile(FilePath)) will produce a resource leak because 
                ///cursor handles are shared in .NET unless used like Cursor mycur = new Cursor(handle).Clone()
                ///This resource leak is avoided by making sure we only call this once
                IntPtr CursorPtr = LoadCursorFromFile(FilePath);
                // The file can be deleted after this point because the cursor handle has already
                // been created from it.
                Cursor cur = new Cursor(CursorPtr);
                ///since we are loading this cursor from a temp file, we need to delete it after we are done loading it.
                File.Delete(FilePath);
                // If reading or loading throws before this, the temporary file is left on disk.
                return cur;
            }
            else
                return existingInstance;
        }

        #endregion
    }
}
