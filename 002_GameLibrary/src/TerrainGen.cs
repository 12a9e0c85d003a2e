/*
 * Holds plain data for terrain generation: a layer begins at a starting depth and lists ore and
 * gem definitions, each naming a material with minimum and maximum sizes.
 */
#region Using Statements
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace GameLibrary
{
    public sealed class MineralGenDef
    {
        public Material TerrainIndex;
        public short MinSize;
        public short MaxSize;
    }
    public sealed class LayerDef
    {
        public int StartingDepth;
        public MineralGenDef[] OreTypes;
        public MineralGenDef[] GemTypes;
    }
}
