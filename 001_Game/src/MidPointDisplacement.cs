using Microsoft.Xna.Framework;
using System;

namespace Game
{
/// <summary>
/// Fills Points with heights in the range 0 to 1 by splitting the grid into quadrants until each
/// piece covers one cell or a two-cell strip.
/// </summary>
public sealed class MidPointDisplacement
{
public int Width { get; }
public int Height { get; }
public float Roughness { get; private set; }
public System.Random Rand { get; }
public float[,] Points { get; }

public MidPointDisplacement(int width, int height, int seed)
{
Width = width;
Height = height;
Roughness = 0.75f;
Rand = new Random(seed);
Points = new float[width, height];
}

public void Generate(float roughness)
{
Rectangle rect = new Rectangle(0, 0, Width, Height);
// Roughness scales every random offset, so 0 gives pure averaging of the four corners.
Roughness = roughness; // setting the random range for this iteration
Vector4 data;
data.X = (float)Rand.NextDouble(); // Top left corner
data.Y = (float)Rand.NextDouble(); // Top right corner
data.Z = (float)Rand.NextDouble(); // Bottom left corner
data.W = (float)Rand.NextDouble(); // Bottom right corner
DiamondSquare(rect, data);
}

private void DiamondSquare(Rectangle r, Vector4 data)
{
	// Integer halves: for a width of 5 the left quadrant gets 2 columns and the right gets 5 - 2 =
	// 3, so odd sizes are never lost.
	int newWidth = (r.Width / 2);
	int newHeight = (r.Height / 2);
	if (r.Width > 1 || r.Height > 1)
	{
		// The offset shrinks with the quadrant size: on a 64x64 map a 32x32 piece allows up to
		// 32/128 * Roughness / 2 either way.
		float midpoint = ((data.X + data.Y + data.Z + data.W) / 4)
			+ GetRandom(Rand, newWidth + newHeight, Width + Height, Roughness);
		Vector4 edges;
		edges.X = (data.X + data.Y) / 2.0f; // Top edge
		edges.Y = (data.Y + data.Z) / 2.0f; // Right edge
		edges.Z = (data.Z + data.W) / 2.0f; // Bottom edge
		edges.W = (data.W + data.X) / 2.0f; // Left edge

		// making sure the midpoint and the edges do not exceed the boundaries
		midpoint = MathHelper.Clamp(midpoint, 0.0f, 1.0f);
		edges.X = MathHelper.Clamp(edges.X, 0.0f, 1.0f);
		edges.Y = MathHelper.Clamp(edges.Y, 0.0f, 1.0f);
		edges.Z = MathHelper.Clamp(edges.Z, 0.0f, 1.0f);
		edges.W = MathHelper.Clamp(edges.W, 0.0f, 1.0f);

		// recursive calls to top left, top right, bottom right, and bottom left quadrants of this iteration
		DiamondSquare(new Rectangle(r.X, r.Y, newWidth, newHeight),
				new Vector4(
						data.X,
						edges.X,
						midpoint,
						edges.W));
		DiamondSquare(new Rectangle(r.X + newWidth, r.Y, r.Width - newWidth, newHeight),
				new Vector4(
						edges.X,
						data.Y,
						edges.Y,
						midpoint));
		DiamondSquare(new Rectangle(r.X + newWidth, r.Y + newHeight, r.Width - newWidth, r.Height - newHeight),
				new Vector4(
						midpoint,
						edges.Y,
						data.Z,
						edges.Z));
		DiamondSquare(new Rectangle(r.X, r.Y + newHeight, newWidth, r.Height - newHeight),
				new Vector4(
						edges.W,
						midpoint,
						edges.Z,
						data.W));
	}
	else // do not split any more
	{
		// Average of the four corners, since each is multiplied by 0.25 and then summed.
		float total = Vector4.Dot(data * 0.25f, Vector4.One);
		Points[r.X, r.Y] = total;
		// A piece can stay 2 wide when its height is 1 (or the reverse), so the second cell is
		// filled from the same value.
		if (r.Width == 2)
			Points[r.X + 1, r.Y] = total;
		if (r.Height == 2)
			Points[r.X, r.Y + 1] = total;
		if (r.Width == 2 && r.Height == 2)
			Points[r.X + 1, r.Y + 1] = total;
	}
}

/// <summary>
/// Returns a value in [-0.5, 0.5) scaled by size / range * length.
/// </summary>
private float GetRandom(Random rand, float size, float range, float length)
{
return (((float)rand.NextDouble() - 0.5f) * (size / range * length));
}
}
}
