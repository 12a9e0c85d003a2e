/*
 * Reads Skin.xml from the skin folder under the content root. Fonts and images are loaded first,
 * so layers and text can look them up by name in the same pass. Each Control element becomes a
 * SkinControl with its layers. Unset state colours fall back to the layer's base colour, and text
 * alignment defaults to MiddleLeft. Colours and margins are comma-separated integers parsed with
 * the invariant culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A loaded skin: the fonts, images and control looks named in a <see cref="SkinXmlDocument"/>.
    /// The document lives in the skin's folder as Skin.xml; the asset names in it are relative to
    /// that folder and are loaded through the content manager.
    /// </summary>
    public class Skin
    {
        public SkinList<SkinControl> Controls { get; private set; }
        public SkinList<SkinImage> Images { get; private set; }
        public SkinList<SkinFont> Fonts { get; private set; }

        public Skin()
        {
            Controls = new SkinList<SkinControl>();
            Images = new SkinList<SkinImage>();
            Fonts = new SkinList<SkinFont>();
        }

        /// <summary>
        /// Loads the skin in the folder <paramref name="directory"/> (relative to the content root).
        /// </summary>
        public static Skin Load(ContentManager content, string directory)
        {
            var doc = new SkinXmlDocument();
            // TitleContainer opens a raw file, so the content root is joined in here; content.Load
            // adds the root by itself.
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(content.RootDirectory, directory, "Skin.xml")))
                doc.Load(stream);

            var skin = new Skin();
            XmlElement root = doc.DocumentElement;
            // Fonts and images are loaded before controls because the layers below look them up by
            // name.
            foreach (XmlElement e in root.SelectNodes("Fonts/Font"))
                skin.Fonts.Add(new SkinFont { Name = e.GetAttribute("Name"), Resource = content.Load<SpriteFont>(Path.Combine(directory, e.GetAttribute("Asset"))) });
            foreach (XmlElement e in root.SelectNodes("Images/Image"))
                skin.Images.Add(new SkinImage { Name = e.GetAttribute("Name"), Resource = content.Load<Texture2D>(Path.Combine(directory, e.GetAttribute("Asset"))) });

            foreach (XmlElement e in root.SelectNodes("Controls/Control"))
            {
                var control = new SkinControl { Name = e.GetAttribute("Name"), ClientMargins = ParseMargins(e.GetAttribute("ClientMargins")) };
                foreach (XmlElement l in e.SelectNodes("Layer"))
                {
                    // The base colour defaults to white, and each state colour defaults to the
                    // base, so an unset state looks like the normal one.
                    Color color = ParseColor(l.GetAttribute("Color"), Color.White);
                    var layer = new SkinLayer
                    {
                        Name = l.GetAttribute("Name"),
                        Image = skin.Images[l.GetAttribute("Image")],
                        Color = color,
                        HoverColor = ParseColor(l.GetAttribute("HoverColor"), color),
                        PressedColor = ParseColor(l.GetAttribute("PressedColor"), color),
                        FocusedColor = ParseColor(l.GetAttribute("FocusedColor"), color),
                        DisabledColor = ParseColor(l.GetAttribute("DisabledColor"), color),
                        ContentMargins = ParseMargins(l.GetAttribute("ContentMargins"))
                    };
                    // A layer without a Text child leaves Text null, and the renderer then draws
                    // no text for it.
                    XmlElement t = l["Text"];
                    if (t != null)
                    {
                        Color textColor = ParseColor(t.GetAttribute("Color"), Color.White);
                        layer.Text = new SkinText
                        {
                            Font = skin.Fonts[t.GetAttribute("Font")],
                            Color = textColor,
                            HoverColor = ParseColor(t.GetAttribute("HoverColor"), textColor),
                            DisabledColor = ParseColor(t.GetAttribute("DisabledColor"), textColor),
                            Alignment = t.HasAttribute("Alignment") ? (Alignment)Enum.Parse(typeof(Alignment), t.GetAttribute("Alignment")) : Alignment.MiddleLeft
                        };
                    }
                    control.Layers.Add(layer);
                }
                skin.Controls.Add(control);
            }
            return skin;
        }

        /// <summary>
        /// Reads "r,g,b,a"; an absent attribute gives <paramref name="fallback"/>.
        /// </summary>
        private static Color ParseColor(string value, Color fallback)
        {
            // Example: "255,128,0" gives alpha 255, and "255,128,0,64" gives alpha 64.
            if (string.IsNullOrEmpty(value))
                return fallback;
            string[] p = value.Split(',');
            return new Color(int.Parse(p[0], CultureInfo.InvariantCulture), int.Parse(p[1], CultureInfo.InvariantCulture),
                int.Parse(p[2], CultureInfo.InvariantCulture), p.Length > 3 ? int.Parse(p[3], CultureInfo.InvariantCulture) : 255);
        }

        /// <summary>
        /// Reads "left,top,right,bottom"; an absent attribute gives no margins.
        /// </summary>
        private static Margins ParseMargins(string value)
        {
            // A given value must hold all four numbers in left, top, right, bottom order.
            if (string.IsNullOrEmpty(value))
                return new Margins(0);
            string[] p = value.Split(',');
            return new Margins(int.Parse(p[0], CultureInfo.InvariantCulture), int.Parse(p[1], CultureInfo.InvariantCulture),
                int.Parse(p[2], CultureInfo.InvariantCulture), int.Parse(p[3], CultureInfo.InvariantCulture));
        }
    }
}
