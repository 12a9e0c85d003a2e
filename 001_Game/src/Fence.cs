using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;

namespace Game
{
	/// <summary>
	/// Construction with no behaviour beyond the base class.
	/// </summary>
	public sealed class Fence : Construction
	{
		public Fence( Vector3 position, string constructionID, List<Item> components )
			: base( position, constructionID, components )
		{
		} // end of Constructor()

		public Fence( BinaryReader reader, GameEntityManager entMan )
			: base( reader, entMan )
		{
		} // end of Constructor()

		public override void Serialize( BinaryWriter writer )
		{
			base.Serialize( writer );
		} // end of Serialize()

		public override int TypeID()
		{
			return (int)GameEntityType.Fence;
		} // end of TypeID()
	} // end of class Fence
} // end of namespace Game
