/*
 * Builds and runs the in-game overlay. It is a full-screen transparent panel holding several
 * groups of controls: a top strip with menu buttons, speed buttons and a time label; a left column
 * with a level label, the tracked-stock labels and an FpsDisplay below them; a right-hand stack of
 * day, year and sun labels; an alarm label; the ActionPanel; and the notifications. The
 * constructor lays these out in a fixed order, because later positions are computed from the sizes
 * of controls created earlier. Event subscriptions then keep label text in step with game state.
 * Update runs once per frame and handles notifications, the RightClickMenu gesture, the visibility
 * keys and the action panel's input. Static handlers switch the tile selection tool to a job type,
 * and a nested binding class keeps each stock label in sync with its tracked item group.
 */
namespace Game.GUI
{
  /// <summary>
  /// A single full-screen panel that adds itself to the GUI manager on construction. Every HUD
  /// element is a child of it, either directly or through topPanel.
  /// </summary>
  public sealed class HUD : Game.GUI.Controls.Panel
  {
    private RightClickMenu rightClickMenu;
    /// <summary>
    /// Holds the menu buttons, the three speed buttons and the time label. Its Height grows as each
    /// row is added in SetupInfoLabels.
    /// </summary>
    private Game.GUI.Controls.Panel topPanel;
    private ActionPanel actionPanel;
    private Game.GUI.Controls.Label levelLabel;
    /// <summary>
    /// List order is display order: ArrangeStockTrackLabels stacks the labels top to bottom in this
    /// sequence, and the move and remove methods index into it.
    /// </summary>
    private System.Collections.Generic.List<Game.GUI.Controls.Label> stockTrackLabels;
    private Game.GUI.Controls.Label yearLabel;
    private Game.GUI.Controls.Label dayLabel;
    private Game.GUI.Controls.Label timeLabel;
    private Game.GUI.Controls.Label alarmLabel;
    private Game.GUI.Controls.Label sunLabel;
    private FpsDisplay fpsDisplay;
    private Game.GUI.Controls.Button pauseButton;
    private Game.GUI.Controls.Button normalSpeedButton;
    private Game.GUI.Controls.Button fastSpeedButton;
    /// <summary>
    /// Mouse position recorded when the button goes down. Update compares it with the release
    /// position so that a drag does not open the menu.
    /// </summary>
    private Microsoft.Xna.Framework.Vector2 rightClickStart;
    private NotificationsUI notifications;

    /// <summary>
    /// Order matters here. SetupMenuButtons must run before SetupInfoLabels, because the latter
    /// reads topPanel.Height and adds the speed buttons and time label to topPanel. The size is
    /// taken from the manager's screen, and OnDeviceReset repeats that sizing later.
    /// </summary>
    public HUD(Game.GUI.Controls.Manager manager) : base(manager)
    {
      Init();
      Width = Manager.ScreenWidth;
      Height = Manager.ScreenHeight;
      Color = Microsoft.Xna.Framework.Color.Transparent;
      // Passive and CanFocus are each set by testing a constant against zero.
      Passive = A.ConstantPool.GetInt32(44260) != 0;
      CanFocus = A.ConstantPool.GetInt32(44264) != 0;
      rightClickMenu = new RightClickMenu();
      actionPanel = new ActionPanel(Manager);
      Add(actionPanel);
      SetupMenuButtons();
      SetupInfoLabels();
      rightClickStart = new Microsoft.Xna.Framework.Vector2(A.ConstantPool.GetSingle(44268), A.ConstantPool.GetSingle(44272));
      notifications = new NotificationsUI(Manager);
      Add(notifications);
      // Registers the HUD with the game's GUI manager. The DeviceReset subscription below is
      // removed again in Dispose.
      GnomanEmpire.Instance.GuiManager.Add(this);
      GnomanEmpire.Instance.Graphics.DeviceReset += new System.EventHandler<System.EventArgs>(OnDeviceReset);
    }

    public ActionPanel ActionPanel
    {
      get
      {
        return actionPanel;
      }
    }

    public NotificationsUI Notification
    {
      get
      {
        return notifications;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // The unsubscribe works even with a new delegate instance, because delegate removal matches
      // on target and method. Without it, the graphics device would keep calling OnDeviceReset on
      // a disposed HUD.
      base.Dispose(disposing);
      if (disposing)
      {
        GnomanEmpire.Instance.Graphics.DeviceReset -= new System.EventHandler<System.EventArgs>(OnDeviceReset);
      }
    }

    /// <summary>
    /// Lays the menu buttons out left to right with a running x offset. Each button is placed at
    /// the offset, and the offset then advances by its width plus its right margin and by the next
    /// button's left margin. Example: if left starts at 0, the kingdom button is 80 wide and the
    /// margins are 2, then the kingdom button sits at 0 and the stock button at 84.
    /// </summary>
    private void SetupMenuButtons()
    {
      topPanel = new Game.GUI.Controls.Panel(Manager);
      topPanel.Init();
      topPanel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(42744);
      topPanel.Color = Microsoft.Xna.Framework.Color.Transparent;
      topPanel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42748), A.ConstantPool.GetInt32(42752), A.ConstantPool.GetInt32(42756), A.ConstantPool.GetInt32(42760));
      int left = A.ConstantPool.GetInt32(42764);
      // CreateMenuButton sizes each button from its own text, so the button widths, and therefore
      // the strip width, depend on the strings.
      Game.GUI.Controls.Button kingdomButton = CreateMenuButton(A.StringPool.GetString(1434), A.StringPool.GetString(24276), new Game.GUI.Controls.EventHandler(OnKingdomClick));
      kingdomButton.Left = left;
      left += kingdomButton.Width + kingdomButton.Margins.Right;
      topPanel.Add(kingdomButton);
      Game.GUI.Controls.Button stockButton = CreateMenuButton(A.StringPool.GetString(24309), A.StringPool.GetString(24322), new Game.GUI.Controls.EventHandler(OnStockClick));
      left += stockButton.Margins.Left;
      stockButton.Left = left;
      left += stockButton.Width + stockButton.Margins.Right;
      topPanel.Add(stockButton);
      Game.GUI.Controls.Button populationButton = CreateMenuButton(A.StringPool.GetString(24377), A.StringPool.GetString(24398), new Game.GUI.Controls.EventHandler(OnPopulationClick));
      left += populationButton.Margins.Left;
      populationButton.Left = left;
      left += populationButton.Width + populationButton.Margins.Right;
      topPanel.Add(populationButton);
      Game.GUI.Controls.Button militaryButton = CreateMenuButton(A.StringPool.GetString(24467), A.StringPool.GetString(24484), new Game.GUI.Controls.EventHandler(OnMilitaryClick));
      left += militaryButton.Margins.Left;
      militaryButton.Left = left;
      left += militaryButton.Width + militaryButton.Margins.Right;
      topPanel.Add(militaryButton);
      Game.GUI.Controls.Button notificationsButton = CreateMenuButton(A.StringPool.GetString(14530), A.StringPool.GetString(24533), new Game.GUI.Controls.EventHandler(OnNotificationsClick));
      left += notificationsButton.Margins.Left;
      notificationsButton.Left = left;
      left += notificationsButton.Width + notificationsButton.Margins.Right;
      topPanel.Add(notificationsButton);
      Game.GUI.Controls.Button helpButton = CreateMenuButton(A.StringPool.GetString(10401), A.StringPool.GetString(24594), new Game.GUI.Controls.EventHandler(OnHelpClick));
      left += helpButton.Margins.Left;
      helpButton.Left = left;
      left += helpButton.Width + helpButton.Margins.Right;
      topPanel.Add(helpButton);
      // The strip is first sized to a single row of button height. SetupInfoLabels later adds the
      // height of the speed-button row and the time-label row.
      topPanel.Height = kingdomButton.Height;
      topPanel.Top = topPanel.Margins.Top;
      // The width ends at the right edge of the last button added, which is helpButton. The Left
      // assignment below depends on this width.
      topPanel.Width = helpButton.Left + helpButton.Width;
      topPanel.Left = (Width - topPanel.Width) / A.ConstantPool.GetInt32(42768);
      Add(topPanel);
    }

    /// <summary>
    /// Builds a button whose width fits its text. The text is measured with the font of a named
    /// skin layer, then the layer's horizontal content margins and a constant padding are added.
    /// Example: text measuring 57.6 pixels truncates to 57; with content margins of 8 the width is
    /// 65 plus that padding.
    /// </summary>
    private Game.GUI.Controls.Button CreateMenuButton(string text, string toolTip, Game.GUI.Controls.EventHandler onClick)
    {
      Game.GUI.Controls.Button button = new Game.GUI.Controls.Button(Manager);
      button.Init();
      Game.GUI.Controls.SkinLayer layer = button.Skin.Layers[A.StringPool.GetString(529)];
      button.Text = text;
      // The text must be assigned before measuring, because MeasureString reads button.Text.
      Microsoft.Xna.Framework.Vector2 textSize = layer.Text.Font.Resource.MeasureString(button.Text);
      button.Width = (int)textSize.X + layer.ContentMargins.Horizontal + A.ConstantPool.GetInt32(42772);
      button.ToolTip.Text = toolTip;
      button.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42776), A.ConstantPool.GetInt32(42780), A.ConstantPool.GetInt32(42784), A.ConstantPool.GetInt32(42788));
      button.Click += onClick;
      return button;
    }

    /// <summary>
    /// Creates the information labels and the second and third rows of topPanel, then subscribes to
    /// the game events that keep them current. The stock labels are set up between fpsDisplay and
    /// dayLabel, because ArrangeStockTrackLabels reads levelLabel's position and writes
    /// fpsDisplay.Top, so both must already exist.
    /// </summary>
    private void SetupInfoLabels()
    {
      levelLabel = new Game.GUI.Controls.Label(Manager);
      levelLabel.Init();
      // The same prefix plus LevelFromSurface expression is rebuilt in OnLevelChanged, so both
      // must stay identical.
      levelLabel.Text = A.StringPool.GetString(24639) + GnomanEmpire.Instance.Camera.LevelFromSurface().ToString();
      levelLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42792), A.ConstantPool.GetInt32(42796), A.ConstantPool.GetInt32(42800), A.ConstantPool.GetInt32(42804));
      levelLabel.Top = levelLabel.Margins.Top;
      levelLabel.Left = levelLabel.Margins.Left;
      levelLabel.Width = A.ConstantPool.GetInt32(42808);
      levelLabel.Height = A.ConstantPool.GetInt32(42812);
      Add(levelLabel);
      fpsDisplay = new FpsDisplay(Manager);
      fpsDisplay.Init();
      fpsDisplay.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42816), A.ConstantPool.GetInt32(42820), A.ConstantPool.GetInt32(42824), A.ConstantPool.GetInt32(42828));
      // fpsDisplay gets no Top here. ArrangeStockTrackLabels places it below the last stock label.
      fpsDisplay.Left = fpsDisplay.Margins.Left;
      fpsDisplay.Visible = A.ConstantPool.GetInt32(42832) != 0;
      fpsDisplay.Width = A.ConstantPool.GetInt32(42836);
      fpsDisplay.Height = A.ConstantPool.GetInt32(42840);
      Add(fpsDisplay);
      SetupStockTrackLabels();
      dayLabel = new Game.GUI.Controls.Label(Manager);
      dayLabel.Init();
      dayLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42844), A.ConstantPool.GetInt32(42848), A.ConstantPool.GetInt32(42852), A.ConstantPool.GetInt32(42856));
      dayLabel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(42860);
      dayLabel.Alignment = (Game.GUI.Controls.Alignment)A.ConstantPool.GetInt32(42864);
      dayLabel.Text = GnomanEmpire.Instance.Region.DayOfSeasonString();
      dayLabel.Width = A.ConstantPool.GetInt32(42868);
      dayLabel.Height = A.ConstantPool.GetInt32(42872);
      dayLabel.Top = dayLabel.Margins.Top;
      // Right-aligns the label against the HUD width, leaving its right margin as the gap.
      // Example: with a HUD 1280 wide, a label 150 wide and a right margin of 10, Left is 1120.
      dayLabel.Left = Width - dayLabel.Width - dayLabel.Margins.Right;
      Add(dayLabel);
      yearLabel = new Game.GUI.Controls.Label(Manager);
      yearLabel.Init();
      yearLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42876), A.ConstantPool.GetInt32(42880), A.ConstantPool.GetInt32(42884), A.ConstantPool.GetInt32(42888));
      yearLabel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(42892);
      yearLabel.Alignment = (Game.GUI.Controls.Alignment)A.ConstantPool.GetInt32(42896);
      yearLabel.Text = GnomanEmpire.Instance.Region.YearString();
      yearLabel.Width = A.ConstantPool.GetInt32(42900);
      yearLabel.Height = A.ConstantPool.GetInt32(42904);
      // Stacks the year label under the day label. dayLabel.Margins.Top equals dayLabel.Top here,
      // because that is how dayLabel was placed above.
      yearLabel.Top = dayLabel.Margins.Top + dayLabel.Height + dayLabel.Margins.Bottom + yearLabel.Margins.Top;
      yearLabel.Left = Width - yearLabel.Width - yearLabel.Margins.Right;
      Add(yearLabel);
      sunLabel = new Game.GUI.Controls.Label(Manager);
      sunLabel.Init();
      sunLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42908), A.ConstantPool.GetInt32(42912), A.ConstantPool.GetInt32(42916), A.ConstantPool.GetInt32(42920));
      sunLabel.Anchor = (Game.GUI.Controls.Anchors)A.ConstantPool.GetInt32(42924);
      sunLabel.Alignment = (Game.GUI.Controls.Alignment)A.ConstantPool.GetInt32(42928);
      // The initial text is chosen to match the current phase. During the day it shows the sunset
      // time, as OnDayStart does; at night it shows the sunrise time, as OnNightStart does.
      if(GnomanEmpire.Instance.Region.IsDayTime())
      {
        sunLabel.Text = string.Format(A.StringPool.GetString(24654), GnomanEmpire.Instance.Region.SunsetTime());
      }
      else
      {
        sunLabel.Text = string.Format(A.StringPool.GetString(24677), GnomanEmpire.Instance.Region.SunriseTime());
      }
      sunLabel.Width = A.ConstantPool.GetInt32(42932);
      sunLabel.Height = A.ConstantPool.GetInt32(42936);
      // The sun label is stacked under the year label in the same way the year label sits under
      // the day label.
      sunLabel.Top = yearLabel.Top + yearLabel.Height + yearLabel.Margins.Bottom + sunLabel.Margins.Top;
      sunLabel.Left = Width - sunLabel.Width - sunLabel.Margins.Right;
      Add(sunLabel);
      pauseButton = new Game.GUI.Controls.Button(Manager);
      pauseButton.Init();
      pauseButton.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(42940), A.ConstantPool.GetInt32(42944), A.ConstantPool.GetInt32(42948), A.ConstantPool.GetInt32(42952));
      // topPanel.Height still equals the menu-button row at this point, so the speed buttons form
      // a second row just below it.
      pauseButton.Top = topPanel.Height + pauseButton.Margins.Top;
      pauseButton.CanFocus = A.ConstantPool.GetInt32(42956) != 0;
      pauseButton.Glyph = new Game.GUI.Controls.Glyph(Manager.Skin.Images[A.StringPool.GetString(24702)].Resource);
      pauseButton.Glyph.SourceRect = new Microsoft.Xna.Framework.Rectangle(A.ConstantPool.GetInt32(42960), A.ConstantPool.GetInt32(42964), A.ConstantPool.GetInt32(42968), A.ConstantPool.GetInt32(42972));
      pauseButton.Glyph.SizeMode = (Game.GUI.Controls.SizeMode)A.ConstantPool.GetInt32(42976);
      pauseButton.Glyph.Color = new Microsoft.Xna.Framework.Color(A.ConstantPool.GetInt32(42980), A.ConstantPool.GetInt32(42984), A.ConstantPool.GetInt32(42988));
      pauseButton.Width = A.ConstantPool.GetInt32(42992);
      pauseButton.Height = A.ConstantPool.GetInt32(42996);
      pauseButton.Click += new Game.GUI.Controls.EventHandler(OnPauseClick);
      // Grows the strip by the speed-button row. The time label below reads this new height to
      // start a third row.
      topPanel.Height += pauseButton.Height + pauseButton.Margins.Top;
      normalSpeedButton = new Game.GUI.Controls.Button(Manager);
      normalSpeedButton.Init();
      // The normal and fast buttons share pauseButton's Top, so all three sit in one row. Their
      // Left values are set only at the end of this method, after topPanel.Width is final.
      normalSpeedButton.Top = pauseButton.Top;
      normalSpeedButton.CanFocus = A.ConstantPool.GetInt32(43000) != 0;
      normalSpeedButton.Glyph = new Game.GUI.Controls.Glyph(Manager.Skin.Images[A.StringPool.GetString(24702)].Resource);
      normalSpeedButton.Glyph.SourceRect = new Microsoft.Xna.Framework.Rectangle(A.ConstantPool.GetInt32(43004), A.ConstantPool.GetInt32(43008), A.ConstantPool.GetInt32(43012), A.ConstantPool.GetInt32(43016));
      normalSpeedButton.Glyph.SizeMode = (Game.GUI.Controls.SizeMode)A.ConstantPool.GetInt32(43020);
      normalSpeedButton.Width = A.ConstantPool.GetInt32(43024);
      normalSpeedButton.Height = A.ConstantPool.GetInt32(43028);
      normalSpeedButton.Click += new Game.GUI.Controls.EventHandler(OnNormalSpeedClick);
      fastSpeedButton = new Game.GUI.Controls.Button(Manager);
      fastSpeedButton.Init();
      fastSpeedButton.Top = normalSpeedButton.Top;
      fastSpeedButton.CanFocus = A.ConstantPool.GetInt32(43032) != 0;
      // Unlike the other two buttons, this glyph gets its source rectangle through the constructor
      // rather than through the SourceRect property.
      fastSpeedButton.Glyph = new Game.GUI.Controls.Glyph(Manager.Skin.Images[A.StringPool.GetString(24702)].Resource, new Microsoft.Xna.Framework.Rectangle(A.ConstantPool.GetInt32(43036), A.ConstantPool.GetInt32(43040), A.ConstantPool.GetInt32(43044), A.ConstantPool.GetInt32(43048)));
      fastSpeedButton.Glyph.SizeMode = (Game.GUI.Controls.SizeMode)A.ConstantPool.GetInt32(43052);
      fastSpeedButton.Width = A.ConstantPool.GetInt32(43056);
      fastSpeedButton.Height = A.ConstantPool.GetInt32(43060);
      fastSpeedButton.Click += new Game.GUI.Controls.EventHandler(OnFastSpeedClick);
      topPanel.Add(pauseButton);
      topPanel.Add(normalSpeedButton);
      topPanel.Add(fastSpeedButton);
      timeLabel = new Game.GUI.Controls.Label(Manager);
      timeLabel.Init();
      timeLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(43064), A.ConstantPool.GetInt32(43068), A.ConstantPool.GetInt32(43072), A.ConstantPool.GetInt32(43076));
      timeLabel.Text = GnomanEmpire.Instance.Region.TimeString();
      timeLabel.Alignment = (Game.GUI.Controls.Alignment)A.ConstantPool.GetInt32(43080);
      timeLabel.Width = A.ConstantPool.GetInt32(43084);
      timeLabel.Height = A.ConstantPool.GetInt32(43088);
      // Starts the third row. It uses topPanel.Height after the speed-button row has been added.
      timeLabel.Top = topPanel.Height + timeLabel.Margins.Top;
      topPanel.Add(timeLabel);
      topPanel.Height += timeLabel.Height + timeLabel.Margins.Top;
      timeLabel.Left = (topPanel.Width - timeLabel.Width) / A.ConstantPool.GetInt32(43092);
      alarmLabel = new Game.GUI.Controls.Label(Manager);
      alarmLabel.Init();
      alarmLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(43096), A.ConstantPool.GetInt32(43100), A.ConstantPool.GetInt32(43104), A.ConstantPool.GetInt32(43108));
      alarmLabel.Text = A.StringPool.GetString(24737);
      alarmLabel.TextColor = new Microsoft.Xna.Framework.Color(A.ConstantPool.GetInt32(43112), A.ConstantPool.GetInt32(43116), A.ConstantPool.GetInt32(43120), A.ConstantPool.GetInt32(43124));
      alarmLabel.Alignment = (Game.GUI.Controls.Alignment)A.ConstantPool.GetInt32(43128);
      alarmLabel.Width = A.ConstantPool.GetInt32(43132);
      alarmLabel.Height = A.ConstantPool.GetInt32(43136);
      // Uses topPanel.Height after the time row has been added, so the alarm label sits below the
      // whole strip. It is added to the HUD itself, not to topPanel.
      alarmLabel.Top = topPanel.Height + timeLabel.Margins.Top;
      // Initial visibility follows the fortress LockDown value. OnAlarmChanged keeps it in step
      // afterwards.
      alarmLabel.Visible = (bool)GnomanEmpire.Instance.Fortress.LockDown;
      // Positioned from ClientWidth, and recomputed with the same expression in OnDeviceReset.
      alarmLabel.Left = (ClientWidth - alarmLabel.Width) / A.ConstantPool.GetInt32(43140);
      Add(alarmLabel);
      // The normal-speed button is placed first, from the strip width. The pause button is then
      // placed to its left and the fast button to its right, each separated by the neighbouring
      // margins.
      normalSpeedButton.Left = (topPanel.Width - normalSpeedButton.Width) / A.ConstantPool.GetInt32(43144);
      pauseButton.Left = normalSpeedButton.Left - normalSpeedButton.Margins.Left - pauseButton.Width - pauseButton.Margins.Right;
      fastSpeedButton.Left = normalSpeedButton.Left + normalSpeedButton.Width + normalSpeedButton.Margins.Right + fastSpeedButton.Margins.Left;
      // These subscriptions drive the label and button updates in the On... handlers below. They
      // are made only after every control they touch exists.
      GnomanEmpire.Instance.Camera.Level.Changed += new System.EventHandler<Game.Common.GamePropertyEventArgs<int>>(OnLevelChanged);
      GnomanEmpire.Instance.World.Paused.Changed += new System.EventHandler<Game.Common.GamePropertyEventArgs<bool>>(OnPauseChanged);
      GnomanEmpire.Instance.Region.Time.Changed += new System.EventHandler<Game.Common.GamePropertyEventArgs<float>>(OnTimeChanged);
      GnomanEmpire.Instance.Region.OnDayChange += new DayChangeEventHandler(OnDayChanged);
      GnomanEmpire.Instance.Region.OnDayStart += new DayStartEventHandler(OnDayStart);
      GnomanEmpire.Instance.Region.OnNightStart += new NightStartEventHandler(OnNightStart);
      GnomanEmpire.Instance.Fortress.LockDown.Changed += new System.EventHandler<Game.Common.GamePropertyEventArgs<bool>>(OnAlarmChanged);
    }

    /// <summary>
    /// Creates one label per tracked item group currently in the fortress stock manager. The list
    /// is replaced with a new one, so calling this again would drop references to any labels
    /// already in it.
    /// </summary>
    private void SetupStockTrackLabels()
    {
      stockTrackLabels = new System.Collections.Generic.List<Game.GUI.Controls.Label>();
      foreach(TrackedItemGroup itemGroup in GnomanEmpire.Instance.Region.Fortress.StockManager.TrackedItemGroups)
      {
        AddStockTrackLabel(itemGroup, A.ConstantPool.GetInt32(43148) != 0);
      }
      // AddStockTrackLabel already arranges the labels after each add. This final call also covers
      // the case with no groups, placing fpsDisplay directly under levelLabel.
      ArrangeStockTrackLabels();
    }

    /// <summary>
    /// Per-frame entry point. Notifications always update. Everything else is skipped while the
    /// mouse is over a GUI control or the game window is inactive, and that includes
    /// actionPanel.UpdateInput.
    /// </summary>
    public void Update(float dt)
    {
      notifications.Update(dt);
      if(GnomanEmpire.Instance.GuiManager.MouseOver || !GnomanEmpire.Instance.IsActive)
      {
        return;
      }
      InputManager input = GnomanEmpire.Instance.InputManager;
      // While the tile selection manager has focus, the menu gesture and the visibility keys are
      // ignored. The action panel input below still runs.
      if(!GnomanEmpire.Instance.Region.TileSelectionManager.HasFocus)
      {
        // Records where the button went down. The release test below measures movement from this
        // point.
        if(input.IsPressed((MouseButtons)A.ConstantPool.GetInt32(43152)))
        {
          rightClickStart = input.MousePosition;
        }
        if(input.IsReleased((MouseButtons)A.ConstantPool.GetInt32(43156)))
        {
          if(!GnomanEmpire.Instance.IsGameOver())
          {
            // The menu opens only if the release lands within a threshold of the press on both the
            // X axis and the Y axis, and only when the game is not over. A drag, for example one
            // used to move the view, therefore does not open it.
            if(System.Math.Abs(rightClickStart.X - input.MousePosition.X) < A.ConstantPool.GetSingle(43160))
            {
              if(System.Math.Abs(rightClickStart.Y - input.MousePosition.Y) < A.ConstantPool.GetSingle(43164))
              {
                rightClickMenu.Show(input.MousePosition);
              }
            }
          }
        }
        // When this key is pressed, the current visibility of topPanel selects which of two sets
        // of visibility values is applied to the whole HUD.
        if(input.IsPressed((Microsoft.Xna.Framework.Input.Keys)A.ConstantPool.GetInt32(43168)))
        {
          if(topPanel.Visible)
          {
            topPanel.Visible = A.ConstantPool.GetInt32(43172) != 0;
            levelLabel.Visible = A.ConstantPool.GetInt32(43176) != 0;
            foreach(Game.GUI.Controls.Label label in stockTrackLabels)
            {
              label.Visible = A.ConstantPool.GetInt32(43180) != 0;
            }
            fpsDisplay.Visible = A.ConstantPool.GetInt32(43184) != 0;
            dayLabel.Visible = A.ConstantPool.GetInt32(43188) != 0;
            yearLabel.Visible = A.ConstantPool.GetInt32(43192) != 0;
            alarmLabel.Visible = A.ConstantPool.GetInt32(43196) != 0;
            sunLabel.Visible = A.ConstantPool.GetInt32(43200) != 0;
            notifications.Visible = A.ConstantPool.GetInt32(43204) != 0;
          }
          else
          {
            topPanel.Visible = A.ConstantPool.GetInt32(43208) != 0;
            levelLabel.Visible = A.ConstantPool.GetInt32(43212) != 0;
            foreach(Game.GUI.Controls.Label label in stockTrackLabels)
            {
              label.Visible = A.ConstantPool.GetInt32(43216) != 0;
            }
            fpsDisplay.Visible = A.ConstantPool.GetInt32(43220) != 0;
            dayLabel.Visible = A.ConstantPool.GetInt32(43224) != 0;
            yearLabel.Visible = A.ConstantPool.GetInt32(43228) != 0;
            // In this branch the alarm label is not set from a constant. It goes back to the
            // LockDown value, so it only reappears when a lockdown is active.
            alarmLabel.Visible = (bool)GnomanEmpire.Instance.Fortress.LockDown;
            sunLabel.Visible = A.ConstantPool.GetInt32(43232) != 0;
            notifications.Visible = A.ConstantPool.GetInt32(43236) != 0;
          }
        }
        if(input.IsPressed((Microsoft.Xna.Framework.Input.Keys)A.ConstantPool.GetInt32(43240)))
        {
          // The new visibility is whether the current state, as 1 or 0, equals a constant. The
          // result therefore depends on both the current state and that value.
          fpsDisplay.Visible = (fpsDisplay.Visible ? 1 : 0) == A.ConstantPool.GetInt32(43244);
        }
      }
      actionPanel.UpdateInput(dt);
    }

    /// <summary>
    /// Swaps a label toward the front of the list, which is higher on screen. Indices at or below a
    /// constant lower bound, or past the end of the list, are ignored. The label is reinserted at
    /// the index minus a constant, then the list is re-laid out.
    /// </summary>
    public void MoveStockTrackLabelUp(int index)
    {
      if(index <= A.ConstantPool.GetInt32(43248) || index >= stockTrackLabels.Count)
      {
        return;
      }
      Game.GUI.Controls.Label label = stockTrackLabels[index];
      // After RemoveAt, later labels shift down by one index. The insert index is computed from
      // the original index.
      stockTrackLabels.RemoveAt(index);
      stockTrackLabels.Insert(index - A.ConstantPool.GetInt32(43252), label);
      ArrangeStockTrackLabels();
    }

    /// <summary>
    /// The upper bound is Count minus 1, so the last label cannot move down. Because the label is
    /// removed first, the list is one shorter when it is reinserted.
    /// </summary>
    public void MoveStockTrackLabelDown(int index)
    {
      if(index < A.ConstantPool.GetInt32(43256) || index >= stockTrackLabels.Count - 1)
      {
        return;
      }
      Game.GUI.Controls.Label label = stockTrackLabels[index];
      stockTrackLabels.RemoveAt(index);
      stockTrackLabels.Insert(index + A.ConstantPool.GetInt32(43260), label);
      ArrangeStockTrackLabels();
    }

    /// <summary>
    /// Creates a label for a tracked item group and subscribes a binding to the group's count and
    /// name changes. The label is appended to the end of the stack and the stack is re-laid out.
    /// </summary>
    public void AddStockTrackLabel(TrackedItemGroup itemGroup, bool reorder = true)
    {
      // The binding is only referenced by the delegates it subscribes below. The group's events
      // therefore keep it, and the label, alive.
      HUD.StockTrackLabelBinding binding = new HUD.StockTrackLabelBinding();
      binding.Owner = this;
      binding.TrackLabel = new Game.GUI.Controls.Label(Manager);
      binding.TrackLabel.Init();
      // The binding caches the count because the colour and text below depend on it.
      // OnItemCountChanged refreshes this cached value.
      binding.Count = itemGroup.ItemCount.Value;
      binding.TrackLabel.Text = string.Format(A.StringPool.GetString(1227), itemGroup.Name.Value, binding.Count);
      // An empty stock gets a distinct text colour; any other count shows in white. The binding's
      // handler repeats this rule.
      if(binding.Count == 0)
      {
        binding.TrackLabel.TextColor = new Microsoft.Xna.Framework.Color(A.ConstantPool.GetInt32(43264), A.ConstantPool.GetInt32(43268), A.ConstantPool.GetInt32(43272), A.ConstantPool.GetInt32(43276));
      }
      else
      {
        binding.TrackLabel.TextColor = Microsoft.Xna.Framework.Color.White;
      }
      binding.TrackLabel.Margins = new Game.GUI.Controls.Margins(A.ConstantPool.GetInt32(43280), A.ConstantPool.GetInt32(43284), A.ConstantPool.GetInt32(43288), A.ConstantPool.GetInt32(43292));
      binding.TrackLabel.Left = binding.TrackLabel.Margins.Left;
      binding.TrackLabel.Width = A.ConstantPool.GetInt32(43296);
      binding.TrackLabel.Height = A.ConstantPool.GetInt32(43300);
      Add(binding.TrackLabel);
      // The binding's handlers read the group back from Tag, so Tag must stay set to this group.
      binding.TrackLabel.Tag = itemGroup;
      itemGroup.ItemCount.Changed += new System.EventHandler<Game.Common.GamePropertyEventArgs<int>>(binding.OnItemCountChanged);
      itemGroup.Name.Changed += new System.EventHandler<Game.Common.GamePropertyEventArgs<string>>(binding.OnNameChanged);
      stockTrackLabels.Add(binding.TrackLabel);
      ArrangeStockTrackLabels();
    }

    /// <summary>
    /// Out-of-range indices do nothing. Otherwise the label is removed both from the HUD's children
    /// and from the list, and the remaining labels close the gap when they are arranged again.
    /// </summary>
    public void RemoveStockTrackLabel(int index)
    {
      if(index < A.ConstantPool.GetInt32(43304) || index >= stockTrackLabels.Count)
      {
        return;
      }
      Remove(stockTrackLabels[index]);
      stockTrackLabels.RemoveAt(index);
      ArrangeStockTrackLabels();
    }

    /// <summary>
    /// Stacks the stock labels vertically, starting under levelLabel, then puts fpsDisplay directly
    /// after the last one. Example: if levelLabel has Top 5, Height 20 and a bottom margin of 2,
    /// the first label with margins of 1 and height 16 goes at 28, and fpsDisplay goes at 45.
    /// </summary>
    private void ArrangeStockTrackLabels()
    {
      int top = levelLabel.Top + levelLabel.Height + levelLabel.Margins.Bottom;
      foreach(Game.GUI.Controls.Label label in stockTrackLabels)
      {
        top += label.Margins.Top;
        label.Top = top;
        top += label.Height + label.Margins.Bottom;
      }
      fpsDisplay.Top = top;
    }

    /// <summary>
    /// Runs when the graphics device resets, for example after a resolution change. It resizes the
    /// HUD to the new screen and recomputes the positions that were calculated from Width rather
    /// than set by anchors.
    /// </summary>
    private void OnDeviceReset(object sender, System.EventArgs e)
    {
      Width = Manager.ScreenWidth;
      Height = Manager.ScreenHeight;
      topPanel.Left = (Width - topPanel.Width) / A.ConstantPool.GetInt32(43308);
      alarmLabel.Left = (ClientWidth - alarmLabel.Width) / A.ConstantPool.GetInt32(43312);
      actionPanel.Left = (Width - topPanel.Width) / A.ConstantPool.GetInt32(43316);
      // Keeps the action panel on the bottom edge, with its bottom margin as the gap.
      actionPanel.Top = Height - actionPanel.Height - actionPanel.Margins.Bottom;
    }

    /// <summary>
    /// Changes only the visibility of the speed buttons. The game-over check in Update is a
    /// separate path that stops the menu gesture.
    /// </summary>
    public void GameOver()
    {
      pauseButton.Visible = A.ConstantPool.GetInt32(43320) != 0;
      normalSpeedButton.Visible = A.ConstantPool.GetInt32(43324) != 0;
      fastSpeedButton.Visible = A.ConstantPool.GetInt32(43328) != 0;
    }

    public void OnAlarmChanged(object e, Game.Common.GamePropertyEventArgs<bool> args)
    {
      alarmLabel.Visible = (bool)GnomanEmpire.Instance.Fortress.LockDown;
    }

    public void OnLevelChanged(object e, Game.Common.GamePropertyEventArgs<int> args)
    {
      levelLabel.Text = A.StringPool.GetString(24639) + GnomanEmpire.Instance.Camera.LevelFromSurface().ToString();
    }

    /// <summary>
    /// Recolours the speed buttons to match the world state. A paused world highlights the pause
    /// button. Otherwise a GameSpeed exactly equal to a constant highlights the fast button, and
    /// any other speed highlights the normal button.
    /// </summary>
    public void OnPauseChanged(object e, Game.Common.GamePropertyEventArgs<bool> args)
    {
      pauseButton.Glyph.Color = Microsoft.Xna.Framework.Color.White;
      normalSpeedButton.Glyph.Color = Microsoft.Xna.Framework.Color.White;
      fastSpeedButton.Glyph.Color = Microsoft.Xna.Framework.Color.White;
      World world = GnomanEmpire.Instance.World;
      if((bool)world.Paused)
      {
        HighlightSpeedButton(pauseButton);
        // Rewriting the time label with the plain TimeString removes the speed-prefixed format
        // that OnTimeChanged may have applied.
        timeLabel.Text = GnomanEmpire.Instance.Region.TimeString();
        return;
      }
      // This is an exact float equality test, so only a speed stored as exactly that value counts
      // as the fast case.
      if((float)world.GameSpeed == A.ConstantPool.GetSingle(43332))
      {
        HighlightSpeedButton(fastSpeedButton);
        return;
      }
      HighlightSpeedButton(normalSpeedButton);
    }

    /// <summary>
    /// Resets all three glyphs to white before tinting the chosen one, so at most one speed button
    /// is highlighted at any time.
    /// </summary>
    private void HighlightSpeedButton(Game.GUI.Controls.Button button)
    {
      pauseButton.Glyph.Color = Microsoft.Xna.Framework.Color.White;
      normalSpeedButton.Glyph.Color = Microsoft.Xna.Framework.Color.White;
      fastSpeedButton.Glyph.Color = Microsoft.Xna.Framework.Color.White;
      button.Glyph.Color = new Microsoft.Xna.Framework.Color(A.ConstantPool.GetInt32(43336), A.ConstantPool.GetInt32(43340), A.ConstantPool.GetInt32(43344));
    }

    /// <summary>
    /// Rebuilds the clock text whenever region time changes. When GameSpeed is above a threshold,
    /// the speed is formatted together with the time string.
    /// </summary>
    public void OnTimeChanged(object e, Game.Common.GamePropertyEventArgs<float> args)
    {
      timeLabel.Text = GnomanEmpire.Instance.Region.TimeString();
      float gameSpeed = (float)GnomanEmpire.Instance.World.GameSpeed;
      if(gameSpeed > A.ConstantPool.GetSingle(43348))
      {
        timeLabel.Text = string.Format(A.StringPool.GetString(24748), gameSpeed, timeLabel.Text);
      }
    }

    /// <summary>
    /// Day and year labels are refreshed together, because a day change can also roll over the
    /// year.
    /// </summary>
    public void OnDayChanged(object e, System.EventArgs args)
    {
      dayLabel.Text = GnomanEmpire.Instance.Region.DayOfSeasonString();
      yearLabel.Text = GnomanEmpire.Instance.Region.YearString();
    }

    /// <summary>
    /// Uses the same format and source as the daytime branch in SetupInfoLabels.
    /// </summary>
    public void OnDayStart(object e, System.EventArgs args)
    {
      sunLabel.Text = string.Format(A.StringPool.GetString(24654), GnomanEmpire.Instance.Region.SunsetTime());
    }

    public void OnNightStart(object e, System.EventArgs args)
    {
      sunLabel.Text = string.Format(A.StringPool.GetString(24677), GnomanEmpire.Instance.Region.SunriseTime());
    }

    /// <summary>
    /// Each menu click closes whatever window is active. It then opens a new KingdomUI only if the
    /// test on the previous window's type came out true, so whether a click toggles the window
    /// depends on the constant it is compared with. A new instance is created each time the window
    /// opens.
    /// </summary>
    private void OnKingdomClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
      bool open = (hud.ActiveWindow is KingdomUI ? 1 : 0) == A.ConstantPool.GetInt32(43352);
      hud.CloseWindow();
      if(open)
      {
        hud.ShowWindow(new KingdomUI(Manager), A.ConstantPool.GetInt32(43356) != 0);
      }
    }

    /// <summary>
    /// Follows the same close-then-maybe-open pattern as OnKingdomClick, keyed on StockUI.
    /// </summary>
    private void OnStockClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
      bool open = (hud.ActiveWindow is StockUI ? 1 : 0) == A.ConstantPool.GetInt32(43360);
      hud.CloseWindow();
      if(open)
      {
        hud.ShowWindow(new StockUI(Manager), A.ConstantPool.GetInt32(43364) != 0);
      }
    }

    /// <summary>
    /// Follows the same close-then-maybe-open pattern as OnKingdomClick, keyed on PopulationUI.
    /// </summary>
    private void OnPopulationClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
      bool open = (hud.ActiveWindow is PopulationUI ? 1 : 0) == A.ConstantPool.GetInt32(43368);
      hud.CloseWindow();
      if(open)
      {
        hud.ShowWindow(new PopulationUI(Manager), A.ConstantPool.GetInt32(43372) != 0);
      }
    }

    /// <summary>
    /// Follows the same close-then-maybe-open pattern as OnKingdomClick, keyed on MilitaryUI.
    /// </summary>
    private void OnMilitaryClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
      bool open = (hud.ActiveWindow is MilitaryUI ? 1 : 0) == A.ConstantPool.GetInt32(43376);
      hud.CloseWindow();
      if(open)
      {
        hud.ShowWindow(new MilitaryUI(Manager), A.ConstantPool.GetInt32(43380) != 0);
      }
    }

    /// <summary>
    /// Follows the same close-then-maybe-open pattern as OnKingdomClick, keyed on
    /// NotificationOverviewWindow.
    /// </summary>
    private void OnNotificationsClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
      bool open = (hud.ActiveWindow is NotificationOverviewWindow ? 1 : 0) == A.ConstantPool.GetInt32(43384);
      hud.CloseWindow();
      if(open)
      {
        hud.ShowWindow(new NotificationOverviewWindow(Manager), A.ConstantPool.GetInt32(43388) != 0);
      }
    }

    /// <summary>
    /// Follows the same close-then-maybe-open pattern as OnKingdomClick, keyed on HelpUI.
    /// </summary>
    private void OnHelpClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
      bool open = (hud.ActiveWindow is HelpUI ? 1 : 0) == A.ConstantPool.GetInt32(43392);
      hud.CloseWindow();
      if(open)
      {
        hud.ShowWindow(new HelpUI(Manager), A.ConstantPool.GetInt32(43396) != 0);
      }
    }

    /// <summary>
    /// The tool handlers below are static, so they can be attached as click handlers without a HUD
    /// instance. Each one passes a job type and boolean flags to SetMouseAction. The overload used
    /// varies: some pass a null JobData and some omit it, and the flag count is three or four.
    /// </summary>
    public static void OnMine(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43400), (JobData)null, A.ConstantPool.GetInt32(43404) != 0, A.ConstantPool.GetInt32(43408) != 0, A.ConstantPool.GetInt32(43412) != 0, A.ConstantPool.GetInt32(43416) != 0);
    }

    public static void OnMineStairsUp(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43420), (JobData)null, A.ConstantPool.GetInt32(43424) != 0, A.ConstantPool.GetInt32(43428) != 0, A.ConstantPool.GetInt32(43432) != 0, A.ConstantPool.GetInt32(43436) != 0);
    }

    public static void OnMineRampUp(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43440), (JobData)null, A.ConstantPool.GetInt32(43444) != 0, A.ConstantPool.GetInt32(43448) != 0, A.ConstantPool.GetInt32(43452) != 0, A.ConstantPool.GetInt32(43456) != 0);
    }

    public static void OnDigFloor(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43460), (JobData)null, A.ConstantPool.GetInt32(43464) != 0, A.ConstantPool.GetInt32(43468) != 0, A.ConstantPool.GetInt32(43472) != 0, A.ConstantPool.GetInt32(43476) != 0);
    }

    public static void OnDigRampDown(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      // This handler and the next call the SetMouseAction overload without a JobData argument,
      // passing four flags.
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43480), A.ConstantPool.GetInt32(43484) != 0, A.ConstantPool.GetInt32(43488) != 0, A.ConstantPool.GetInt32(43492) != 0, A.ConstantPool.GetInt32(43496) != 0);
    }

    public static void OnDigStairsDown(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43500), A.ConstantPool.GetInt32(43504) != 0, A.ConstantPool.GetInt32(43508) != 0, A.ConstantPool.GetInt32(43512) != 0, A.ConstantPool.GetInt32(43516) != 0);
    }

    public static void OnRemoveFloor(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43520), (JobData)null, A.ConstantPool.GetInt32(43524) != 0, A.ConstantPool.GetInt32(43528) != 0, A.ConstantPool.GetInt32(43532) != 0, A.ConstantPool.GetInt32(43536) != 0);
    }

    public static void OnFlatten(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      // This call uses the shortest form, with three flags and no JobData. Several handlers below
      // use the same form.
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43540), A.ConstantPool.GetInt32(43544) != 0, A.ConstantPool.GetInt32(43548) != 0, A.ConstantPool.GetInt32(43552) != 0);
    }

    public static void OnFellTree(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43556), A.ConstantPool.GetInt32(43560) != 0, A.ConstantPool.GetInt32(43564) != 0, A.ConstantPool.GetInt32(43568) != 0);
    }

    public static void OnTakeClipping(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43572), A.ConstantPool.GetInt32(43576) != 0, A.ConstantPool.GetInt32(43580) != 0, A.ConstantPool.GetInt32(43584) != 0);
    }

    public static void OnPlantTree(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43588), A.ConstantPool.GetInt32(43592) != 0, A.ConstantPool.GetInt32(43596) != 0, A.ConstantPool.GetInt32(43600) != 0);
    }

    public static void OnStockpile(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      // This call and the zone-style handlers after it pass four flags without JobData.
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43604), A.ConstantPool.GetInt32(43608) != 0, A.ConstantPool.GetInt32(43612) != 0, A.ConstantPool.GetInt32(43616) != 0, A.ConstantPool.GetInt32(43620) != 0);
    }

    public static void OnFarm(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43624), A.ConstantPool.GetInt32(43628) != 0, A.ConstantPool.GetInt32(43632) != 0, A.ConstantPool.GetInt32(43636) != 0, A.ConstantPool.GetInt32(43640) != 0);
    }

    public static void OnUndergroundFarm(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43644), A.ConstantPool.GetInt32(43648) != 0, A.ConstantPool.GetInt32(43652) != 0, A.ConstantPool.GetInt32(43656) != 0, A.ConstantPool.GetInt32(43660) != 0);
    }

    public static void OnGrove(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43664), A.ConstantPool.GetInt32(43668) != 0, A.ConstantPool.GetInt32(43672) != 0, A.ConstantPool.GetInt32(43676) != 0, A.ConstantPool.GetInt32(43680) != 0);
    }

    public static void OnPasture(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43684), A.ConstantPool.GetInt32(43688) != 0, A.ConstantPool.GetInt32(43692) != 0, A.ConstantPool.GetInt32(43696) != 0, A.ConstantPool.GetInt32(43700) != 0);
    }

    public static void OnBedroom(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43704), A.ConstantPool.GetInt32(43708) != 0, A.ConstantPool.GetInt32(43712) != 0, A.ConstantPool.GetInt32(43716) != 0, A.ConstantPool.GetInt32(43720) != 0);
    }

    public static void OnDormitory(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43724), A.ConstantPool.GetInt32(43728) != 0, A.ConstantPool.GetInt32(43732) != 0, A.ConstantPool.GetInt32(43736) != 0, A.ConstantPool.GetInt32(43740) != 0);
    }

    public static void OnDiningRoom(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43744), A.ConstantPool.GetInt32(43748) != 0, A.ConstantPool.GetInt32(43752) != 0, A.ConstantPool.GetInt32(43756) != 0, A.ConstantPool.GetInt32(43760) != 0);
    }

    public static void OnHospital(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43764), A.ConstantPool.GetInt32(43768) != 0, A.ConstantPool.GetInt32(43772) != 0, A.ConstantPool.GetInt32(43776) != 0, A.ConstantPool.GetInt32(43780) != 0);
    }

    public static void OnForage(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43784), A.ConstantPool.GetInt32(43788) != 0, A.ConstantPool.GetInt32(43792) != 0, A.ConstantPool.GetInt32(43796) != 0);
    }

    public static void OnAttack(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43800), A.ConstantPool.GetInt32(43804) != 0, A.ConstantPool.GetInt32(43808) != 0, A.ConstantPool.GetInt32(43812) != 0);
    }

    public static void OnSquadStation(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43816), A.ConstantPool.GetInt32(43820) != 0, A.ConstantPool.GetInt32(43824) != 0, A.ConstantPool.GetInt32(43828) != 0, A.ConstantPool.GetInt32(43832) != 0);
    }

    public static void OnPatrolRoute(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43836), A.ConstantPool.GetInt32(43840) != 0, A.ConstantPool.GetInt32(43844) != 0, A.ConstantPool.GetInt32(43848) != 0, A.ConstantPool.GetInt32(43852) != 0);
    }

    public static void OnDeconstruct(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43856), A.ConstantPool.GetInt32(43860) != 0, A.ConstantPool.GetInt32(43864) != 0, A.ConstantPool.GetInt32(43868) != 0, A.ConstantPool.GetInt32(43872) != 0);
    }

    public static void OnRemoveDesignation(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43876), A.ConstantPool.GetInt32(43880) != 0, A.ConstantPool.GetInt32(43884) != 0, A.ConstantPool.GetInt32(43888) != 0, A.ConstantPool.GetInt32(43892) != 0);
    }

    public static void OnCancelJob(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43896), A.ConstantPool.GetInt32(43900) != 0, A.ConstantPool.GetInt32(43904) != 0, A.ConstantPool.GetInt32(43908) != 0, A.ConstantPool.GetInt32(43912) != 0);
    }

    public static void OnClearTile(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43916), A.ConstantPool.GetInt32(43920) != 0, A.ConstantPool.GetInt32(43924) != 0, A.ConstantPool.GetInt32(43928) != 0);
    }

    public static void OnSpawnLiquid(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43932), A.ConstantPool.GetInt32(43936) != 0, A.ConstantPool.GetInt32(43940) != 0, A.ConstantPool.GetInt32(43944) != 0);
    }

    public static void OnBuild_Wall(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      // The build handlers from here on pass a null JobData followed by three flags.
      // OnReplaceFloor is an exception and passes four.
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43948), (JobData)null, A.ConstantPool.GetInt32(43952) != 0, A.ConstantPool.GetInt32(43956) != 0, A.ConstantPool.GetInt32(43960) != 0);
    }

    public static void OnReplaceWall(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43964), (JobData)null, A.ConstantPool.GetInt32(43968) != 0, A.ConstantPool.GetInt32(43972) != 0, A.ConstantPool.GetInt32(43976) != 0);
    }

    public static void OnFillHole(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43980), (JobData)null, A.ConstantPool.GetInt32(43984) != 0, A.ConstantPool.GetInt32(43988) != 0, A.ConstantPool.GetInt32(43992) != 0);
    }

    public static void OnBuild_Floor(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(43996), (JobData)null, A.ConstantPool.GetInt32(44000) != 0, A.ConstantPool.GetInt32(44004) != 0, A.ConstantPool.GetInt32(44008) != 0);
    }

    public static void OnReplaceFloor(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44012), (JobData)null, A.ConstantPool.GetInt32(44016) != 0, A.ConstantPool.GetInt32(44020) != 0, A.ConstantPool.GetInt32(44024) != 0, A.ConstantPool.GetInt32(44028) != 0);
    }

    public static void OnBuild_StairsUp(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44032), (JobData)null, A.ConstantPool.GetInt32(44036) != 0, A.ConstantPool.GetInt32(44040) != 0, A.ConstantPool.GetInt32(44044) != 0);
    }

    public static void OnBuild_StairsDown(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44048), (JobData)null, A.ConstantPool.GetInt32(44052) != 0, A.ConstantPool.GetInt32(44056) != 0, A.ConstantPool.GetInt32(44060) != 0);
    }

    public static void OnBuild_Scaffolding(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44064), (JobData)null, A.ConstantPool.GetInt32(44068) != 0, A.ConstantPool.GetInt32(44072) != 0, A.ConstantPool.GetInt32(44076) != 0);
    }

    public static void OnBuild_InclineUp(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44080), (JobData)null, A.ConstantPool.GetInt32(44084) != 0, A.ConstantPool.GetInt32(44088) != 0, A.ConstantPool.GetInt32(44092) != 0);
    }

    public static void OnBuild_InclineDown(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44096), (JobData)null, A.ConstantPool.GetInt32(44100) != 0, A.ConstantPool.GetInt32(44104) != 0, A.ConstantPool.GetInt32(44108) != 0);
    }

    public static void OnBuild_RampUp(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44112), (JobData)null, A.ConstantPool.GetInt32(44116) != 0, A.ConstantPool.GetInt32(44120) != 0, A.ConstantPool.GetInt32(44124) != 0);
    }

    public static void OnBuild_RampDown(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44128), (JobData)null, A.ConstantPool.GetInt32(44132) != 0, A.ConstantPool.GetInt32(44136) != 0, A.ConstantPool.GetInt32(44140) != 0);
    }

    public static void OnBuild_Door(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44144), A.ConstantPool.GetInt32(44148) != 0, A.ConstantPool.GetInt32(44152) != 0, A.ConstantPool.GetInt32(44156) != 0);
    }

    public static void OnBuild_Furniture(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44160), (JobData)null, A.ConstantPool.GetInt32(44164) != 0, A.ConstantPool.GetInt32(44168) != 0, A.ConstantPool.GetInt32(44172) != 0);
    }

    public static void OnBuild_Well(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44176), A.ConstantPool.GetInt32(44180) != 0, A.ConstantPool.GetInt32(44184) != 0, A.ConstantPool.GetInt32(44188) != 0);
    }

    public static void OnBuild_Containers(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44192), (JobData)null, A.ConstantPool.GetInt32(44196) != 0, A.ConstantPool.GetInt32(44200) != 0, A.ConstantPool.GetInt32(44204) != 0);
    }

    public static void OnBuild_Workshops(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44208), (JobData)null, A.ConstantPool.GetInt32(44212) != 0, A.ConstantPool.GetInt32(44216) != 0, A.ConstantPool.GetInt32(44220) != 0);
    }

    public static void OnBuild_Mechanisms(object sender, Game.GUI.Controls.EventArgs eventArgs)
    {
      GnomanEmpire.Instance.Region.TileSelectionManager.SetMouseAction((GameLibrary.JobType)A.ConstantPool.GetInt32(44224), (JobData)null, A.ConstantPool.GetInt32(44228) != 0, A.ConstantPool.GetInt32(44232) != 0, A.ConstantPool.GetInt32(44236) != 0);
    }

    /// <summary>
    /// Sets Paused from a constant and highlights the pause button directly, without waiting for
    /// OnPauseChanged.
    /// </summary>
    private void OnPauseClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      World world = GnomanEmpire.Instance.World;
      world.Paused.Value = A.ConstantPool.GetInt32(44240) != 0;
      HighlightSpeedButton(pauseButton);
    }

    /// <summary>
    /// Assigns Paused before GameSpeed, then highlights this button directly.
    /// </summary>
    private void OnNormalSpeedClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      World world = GnomanEmpire.Instance.World;
      world.Paused.Value = A.ConstantPool.GetInt32(44244) != 0;
      world.GameSpeed.Value = A.ConstantPool.GetSingle(44248);
      HighlightSpeedButton(normalSpeedButton);
    }

    /// <summary>
    /// Follows the same steps as OnNormalSpeedClick, with its own speed value and the fast button
    /// highlighted.
    /// </summary>
    private void OnFastSpeedClick(object sender, Game.GUI.Controls.EventArgs e)
    {
      World world = GnomanEmpire.Instance.World;
      world.Paused.Value = A.ConstantPool.GetInt32(44252) != 0;
      world.GameSpeed.Value = A.ConstantPool.GetSingle(44256);
      HighlightSpeedButton(fastSpeedButton);
    }

    /// <summary>
    /// Connects one tracked item group to its label. Because its handlers are instance methods,
    /// each subscription carries this binding, and therefore the label and its cached count.
    /// </summary>
    private sealed class StockTrackLabelBinding
    {
      public Game.GUI.Controls.Label TrackLabel;
      public int Count;
      public HUD Owner;

      public StockTrackLabelBinding()
      {
      }

      /// <summary>
      /// Reads the group from the label's Tag rather than from the event arguments. It then
      /// refreshes the cached Count, the text and the zero-count colour using the same rule as
      /// AddStockTrackLabel.
      /// </summary>
      public void OnItemCountChanged(object sender, Game.Common.GamePropertyEventArgs<int> e)
      {
        TrackedItemGroup itemGroup = TrackLabel.Tag as TrackedItemGroup;
        Count = itemGroup.ItemCount.Value;
        TrackLabel.Text = string.Format(A.StringPool.GetString(1227), itemGroup.Name.Value, Count);
        if(Count == 0)
        {
          TrackLabel.TextColor = new Microsoft.Xna.Framework.Color(A.ConstantPool.GetInt32(95812), A.ConstantPool.GetInt32(95816), A.ConstantPool.GetInt32(95820), A.ConstantPool.GetInt32(95824));
        }
        else
        {
          TrackLabel.TextColor = Microsoft.Xna.Framework.Color.White;
        }
      }

      /// <summary>
      /// Reads the live ItemCount from the group instead of the cached Count. It leaves Count and
      /// the text colour unchanged.
      /// </summary>
      public void OnNameChanged(object sender, Game.Common.GamePropertyEventArgs<string> e)
      {
        TrackedItemGroup itemGroup = TrackLabel.Tag as TrackedItemGroup;
        TrackLabel.Text = string.Format(A.StringPool.GetString(1227), itemGroup.Name.Value, itemGroup.ItemCount.Value);
      }
    }
  }
}
