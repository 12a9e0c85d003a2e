/*
 * Builds a tab page that lists a character's attribute values and skill levels as rows of name and
 * value labels. SetupPanel places an "Attributes" header over a lowered panel sized to its rows,
 * then a "Combat" header over a scrolling panel. For player-faction characters only, it adds a
 * "Labor" panel to the right and a Resize handler that shares width between the columns. Every
 * label comes from createHeader, and all values are read from the CharacterHistory when SetupPanel
 * runs; OnActivate does nothing.
 */
#region Using Directives

using System;

using Game.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Game.GUI
{
  public sealed class CharacterSkillsUI : TabbedWindowPanel
  {
    /// <summary>
    /// Set by the constructor and read only in SetupPanel, which calls RawAttributeLevel,
    /// SkillLevel and FactionID on it.
    /// </summary>
    private CharacterHistory mHistory;

    public CharacterSkillsUI( Manager manager, CharacterHistory history)
      : base( manager )
    {
      mHistory = history;
    }

    public override void SetupPanel()
    {
      Label label;
      int offset;
      CharacterAttributeType attrib;
      
      label = createHeader( "Attributes", 12, 12 );
      Add( label );

      LoweredPanel leftPanel = new LoweredPanel( Manager );
      leftPanel.Init();
      leftPanel.Top = label.Top + label.Height + label.Margins.Bottom;
      leftPanel.Left = leftPanel.Margins.Left;
      leftPanel.Width = 275;
      leftPanel.Passive = false;
      leftPanel.CanFocus = false;

      // Running y position of the next row inside the current panel; each row advances it by its
      // label height plus bottom margin, so with createHeader's 16-pixel height the rows stack one
      // below the other.
      offset = 0;
      // Walks the enum range Fitness..Charm inclusive, so every attribute meant to be listed
      // must lie between those two members in declaration order.
      for( attrib = CharacterAttributeType.Fitness; attrib <= CharacterAttributeType.Charm; ++attrib )
      {
        Label item;

        item = createHeader( string.Format( "{0} ", attrib.ToString() ), 4, offset );
        item.Width = 100;
        offset += item.Height + item.Margins.Bottom;
        leftPanel.Add( item );

        Label value;

        // Created at top 0 and then moved to the name label's Top so both share one row; it starts
        // right after the 100-pixel name column and stretches to the panel's client right edge,
        // with right alignment and a right anchor so the number stays flush right.
        value = createHeader( mHistory.RawAttributeLevel( attrib ).ToString(), 150, 0 );
        value.Alignment = Alignment.TopRight;
        value.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
        value.Top = item.Top;
        value.Left = item.Left + item.Width + item.Margins.Right + value.Margins.Left;
        value.Width = leftPanel.ClientWidth - value.Left - value.Margins.Right;
        leftPanel.Add( value );
      }

      // Sized to fit its rows plus the bottom client margin and 8 pixels of padding, so unlike the
      // other two panels it has no scrolling.
      leftPanel.Height = offset + leftPanel.ClientMargins.Bottom + 8;
      Add( leftPanel );

      label = createHeader( "Combat", 12, leftPanel.Top + leftPanel.Height + leftPanel.Margins.Bottom );
      Add( label );

      LoweredPanel rightLeftPanel = new LoweredPanel( Manager );
      rightLeftPanel.Init();
      rightLeftPanel.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
      rightLeftPanel.Top = label.Top + label.Height + label.Margins.Bottom;
      rightLeftPanel.Left = label.Margins.Left;
      rightLeftPanel.Width = 275;
      // Fills the height left in this window as measured now; the anchor has no Bottom flag, and
      // AutoScroll takes any rows that do not fit.
      rightLeftPanel.Height = Height - rightLeftPanel.Top - rightLeftPanel.Margins.Bottom;
      rightLeftPanel.AutoScroll = true;
      rightLeftPanel.HorizontalScrollBarEnabled = false;
      rightLeftPanel.Passive = false;
      rightLeftPanel.CanFocus = false;
      Add( rightLeftPanel );

      offset = 0;

      GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
      GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;

      foreach( string skill in gameDefs.CharacterSettings.CombatSkills )
      {
        Label name;

        name = createHeader( string.Format( "{0} ", gameDefs.SkillDef( skill ).Name ), 4, offset );
        name.Width = 100;
        offset += name.Height + name.Margins.Bottom;
        rightLeftPanel.Add( name );

        Label value;

        value = createHeader( mHistory.SkillLevel( skill ).ToString(), 150, 0 );
        // Replaced before Left and Width are computed below, so these margins, not createHeader's
        // defaults, go into the row's position and width.
        value.Margins = new Margins( 0, 8, 0, 0 );
        value.Alignment = Alignment.TopRight;
        value.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
        value.Top = name.Top;
        value.Left = name.Left + name.Width + name.Margins.Right + value.Margins.Left;
        value.Width = rightLeftPanel.ClientWidth - value.Left - value.Margins.Right;
        rightLeftPanel.Add( value );
      }

      // Other factions see only attributes and combat; returning here also skips the Resize
      // handler, so their panels keep their setup widths.
      if( mHistory.FactionID != Faction.PlayerFactionID )
        return;

      // Here label still holds the Combat header, so Labor lines up with the Combat header's Top,
      // not with Attributes, and sits just right of the attributes panel.
      label = createHeader( "Labor", leftPanel.Left + leftPanel.Width + label.Margins.Right, label.Top );
      Add( label );

      LoweredPanel rightRightPanel = new LoweredPanel( Manager );
      rightRightPanel.Init();
      rightRightPanel.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
      rightRightPanel.Top = label.Top + label.Height + label.Margins.Bottom;
      rightRightPanel.Left = label.Left;
      rightRightPanel.Width = ClientWidth - rightRightPanel.Left - rightRightPanel.Margins.Right;
      rightRightPanel.Height = Height - rightRightPanel.Top - rightRightPanel.Margins.Bottom;
      rightRightPanel.AutoScroll = true;
      rightRightPanel.VerticalScrollBarShow = true;
      rightRightPanel.HorizontalScrollBarEnabled = false;
      Add( rightRightPanel );

      offset = 0;

      foreach( string skill in gameDefs.CharacterSettings.LaborSkills )
      {
        Label name;

        name = createHeader( string.Format( "{0} ", gameDefs.SkillDef( skill ).Name ), 4, offset );
        // Labor names get 150 pixels rather than 100, which shifts their values further right.
        name.Width = 150;
        offset += name.Height + name.Margins.Bottom;
        rightRightPanel.Add( name );

        Label value;

        value = createHeader( mHistory.SkillLevel( skill ).ToString(), 150, 0 );
        value.Margins = new Margins( 0, 8, 0, 0 );
        value.Alignment = Alignment.TopRight;
        value.Anchor = Anchors.Top | Anchors.Left | Anchors.Right;
        value.Top = name.Top;
        value.Left = name.Left + name.Width + name.Margins.Right + value.Margins.Left;
        value.Width = rightRightPanel.ClientWidth - value.Left - value.Margins.Right;
        rightRightPanel.Add( value );
      }

      // Captures the three panels and label, which by now is the Labor header. The ratio is the
      // left column's share of the two widths before this resize, so their proportion carries
      // over: with 275 and 525 the ratio is 0.34375, and a span of 1000 gives a left width of 343.
      // The 245 floor stops the left column shrinking further, after which the ratio drifts.
      Resize += delegate
        {
          // Redistribute space between the two panels.
          float ratio;
          int left;
          int width;

          ratio = leftPanel.Width / (float)( leftPanel.Width + rightRightPanel.Width );
          left = ClientWidth - rightRightPanel.Margins.Right;
          width = (int)( ( left - leftPanel.Left - leftPanel.Margins.Horizontal ) * ratio );

          leftPanel.Width = Math.Max( width, 245 );
          rightLeftPanel.Width = leftPanel.Width;
          rightRightPanel.Left = leftPanel.Left + leftPanel.Width + leftPanel.Margins.Right + rightRightPanel.Margins.Left;
          rightRightPanel.Width = left - rightRightPanel.Left;

          label.Left = rightRightPanel.Left;
        };
    }

    public override void OnActivate()
    {
    }

    /// <summary>
    /// Every label starts 150 by 16 with margins (0, 8, 0, 4), shifted from the given left and top
    /// by its Left and Top margins; callers adjust Width and Margins afterwards.
    /// </summary>
    private Label createHeader( string text, int left, int top )
    {
      Label label = new Label( Manager );

      label.Init();
      label.Margins = new Game.GUI.Controls.Margins( 0, 8, 0, 4 );
      label.Left = left + label.Margins.Left;
      label.Top = top + label.Margins.Top;
      label.Text = text;
      label.Width = 150;
      label.Height = 16;

      return label;
    }
  }
}
