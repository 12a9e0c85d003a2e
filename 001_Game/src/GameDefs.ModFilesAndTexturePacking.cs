/*
 * Decides where each def file is read from, collects mod dependencies, and packs every loaded
 * sprite texture into one 1024x1024 tilesheet. IsVanillaFile and the Pathmaker overloads choose
 * between built-in content and a mod's XML file. LoadModDependencies fills installedModList
 * depth-first from dependencies.txt files. AddTexture2D loads each sprite texture once.
 * PackTextures then has DrawSpriteDef place each sprite with the Node binary tree, rewrite its
 * SourceRectangle to that spot in the sheet, and afterwards frees the source textures.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    /// <summary>
    /// Location of all defs dependent and support logic
    /// </summary>
    public sealed partial class GameDefs
    {
        /// <summary>
        /// Returns if the file is from the VanillaGame or Mod
        /// </summary>
        /// <param name="basePath"> filePath </param>
        /// <param name="newPath">the new location modified by this function</param>
        /// <returns></returns>
        public bool IsVanillaFile(string basePath, out string newPath, bool addExtension = true)
        {
            // newPath is set on every path through this method. When modFolder is set but the mod
            // lacks the file, newPath still points into the mod, and callers log that location.
            newPath = Pathmaker(basePath, addExtension);

            if (modFolder == "")
                return true;  // empty folder string means read vanilla items always
            else if (File.Exists(newPath))
                return false;
            else
                return true;

        }

        string Pathmaker(string basPath, bool addExtension)
        {
            return Pathmaker(basPath, modFolder, addExtension);
        }
        string Pathmaker(string basPath, string path, bool addExtension)
        {
            if (path == "")
                return basPath;
            // This one workshop ID gets a fixed folder under Mods placed before the mod path. No
            // other ID changes the path here.
            if (steamWorkshopItemID == 525310UL)
                path = $"Mods\\RimworldFloraExpansion\\{path}";

            return GenerateFilePath(basPath, path, addExtension, steamWorkshopItemID);
        }

        /// <summary>
        /// Populates the installed mod list with the dependencies of the mod
        /// </summary>
        void LoadModDependencies()
        {
            if (modFolder == "")
                return;

            string path;
            // A local mod uses the system separator and a workshop mod uses "/". This matches how
            // GenerateFilePath builds paths.
            if (steamWorkshopItemID == 0UL)
                path = modFolder + Path.DirectorySeparatorChar;
            else
                path = string.Format("{0}/", modFolder);

            ReadModDependencies(path);
        }

        /// <summary>
        /// Reads the dependency list of a mod and follows the dependencies of each dependency
        /// </summary>
        void ReadModDependencies(string path)
        {
            // A mod with no dependencies.txt adds nothing and ends this branch of the recursion.
            string file = path + "dependencies.txt";
            if (!File.Exists(file))
                return;

            using (StreamReader xmlFileReader = new StreamReader(file))
            {
                while (xmlFileReader.Peek() != -1)
                {
                    // Each dependency line is taken as relative to the mod that lists it, so
                    // nested dependencies build longer paths, e.g. "A/B/C".
                    string line = xmlFileReader.ReadLine().Trim();
                    // Blank lines are skipped, so empty lines in the file never become mod paths.
                    if (line == "")
                        continue;
                    string s = path + line;
                    // Each mod is added before its own dependencies, so the list is in depth-first
                    // pre-order.
                    installedModList.Add(s);
                    if (steamWorkshopItemID == 0UL)
                        ReadModDependencies(s + Path.DirectorySeparatorChar);
                    else
                        ReadModDependencies(string.Format("{0}/", s));
                }
            }
        }

        /// <summary>
        /// Packs all textures into one tilesheet to optimize rendering operations 
        /// </summary>
        public void PackTextures()
        {
            GraphicsDevice graphicsDevice = GnomanEmpire.Instance.GraphicsDevice;
            // The size matches the tilesheet and the Color[] buffer below. Mipmaps are requested
            // and there is no depth buffer.
            RenderTarget2D renderTarget2D = new RenderTarget2D(graphicsDevice, 1024, 1024, true, SurfaceFormat.Color, DepthFormat.None);
            graphicsDevice.SetRenderTarget(renderTarget2D);
            // Clearing to fully transparent leaves every area that no sprite covers with alpha 0
            // in the sheet.
            graphicsDevice.Clear(new Color(0, 0, 0, 0));
            
            using (SpriteBatch spriteBatch = new SpriteBatch(graphicsDevice))
            {
                // Point sampling with clamp copies source pixels without filtering, so packed
                // sprites keep their exact pixels.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, Matrix.Identity);
                DrawSpriteDef(spriteBatch);
                spriteBatch.End();
            }

            // The render target is unbound before GetData reads its contents back.
            graphicsDevice.SetRenderTarget(null);
            tilesheet = new Texture2D(graphicsDevice, 1024, 1024);
            // 1024 * 1024 = 1048576 pixels, one Color per texel of the render target.
            Color[] data = new Color[1048576];
            renderTarget2D.GetData(data);
            tilesheet.SetData(data);
            renderTarget2D.Dispose();
            // After the draw the source textures are no longer needed and are disposed. Packing
            // again needs ReadSpriteDefs to reload them.
            foreach (KeyValuePair<string, Texture2D> textureDef in textureDefs)
            {
                textureDef.Value.Dispose();
            }

            textureDefs.Clear();
        }


        void DrawSpriteDef(SpriteBatch spriteBatch)
        {
            // Largest area first, so big sprites take space before small ones split up the free
            // regions.
            IOrderedEnumerable<KeyValuePair<string, SpriteDef>> orderedEnumerable = spriteDefs.OrderByDescending((KeyValuePair<string, SpriteDef> x) => x.Value.SourceRectangle.Width * x.Value.SourceRectangle.Height);
            Node node = new Node();
            node.Rectangle = new Rectangle(0, 0, 1024, 1024);
            foreach (KeyValuePair<string, SpriteDef> item in orderedEnumerable)
            {
                // A null result means no free leaf fits. That sprite is not drawn and its
                // SourceRectangle stays as read.
                Node node2 = node.Insert(item.Value.SourceRectangle);
                if (node2 != null)
                {
                    spriteBatch.Draw(textureDefs[item.Value.SpritePath], node2.Rectangle, item.Value.SourceRectangle, Color.White);
                    // Insert returns an exact-fit leaf without marking it, so it must be marked
                    // used here or the next sprite could land on the same spot.
                    node2.IsEmpty = false;
                    // From here on SourceRectangle points into the tilesheet, not into the
                    // original texture file.
                    item.Value.SourceRectangle = new Rectangle(node2.Rectangle.X, node2.Rectangle.Y, node2.Rectangle.Width, node2.Rectangle.Height);
                }
            }
        }

        /// <summary>
        /// Loads a single texture into the textureDefs list
        /// </summary>
        /// <param name="file"></param>
        void AddTexture2D(string file)
        {
            // Keyed by path, so sprites that share an image file load the texture only once.
            if (textureDefs.ContainsKey(file))
                return;

            log.AppendLine($"Reading Texture Def located at: {file}");

            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                textureDefs.Add(file, Texture2D.FromStream(GnomanEmpire.Instance.GraphicsDevice, stream));
            }
        }

        /// <summary>
        /// Node of the binary tree used to pack the sprites into the tilesheet
        /// </summary>
        private sealed class Node
        {
            public Node LeftChild;
            public Node RightChild;
            public Rectangle Rectangle;
            public bool IsEmpty;

            public Node()
            {
                IsEmpty = true;
            }

            /// <summary>
            /// Example with a 1024x1024 root and a 32x16 rect: 992 &gt; 1008 is false, so the root
            /// splits into a top 1024x16 strip and a 1024x1008 remainder. The 1024x16 strip then
            /// splits into 32x16 and 992x16, and that 32x16 node fits exactly and is returned.
            /// </summary>
            public Node Insert(Rectangle rect)
            {
                // A node with children is never a leaf, and both children are created together, so
                // RightChild is set whenever LeftChild is.
                if (LeftChild != null)
                {
                    Node node = LeftChild.Insert(rect);
                    if (node != null)
                        return node;

                    return RightChild.Insert(rect);
                }

                if (!IsEmpty)
                    return null;

                if (rect.Width > Rectangle.Width || rect.Height > Rectangle.Height)
                    return null;

                // Only an exact fit is returned. A larger free leaf is split until one side
                // matches.
                if (Rectangle.Width == rect.Width && Rectangle.Height == rect.Height)
                    return this;

                LeftChild = new Node();
                RightChild = new Node();

                int widthLeft = Rectangle.Width - rect.Width;
                int heightLeft = Rectangle.Height - rect.Height;
                // The cut runs across the longer leftover side. The left child is the strip that
                // matches one dimension of rect, and it is recursed into to match the other.
                if (widthLeft > heightLeft)
                {
                    LeftChild.Rectangle = new Rectangle(Rectangle.Left, Rectangle.Top, rect.Width, Rectangle.Height);
                    RightChild.Rectangle = new Rectangle(Rectangle.Left + rect.Width, Rectangle.Top, Rectangle.Width - rect.Width, Rectangle.Height);
                }
                else
                {
                    LeftChild.Rectangle = new Rectangle(Rectangle.Left, Rectangle.Top, Rectangle.Width, rect.Height);
                    RightChild.Rectangle = new Rectangle(Rectangle.Left, Rectangle.Top + rect.Height, Rectangle.Width, Rectangle.Height - rect.Height);
                }

                return LeftChild.Insert(rect);
            }
        }
    }
}
