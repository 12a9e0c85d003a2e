/*
 * Pairs a map position with a sort rank, so positions can be ordered by rank while equality and
 * hashing use only the position.
 */
using Microsoft.Xna.Framework;
using System;

namespace Game
{
	public sealed class MapPos : IComparable<MapPos>
	{
		public Vector3 mPosition;

		public float mRank;

		public MapPos(Vector3 position, int width, int height)
		{
			this.mPosition = position;
			Vector2 rotated = GnomanEmpire.Instance.Camera.RotateMapCoords(new Vector2(this.mPosition.X, this.mPosition.Y));
			// Each step up in Z lowers the rank by a full layer: with width 10, height 10, rotated
			// (2,3) and Z 1, the rank is 2 + 30 - 100 = -68.
			this.mRank = rotated.X + rotated.Y * width - this.mPosition.Z * width * height;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is MapPos))
			{
				return false;
			}
			return (obj as MapPos).mPosition.Equals(this.mPosition);
		}

		public bool Equals(MapPos other)
		{
			return other.mPosition.Equals(this.mPosition);
		}

		public bool Equals(Vector3 pos)
		{
			return pos.Equals(this.mPosition);
		}

		public override int GetHashCode()
		{
			return this.mPosition.GetHashCode();
		}

		public int CompareTo(MapPos other)
		{
			return this.mRank.CompareTo(other.mRank);
		}
	}
}
