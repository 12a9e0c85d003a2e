/*
 * A label that stacks text vertically: setting Text puts a newline after every character, so "ab"
 * is stored and read back as "a\nb\n". Its skin uses the "VerticalLabel" entry and falls back to
 * "Label".
 */
using System;
using System.Text;

using Game.GUI.Controls;

namespace Game.GUI
{
    public sealed class VerticalTextBlock : Label
    {
        public VerticalTextBlock(Manager manager)
            : base(manager)
        {}

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                StringBuilder stringBuilder = new StringBuilder(value.Length * 3);
                foreach (char c in value)
                {
                    stringBuilder.AppendFormat("{0}\n", c);
                }

                base.Text = stringBuilder.ToString();
            }
        }

        protected internal override void InitSkin()
        {
            if (Manager != null && Manager.Skin != null && Manager.Skin.Controls != null)
            {
                SkinControl skin = Manager.Skin.Controls["VerticalLabel"];
                if (skin != null)
                    Skin = new SkinControl(skin);
                else
                    Skin = new SkinControl(Manager.Skin.Controls["Label"]);
                return;
            }
            // Reached when the manager, its skin or the skin's control list is missing.
            throw new Exception("Skin value is null");
        }
    }
}
