/*
 * Loads a tree of right-click menu items from an XML file and merges more menus into it. ParseXML
 * builds the top-level items, and each MenuItem parses its nested MenuItem elements recursively,
 * along with an optional Action. AddMenuItems walks a second menu. An item with children merges
 * into an existing submenu with the same Text, or is appended if there is none. A leaf item is
 * appended only when no existing item has an action with the same Type and ID. MenuItems, and
 * every item's Children list, must be non-null before merging; ParseXML guarantees both.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GameLibrary
{
	/// <summary>
	/// Right click menu data.
	/// </summary>
	public sealed class RightClickMenuSettings
	{
		/// <summary>
		/// A menu command made of the job type to run and an optional ID. If the Type text does not
		/// parse as a JobType, Type stays at the enum's default value.
		/// </summary>
		public sealed class Action
		{
			public JobType Type;
			[Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
			public string ID;

			public static Action ParseXML(XmlNode xmlNode)
			{
				Action newAction = new Action();
				JobType actionType;

				// Enumerating the node itself yields its child nodes, the same as ChildNodes
				// elsewhere.
				foreach(XmlNode child in xmlNode)
				{
					switch(child.Name)
					{
						case "Type":
							if(Enum.TryParse<JobType>(child.InnerText, out actionType))
							{
								newAction.Type = actionType;
							}
							break;
						case "ID":
							newAction.ID = child.InnerText;
							break;
					}
				}

				return newAction;
			}
		}

		public sealed class MenuItem
		{
			public string Text;
			[Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
			public string ToolTip;
			[Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true, FlattenContent = true, CollectionItemName = "MenuItem")]
			public List<MenuItem> Children;
			[Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
			public Action Action;

			public static MenuItem ParseXML(XmlNode xmlNode)
			{
				MenuItem newMenuItem = new MenuItem();
				// Children is created up front so the merge code can read Children.Count without a
				// null check. A leaf item gets an empty list.
				newMenuItem.Children = new List<MenuItem>();

				foreach(XmlNode node in xmlNode.ChildNodes)
				{
					switch(node.Name)
					{
						case "Text":
							newMenuItem.Text = node.InnerText;
							break;
						case "ToolTip":
							newMenuItem.ToolTip = node.InnerText;
							break;
						case "MenuItem":
							// Nested menus recurse to any depth and keep their document order.
							newMenuItem.Children.Add(ParseXML(node));
							break;
						case "Action":
							newMenuItem.Action = Action.ParseXML(node);
							break;
						default:
							break;
					}
				}

				return newMenuItem;
			}
		}

		/// <summary>
		/// Menu data for this right click menu
		/// </summary>
		[Microsoft.Xna.Framework.Content.ContentSerializer(FlattenContent = true, CollectionItemName = "MenuItem")]
		public List<MenuItem> MenuItems;

		/// <summary>
		/// Right click menu Constructor
		/// </summary>
		public RightClickMenuSettings()
		{ }

		/// <summary>
		/// Combines xml menus into one.
		/// </summary>
		/// <param name="newMenu">
		/// A different right click menu.
		/// </param>
		public void AddMenuItems(List<MenuItem> newMenu)
		{
			AddMenuItemsHelper(MenuItems, newMenu);
		}

		private void AddMenuItemsHelper(List<MenuItem> currentMenu, List<MenuItem> newMenu)
		{
			foreach(MenuItem newItem in newMenu)
			{
				// Any item with children is handled as a submenu and never goes through the action
				// check, even if it also has an Action.
				if(newItem.Children.Count > 0)
				{
					this.MenuChildrenHelper(currentMenu, newItem);

					continue;
				}

				this.MenuActionHelper(currentMenu, newItem);
			}
		}

		private void MenuChildrenHelper(List<MenuItem> currentMenu, MenuItem newItem)
		{
			if(newItem.Children.Count == 0)
			{
				return;
			}

			foreach(MenuItem item in currentMenu)
			{
				// Only existing submenus are matched by Text; a leaf with the same Text does not
				// count. The first match absorbs the new children recursively.
				if(item.Children.Count > 0)
				{
					if(item.Text == newItem.Text)
					{
						this.AddMenuItemsHelper(item.Children, newItem.Children);

						return;
					}
				}
			}

			// The new item object itself is appended, so its Children list becomes part of this
			// menu. Later merges into this submenu add to that same list.
			currentMenu.Add(newItem);
		}

		private void MenuActionHelper(List<MenuItem> currentMenu, MenuItem newItem)
		{
			// A leaf with no Action is never added. For example, a text-only item with no children
			// is dropped.
			if(newItem.Action == null)
			{
				return;
			}

			foreach(MenuItem item in currentMenu)
			{
				// This compares Action Type and ID, so a separately parsed action with equal
				// fields counts as already present.
				if(item.Action != null && item.Action.Type == newItem.Action.Type && item.Action.ID == newItem.Action.ID)
				{
					return;
				}
			}

			// For example, if an existing item runs action (Build, "X"), a new item with (Build,
			// "X") is skipped even when its Text differs. A new item with (Build, "Y") is
			// appended.
			currentMenu.Add(newItem);
		}

		/// <summary>
		/// Parse Settings from a path to an xml file.
		/// </summary>
		/// <param name="path">
		/// Path to xml file.
		/// </param>
		/// <returns>
		/// Settings of this file.
		/// </returns>
		public static RightClickMenuSettings ParseXML(string path)
		{
			RightClickMenuSettings newSettings = new RightClickMenuSettings();
			newSettings.MenuItems = new List<MenuItem>();

			XmlDocument doc = new XmlDocument();
			// With XmlResolver set to null, Load does not fetch external resources that the
			// document refers to.
			doc.XmlResolver = null;
			doc.Load(path);
			// Only MenuItem children of the root are read, and the root element's name is not
			// checked.
			foreach(XmlNode node in doc.DocumentElement.ChildNodes)
			{
				switch(node.Name)
				{
					case "MenuItem":
						newSettings.MenuItems.Add(MenuItem.ParseXML(node));
						break;
				}
			}

			return newSettings;
		}
	}
}
