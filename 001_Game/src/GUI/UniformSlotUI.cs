/*
 * Keeps a combo box whose first item is "No uniform", followed by each military uniform in list
 * order. Item index i + 1 stands for Uniforms[i], and index 0 means none. Picking an item sets or
 * removes the uniform on the squad position at PositionIndex. SelectUniform sets that index and
 * shows the position's current uniform.
 */
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// UI component that allows the player to assign a uniform to a position.
    /// </summary>
    public sealed class UniformSlotUI
    {
        public int PositionIndex;
        public ComboBox mUniformBox;

        public UniformSlotUI(Manager manager)
        {
            // -1 means no position is chosen yet; the selection handler indexes Positions with
            // this value.
            PositionIndex = -1;

            mUniformBox = new ComboBox(manager);
            mUniformBox.Init();

            mUniformBox.Width = 200;
            mUniformBox.ItemIndexChanged += delegate(object sender, EventArgs e)
            {
                if (mUniformBox.ItemIndex == ListBox.InvalidIndex)
                {
                    return;
                }

                SquadPosition position = GnomanEmpire.Instance.Fortress.Military.Positions[PositionIndex];

                if (mUniformBox.ItemIndex == 0)
                {
                    position.RemoveUniform();
                    return;
                }

                // An item index of 3 selects Uniforms[2], because of the leading "No uniform"
                // entry.
                position.SetUniform(GnomanEmpire.Instance.Fortress.Military.Uniforms[mUniformBox.ItemIndex - 1]);
            };

            PopulateUniforms();
        }

        public void SelectUniform(int positionIndex)
        {
            PositionIndex = positionIndex;

            // The list is filled again only when it is empty, so uniforms added later appear only
            // after an explicit PopulateUniforms call.
            if (mUniformBox.Items.Count == 0)
            {
                PopulateUniforms();
            }

            SquadPosition position = GnomanEmpire.Instance.Fortress.Military.Positions[PositionIndex];

            // Now, set the uniform to use.
            SetUniform(position.Uniform);
        }

        public void SetUniform(Uniform uniform)
        {
            if (uniform == null)
            {
                mUniformBox.ItemIndex = 0;
                return;
            }

            Military military = GnomanEmpire.Instance.Fortress.Military;
            // If the uniform is not in the list, the box keeps its previous selection.
            for (int i = 0; i < military.Uniforms.Count; i++)
            {
                if (uniform == military.Uniforms[i])
                {
                    mUniformBox.ItemIndex = i + 1;
                    break;
                }
            }
        }

        public void PopulateUniforms()
        {
            // Clearing first keeps item positions aligned with Uniforms, which the index offset of
            // one depends on.
            mUniformBox.Items.Clear();
            mUniformBox.Items.Add("No uniform");

            foreach (Uniform uniform in GnomanEmpire.Instance.Fortress.Military.Uniforms)
            {
                mUniformBox.Items.Add(uniform.Name);
            }
        }
    }
}
