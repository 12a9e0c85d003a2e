/*
 * Shows a panel listing spotted members of factions hostile to the player and, for the chosen
 * creature, a checkbox tree of squads that can be told to attack it. SetupPanel fills m_hostiles
 * and the combo box in the same order, so a combo index selects a hostile directly. Changing the
 * selection rebuilds the refresh button and the tree, while OnActivate rebuilds only the tree.
 * Ticking a squad's box adds the selected creature to that squad's attack targets, and unticking
 * removes it. The refresh button opens the selected creature's details.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Game.GUI
{
public sealed class EnemiesUI
:
TabbedWindowPanel
{
Game.GUI.Controls.ComboBox m_creaturesComboBox;
Game.GUI.Controls.Button m_refreshButton;

LoweredPanel m_attacksPanel;
CheckBoxTree m_attacksTree;
/// <summary>
/// Entry i is the creature shown as combo item i; every index check in this class relies on that
/// pairing.
/// </summary>
List<Character> m_hostiles;


public
EnemiesUI(
Game.GUI.Controls.Manager manager
)
:
base(
manager
)
{
} // EnemiesUI


public override
void
SetupPanel()
{
ini_creaturesComboBox();

m_hostiles = new List<Character>();

Faction playerFaction =
GnomanEmpire.Instance.World.AIDirector.PlayerFaction;

// Only members of factions hostile to the player that have already been spotted are listed.
foreach(
var factionPair
in
GnomanEmpire.Instance.World.AIDirector.Factions)
{
if(
!
playerFaction.IsHostile(
factionPair.Key
)
)
{
continue;
}

foreach(
var memberPair
in
factionPair.Value.Members
)
{
if(
!
memberPair.Value.HasBeenSpotted
)
{
continue;
}

m_hostiles.Add(
memberPair.Value
);
m_creaturesComboBox.Items.Add(
memberPair.Value.Name()
);
}
}

Add( m_creaturesComboBox );

m_attacksPanel =
new LoweredPanel(
Manager
);
m_attacksPanel.Init();
m_attacksPanel.Anchor =

Game.GUI.Controls.Anchors.All;

m_attacksPanel.Left =
m_attacksPanel.Margins.Left;
// Places the panel below the combo box with both margins between them, e.g. combo Top 4, Height
// 20, margins 4 and 4 give Top 32.
m_attacksPanel.Top =

m_creaturesComboBox.Top
+
m_creaturesComboBox.Height
+
m_creaturesComboBox.Margins.Bottom
+
m_attacksPanel.Margins.Top;

m_attacksPanel.Width =

ClientWidth
-
m_attacksPanel.Left
-
m_attacksPanel.Margins.Right;

m_attacksPanel.Height =

Height
-
m_attacksPanel.Top
-
m_attacksPanel.Margins.Bottom;

m_attacksPanel.AutoScroll = true;
m_attacksPanel.HorizontalScrollBarEnabled = false;

Add( m_attacksPanel );

// Selecting the first index builds the tree and button for the first creature during setup.
m_creaturesComboBox.ItemIndex =

0;

}


/// <summary>
/// Rebuilds the tree for the current selection each time the panel is activated, so checkbox states
/// read the squads' targets afresh.
/// </summary>
public override
void
OnActivate()
{
ini_attacksTree();
}


/// <summary>
/// Replaces the button on every call; the old one is removed first so repeated selections do not
/// stack buttons.
/// </summary>
void
ini_treeRefreshButton()
{
if( m_refreshButton != null )
{
Remove(
m_refreshButton
);
}

// Only indices 0 to m_hostiles.Count - 1 get a button. Otherwise the old button is already removed
// and the field is nulled.
if(
m_creaturesComboBox.ItemIndex < 0
||
m_creaturesComboBox.ItemIndex >= m_hostiles.Count
)
{
m_refreshButton = null;
return;
}

m_refreshButton =
new Game.GUI.Controls.Button(
Manager
);
m_refreshButton.Init();
m_refreshButton.Text =

Localization.Get(
"ui_refresh"
);

m_refreshButton.Margins = new Game.GUI.Controls.Margins(
4,
4,
4,
4
);
// Sits to the right of the combo box, in the space freed by subtracting EntityListButtonSize from
// its width.
m_refreshButton.Left =

m_creaturesComboBox.Left
+
m_creaturesComboBox.Width
+
m_creaturesComboBox.Margins.Right
+
m_refreshButton.Margins.Left;

m_refreshButton.Top =

m_refreshButton.Margins.Top;

m_refreshButton.Width =

ClientWidth
-
m_refreshButton.Left
-
m_refreshButton.Margins.Right;

m_refreshButton.Click +=
new Game.GUI.Controls.EventHandler(
refreshButton_Click
);

Add( m_refreshButton );
} // ini_treeRefreshButton


/// <summary>
/// Drops the previous tree from the scrolling panel and builds a new one for the selected creature.
/// </summary>
void
ini_attacksTree()
{
if(
m_attacksTree != null
)
{
m_attacksPanel.Remove(
m_attacksTree
);
}

if(
m_creaturesComboBox.ItemIndex < 0
||
m_creaturesComboBox.ItemIndex >= m_hostiles.Count
)
{
m_attacksTree = null;
return;
}

m_attacksTree =
new CheckBoxTree(
Manager
);

m_attacksTree.Top =
m_attacksTree.Margins.Top;

m_attacksTree.Left =
m_attacksTree.Margins.Left;

m_attacksTree.Width =

m_attacksPanel.ClientWidth
-
m_attacksTree.Left
-
m_attacksTree.Margins.Right;

m_attacksTree.Text =

Localization.Get(
"ui_enemies_autoattacks"
);

m_attacksTree.Anchor =

Game.GUI.Controls.Anchors.All;

foreach(
var squad
in

GnomanEmpire.Instance
.Fortress
.Military
.Squads
)
{
// Skips squads with no formation, or whose formation neither carries out attack orders nor defends
// gnomes.
if(
squad.Formation == null
||
(
!
squad.Formation.CarryOutAttackOrders
&&
!
squad.Formation.DefendGnomes
)
)
{
continue;
}

m_attacksTree.AddChild(
ini_attacksTreeSquadCheckbox(
squad
)
);
}

m_attacksTree.EvaluateState();

m_attacksPanel.Add(
m_attacksTree
);

setAutoSizes(
m_attacksPanel,
m_attacksTree
);

} // ini_attacksTree


Game.GUI.Controls.CheckBox
ini_attacksTreeSquadCheckbox(
Squad squad
)
{
if(
m_creaturesComboBox.ItemIndex < 0
||
m_creaturesComboBox.ItemIndex >= m_hostiles.Count
)
{
return null;
}

// The target is captured here, so the handler below keeps acting on this creature even after the
// selection changes.
Character target =
m_hostiles[
m_creaturesComboBox.ItemIndex
];

var cb =
new Game.GUI.Controls.CheckBox(
Manager
);
cb.Init();
cb.Text = squad.Name;
cb.Margins = new Game.GUI.Controls.Margins(
4
);
cb.Width =
Width
-
ClientMargins.Horizontal;
// Checked is set before the handler is attached, so the initial state does not call
// AddAttackTarget or RemoveAttackTarget.
cb.Checked =
squad.IsAttackTarget(
target
);

cb.Tag = squad;

cb.CheckedChanged +=
new Game.GUI.Controls.EventHandler(
delegate
(
object sender,
Game.GUI.Controls.EventArgs e
)
{
Squad attacker =
cb.Tag as Squad;

if( cb.Checked )
{
attacker.AddAttackTarget(
target
);
return;
}

attacker.RemoveAttackTarget(
target
);
}
);

return cb;
} // ini_attacksTreeSquadCheckbox


/// <summary>
/// Refreshes the parent whenever the child resizes or moves, so the auto-scrolling panel follows
/// the tree's size.
/// </summary>
void
setAutoSizes(
Game.GUI.Controls.Control parent,
Game.GUI.Controls.Control child
)
{
child.Resize +=
new Game.GUI.Controls.ResizeEventHandler(
delegate
(
object sender,
Game.GUI.Controls.ResizeEventArgs e
)
{
parent.Refresh();
}
);

child.Move +=
new Game.GUI.Controls.MoveEventHandler(
delegate
(
object sender,
Game.GUI.Controls.MoveEventArgs e
)
{
parent.Refresh();
}
);
} // setAutoSizes


void
ini_creaturesComboBox()
{
m_creaturesComboBox =
new Game.GUI.Controls.ComboBox(
Manager
);
m_creaturesComboBox.Init();

m_creaturesComboBox.Left =
m_creaturesComboBox.Margins.Left;

m_creaturesComboBox.Top =
m_creaturesComboBox.Margins.Top;

m_creaturesComboBox.Width =

ClientWidth
-
m_creaturesComboBox.Left
-
m_creaturesComboBox.Margins.Right

// make room for button.
-
GuiData.EntityListButtonSize;

// Auto-create of the trees.
m_creaturesComboBox.ItemIndexChanged +=

new Game.GUI.Controls.EventHandler(
creaturesComboBox_ItemIndexChanged
);
} // ini_creaturesComboBox


void
creaturesComboBox_ItemIndexChanged(
object sender,
Game.GUI.Controls.EventArgs e
)
{
// A negative index clears the text and leaves the current button and tree in place.
if(
m_creaturesComboBox.ItemIndex < 0
)
{
m_creaturesComboBox.Text = "";
return;
}

ini_treeRefreshButton();
ini_attacksTree();
}


void
refreshButton_Click(
object sender,
Game.GUI.Controls.EventArgs e
)
{
if(
m_creaturesComboBox.ItemIndex < 0
||
m_creaturesComboBox.ItemIndex >= m_hostiles.Count
)
{
return;
}

m_hostiles[
m_creaturesComboBox.ItemIndex
].ShowDetailsUI();
}

} // EnemiesUI
} // Game.GUI
