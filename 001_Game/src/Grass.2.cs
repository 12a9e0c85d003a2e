using Microsoft.Xna.Framework;

namespace Game
{
	public sealed partial class Grass
	{
		/// <summary>
		/// Grass wears away only where no daylight reaches it, so only grass under a roof needs
		/// updates.
		/// </summary>
		private bool ShouldBeInUpdateList()
		{
			return !Cell().Outside;
		}

		private void RemoveGrass()
		{
			GnomanEmpire.Instance.EntityManager.DeleteEntity(this);
		}

		/// <summary>
		/// Grass on a ramp is drawn with the "ramp" state sprites; elsewhere no state applies.
		/// </summary>
		private string GetGrassStatePrefix(Vector3 position)
		{
			if (GnomanEmpire.Instance.Map.GetCell(position).HasRamp() && GnomanEmpire.Instance.GameDefs.GrassSettings.StateSprites != null && GnomanEmpire.Instance.GameDefs.GrassSettings.StateSprites.ContainsKey("ramp"))
			{
				return "ramp";
			}
			return "";
		}
	}
}
