/*
 * Builds the overview panel for one liquid: a label with its amount and, under it, a multiline
 * label with the description of the liquid kind its material maps to. SetupPanel reads the stored
 * liquid and lays the two labels out from top to bottom, each offset by its own margins.
 */
using GameLibrary;
using Game.GUI.Controls;

namespace Game.GUI
{
    //An Overview window for a Liquid - Currently fairly basic, can be expanded with extra tabs as required.
    public sealed class LiquidOverviewUI : TabbedWindowPanel
    {
        private Liquid liquid;


        public LiquidOverviewUI( Manager manager, Liquid liquid )
            : base( manager )
        {
            this.liquid = liquid;
        }


        public override void SetupPanel()
        {
            //Amount Label
            Label txtAmount = new Label( Manager );
            txtAmount.Init();
            // The amount is scaled by LiquidQuantityPerUnit and then cast to int, which truncates,
            // so a product of 7.9 shows as 7.
            txtAmount.Text = string.Format( "Amount: {0}", (int)( liquid.Amount * GnomanEmpire.LiquidQuantityPerUnit ) );
            txtAmount.Height = this.iStdHeight;
            txtAmount.Width = 150;
            txtAmount.Top = txtAmount.Margins.Top;
            txtAmount.Left = txtAmount.Margins.Left;
            Add( txtAmount );

            //Liquid Description
            LiquidDef liquidDef = GnomanEmpire.Instance.GameDefs.LiquidDefFromMaterial( liquid.MaterialID );
            MultilineLabel txtDescription = new MultilineLabel( Manager );
            txtDescription.Init();
            txtDescription.Text = liquidDef.Description;
            txtDescription.Alignment = Alignment.TopLeft;
            txtDescription.Height = this.iStdHeight;
            txtDescription.Width = this.ClientWidth - txtDescription.Margins.Horizontal;
            txtDescription.Anchor = Anchors.Left;
            // Stacks the description under the amount: the amount's top plus its height and bottom
            // margin, plus the description's own top margin.
            txtDescription.Top = txtAmount.Top + txtAmount.Height + txtAmount.Margins.Bottom + txtDescription.Margins.Top;
            txtDescription.Left = txtDescription.Margins.Left;
            Add( txtDescription );

        }
    }
}
