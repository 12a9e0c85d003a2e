using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game.GUI.Controls;

using GameLibrary;

namespace Game.GUI
{
    public sealed class CraftItemPanel : ComponentMaterialSelector
	{
        public CraftItemPanel(Manager manager) : base(manager)
		{
			// Registers with the global GUI manager at construction, so the panel exists as soon
			// as it is created.
			Init();
            this.Margins = new Margins(5);

            GnomanEmpire.Instance.GuiManager.Add(this);
        }

        #region Properties

		/// <summary>
		/// Returns the item that is set to be crafted in this panel
		/// </summary>
        public CraftableItem ItemToCraft
		{
            get { return mCurrentItemCrafting; }
		}

        #endregion

        #region Functions
		/// <summary>
		/// Updates the panel to work with a new item
		/// </summary>
        public void UpdateComponent(CraftableItem newItem)
		{
            // Stores the item before rebuilding the selectors, so ItemToCraft and the selectors
            // match.
            mCurrentItemCrafting = newItem;
            this.CreateComponentSelectors(newItem.Components);
		}

        public bool CanCraft()
        {
            // Crafting is allowed only when every component has a material chosen.
            return this.HasAllIngredients();
        }

        #endregion

        #region Variables

        private CraftableItem mCurrentItemCrafting;

        #endregion
    }
}
