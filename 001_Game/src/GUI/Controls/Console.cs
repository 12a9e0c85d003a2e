/*
 * Shows a log of messages above a line for typing them, with an optional channel picker beside
 * that line. Enter in the text box passes the typed line to Send, which appends it to
 * MessageBuffer on SelectedChannel and raises MessageSent. Choosing a picker entry sets
 * SelectedChannel from the matching Channels entry. Update keeps the picker in step with Channels,
 * and DrawControl paints the filtered messages upward from the typing line, skipping as many of
 * the newest as the wheel-driven scroll count says.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Game.GUI.Controls
{
    /// <summary>
    /// A message log over a line to type in: the log shows the messages of the filtered
    /// channels, newest at the bottom; Enter sends the typed line on the selected channel.
    /// </summary>
    public class Console : Container
    {
        private TextBox textBox;
        private ComboBox channelBox;
        /// <summary>
        /// Number of newest shown messages that are not drawn; 0 shows the newest, and turning the
        /// wheel raises it to look back through older lines.
        /// </summary>
        private int scroll;

        public Console(Manager manager) : base(manager)
        {
            Width = 320;
            Height = 160;
            Channels = new List<ConsoleChannel>();
            MessageBuffer = new List<ConsoleMessage>();
            ChannelFilter = new List<byte>();

            textBox = new TextBox(manager);
            textBox.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.Key == Keys.Enter && textBox.Text != "")
                    Send(textBox.Text);
            };
            channelBox = new ComboBox(manager);
            channelBox.ReadOnly = true;
            channelBox.ItemIndexChanged += delegate
            {
                // The picker's entries are built from Channels in the same order, so its item
                // index is also an index into Channels; -1 means no entry is picked.
                if (channelBox.ItemIndex >= 0)
                    SelectedChannel = Channels[channelBox.ItemIndex].Index;
            };
            Add(channelBox);
            Add(textBox);
            // Both setters run Arrange even when the visibility does not change, so the children
            // get a first layout here; Init runs Arrange again after base.Init, once the skin's
            // client margins are known.
            ChannelsVisible = true;
            TextBoxVisible = true;
        }

        public List<ConsoleChannel> Channels { get; private set; }
        public List<ConsoleMessage> MessageBuffer { get; set; }

        /// <summary>
        /// Gets the channels whose messages are shown.
        /// </summary>
        public List<byte> ChannelFilter { get; private set; }

        /// <summary>
        /// Gets or sets the channel typed lines are sent on.
        /// </summary>
        public int SelectedChannel { get; set; }

        public ConsoleMessageFormats MessageFormat { get; set; }

        /// <summary>
        /// Gets or sets whether the channel picker stands beside the typing line.
        /// </summary>
        public bool ChannelsVisible
        {
            get { return channelBox.Visible; }
            set { channelBox.Visible = value; Arrange(); }
        }

        public bool TextBoxVisible
        {
            get { return textBox.Visible; }
            set { textBox.Visible = value; Arrange(); }
        }

        public event ConsoleMessageEventHandler MessageSent;

        public override void Init()
        {
            base.Init();
            textBox.Init();
            channelBox.Init();
            Arrange();
        }

        /// <summary>
        /// Lays the picker and the typing line along the bottom.
        /// </summary>
        private void Arrange()
        {
            // A hidden picker takes no room: with a client width of 320 the text box starts at 96
            // and is 224 wide beside the picker, or starts at 0 and is 320 wide without it.
            int pickerWidth = channelBox.Visible ? 96 : 0;
            channelBox.Margins = textBox.Margins = new Margins(0);
            channelBox.Left = 0;
            channelBox.Width = System.Math.Max(1, pickerWidth);
            channelBox.Top = textBox.Top = ClientHeight - textBox.Height;
            textBox.Left = pickerWidth;
            textBox.Width = System.Math.Max(1, ClientWidth - pickerWidth);
            // These anchors keep both children on the bottom edge when the console is resized, and
            // let the text box stretch with the width.
            channelBox.Anchor = Anchors.Left | Anchors.Bottom;
            textBox.Anchor = Anchors.Left | Anchors.Right | Anchors.Bottom;
        }

        private void Send(string text)
        {
            var message = new ConsoleMessage(text, (byte)SelectedChannel);
            MessageBuffer.Add(message);
            textBox.Text = "";
            scroll = 0;
            if (MessageSent != null)
                MessageSent(this, new ConsoleMessageEventArgs(message));
        }

        private ConsoleChannel ChannelOf(byte index)
        {
            foreach (ConsoleChannel channel in Channels)
                if (channel.Index == index)
                    return channel;
            return null;
        }

        private string Format(ConsoleMessage message, ConsoleChannel channel)
        {
            var line = new StringBuilder();
            // With All, the text "hi" sent at 14:05:09 on a channel named General reads
            // "[14:05:09] [General] hi"; None, also named Message, gives just the text, and an
            // unknown channel drops the name part.
            if (MessageFormat == ConsoleMessageFormats.TimeStamp || MessageFormat == ConsoleMessageFormats.All)
                line.Append('[').Append(message.Time.ToString("HH:mm:ss")).Append("] ");
            if ((MessageFormat == ConsoleMessageFormats.ChannelName || MessageFormat == ConsoleMessageFormats.All) && channel != null)
                line.Append('[').Append(channel.Name).Append("] ");
            return line.Append(message.Text).ToString();
        }

        protected internal override void Update(GameTime gameTime)
        {
            // Channels added after construction appear in the picker.
            if (channelBox.Items.Count != Channels.Count)
            {
                // The entries are rebuilt whenever the counts differ, in the order of Channels,
                // which the index mapping in the constructor relies on.
                channelBox.Items.Clear();
                foreach (ConsoleChannel channel in Channels)
                    channelBox.Items.Add(channel.Name);
            }
            base.Update(gameTime);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e != null)
                scroll = System.Math.Max(0, scroll + e.Delta / 120);
        }

        protected override void DrawControl(Renderer renderer, Rectangle rect, GameTime gameTime)
        {
            base.DrawControl(renderer, rect, gameTime);
            SkinLayer layer = MainLayer;
            if (layer == null || layer.Text == null || layer.Text.Font == null)
                return;
            int line = layer.Text.Font.Resource.LineSpacing;
            Rectangle client = ClientRect;
            int bottom = client.Bottom - (textBox.Visible ? textBox.Height : 0);
            // Lines are drawn from the newest message upward, starting just above the text box,
            // until the next line would cross the client top. Messages whose channel is not in
            // ChannelFilter are passed over without using up the skip count, so an empty filter
            // shows nothing; with scroll 2 the two newest shown messages are left out.
            int skip = scroll;
            for (int i = MessageBuffer.Count - 1; i >= 0 && bottom - line >= client.Y; i--)
            {
                ConsoleMessage message = MessageBuffer[i];
                if (!ChannelFilter.Contains(message.Channel))
                    continue;
                if (skip-- > 0)
                    continue;
                ConsoleChannel channel = ChannelOf(message.Channel);
                bottom -= line;
                renderer.DrawString(layer.Text.Font.Resource, Format(message, channel),
                    new Rectangle(client.X + 2, bottom, client.Width - 4, line), channel != null ? channel.Color : layer.Text.Color, Alignment.MiddleLeft);
            }
        }
    }
}
