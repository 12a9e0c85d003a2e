/*
 * Keeps the list of pastures and saves or loads it as a count followed by each pasture in order. A
 * rectangle selected on one level either extends a pasture it touches or becomes a new one. Three
 * job finders walk the pastures by ascending Priority, then by biased squared distance to the
 * character. They return the first job the character can path to, clearing each candidate that
 * fails. After loading, OnSerializationComplete passes the same call on to every pasture.
 */
namespace Game {
public sealed class PastureManager
{
	private System.Collections.Generic.List<Pasture> mPastures;
	public PastureManager()
	{
		this.mPastures = new System.Collections.Generic.List<Pasture>();
	}
	/// <summary>
	/// Reads the count that Serialize wrote first, then that many pastures in saved order; the loop
	/// start and step come from A.ConstantPool.
	/// </summary>
	public PastureManager(System.IO.BinaryReader reader)
	{
		int count = reader.ReadInt32();
		this.mPastures = new System.Collections.Generic.List<Pasture>(count);
		for (int i = A.ConstantPool.GetInt32(67400); i < count; i += A.ConstantPool.GetInt32(67404))
		{
			this.mPastures.Add(new Pasture(reader));
		}
	}
	public System.Collections.Generic.List<Pasture> Pastures
	{
		get
		{
			return this.mPastures;
		}
	}
	public void OnSerializationComplete()
	{
		foreach (Pasture pasture in this.mPastures)
		{
			pasture.OnSerializationComplete();
		}
	}
	/// <summary>
	/// The count goes first so the loading constructor knows how many pastures follow.
	/// </summary>
	public void Serialize(System.IO.BinaryWriter writer)
	{
		writer.Write(this.mPastures.Count);
		foreach (Pasture pasture in this.mPastures)
		{
			pasture.Serialize(writer);
		}
	}
	/// <summary>
	/// A new pasture is kept only when dividing the area yields more allowed areas than a pooled
	/// threshold; only then is it added to the list and its UI shown.
	/// </summary>
	public void CreatePasture(Microsoft.Xna.Framework.Rectangle area, int level)
	{
		if (this.TryExtendExistingPasture(area, level))
		{
			return;
		}
		Pasture pasture = new Pasture(level);
		pasture.DivideIntoAllowedAreas(area);
		if (pasture.Areas.Count > A.ConstantPool.GetInt32(67340))
		{
			this.mPastures.Add(pasture);
			pasture.ShowUI();
		}
	}
	/// <summary>
	/// Both loops use &lt;=, so the Right and Bottom values themselves are visited; cells returning
	/// null are skipped, and Contains keeps each pasture once, in first-seen order.
	/// </summary>
	public System.Collections.Generic.List<Pasture> ConnectedPastures(Microsoft.Xna.Framework.Rectangle area, int level)
	{
		System.Collections.Generic.List<Pasture> pastures = new System.Collections.Generic.List<Pasture>();
		Map map = GnomanEmpire.Instance.Map;
		for (int i = area.Top; i <= area.Bottom; i += A.ConstantPool.GetInt32(67348))
		{
			for (int j = area.Left; j <= area.Right; j += A.ConstantPool.GetInt32(67344))
			{
				Microsoft.Xna.Framework.Vector3 position = new Microsoft.Xna.Framework.Vector3(j, i, level);
				MapCell cell = map.GetCell(position);
				if (cell != null)
				{
					object designation = cell.Designation;
					if (designation is Pasture)
					{
						Pasture pasture = designation as Pasture;
						if (!pastures.Contains(pasture))
						{
							pastures.Add(pasture);
						}
					}
				}
			}
		}
		return pastures;
	}
	/// <summary>
	/// If the connected-pasture count equals a pooled value, the area is divided into the pasture
	/// at a pooled index and one pooled flag is returned; otherwise a different pooled flag is
	/// returned. CreatePasture stops when the result is true.
	/// </summary>
	private bool TryExtendExistingPasture(Microsoft.Xna.Framework.Rectangle area, int level)
	{
		System.Collections.Generic.List<Pasture> pastures = this.ConnectedPastures(area, level);
		if (pastures.Count == A.ConstantPool.GetInt32(67352))
		{
			pastures[A.ConstantPool.GetInt32(67356)].DivideIntoAllowedAreas(area);
			return A.ConstantPool.GetInt32(67360) != 0;
		}
		return A.ConstantPool.GetInt32(67364) != 0;
	}
	/// <summary>
	/// Remove runs only when the pasture was actually in the list, so an unknown or already-removed
	/// pasture triggers nothing.
	/// </summary>
	public void RemovePasture(Pasture pasture)
	{
		if (this.mPastures.Remove(pasture))
		{
			pasture.Remove();
		}
	}
	/// <summary>
	/// OrderBy is ascending, so the lowest Priority comes first; ties go to the pasture whose
	/// centre is nearer by the biased squared distance.
	/// </summary>
	public PastureAnimalJob FindPastureAnimalJob(Character character)
	{
		System.Linq.IOrderedEnumerable<Pasture> orderedPastures = System.Linq.Enumerable.ThenBy<Pasture, float>(System.Linq.Enumerable.OrderBy<Pasture, int>(this.mPastures, new System.Func<Pasture, int>(delegate(Pasture pasture)
		{
			return pasture.Priority;
		})), new System.Func<Pasture, float>(delegate(Pasture pasture)
		{
			return Map.DistanceSquaredWithBias(pasture.CenterPosition(), character.Position);
		}));
		foreach (Pasture pasture in orderedPastures)
		{
			if (!pasture.Suspended)
			{
				// One random spot is tried per pasture; if the character cannot reach it, the
				// pasture is skipped with no retry.
				Microsoft.Xna.Framework.Vector3 position = pasture.RandomPosition();
				if (character.CanReach(position, A.ConstantPool.GetInt32(67368) != 0))
				{
					Character animal = pasture.FindUnpasturedAnimal(character);
					if (animal != null)
					{
						PastureAnimalJob pastureAnimalJob = new PastureAnimalJob(position, animal, A.ConstantPool.GetSingle(67372), A.ConstantPool.GetInt32(67376));
						// Both checks must pass: the animal reaching the spot and the character
						// pathing to the job. Otherwise Clear releases the job before the next
						// pasture.
						if (animal.CanReach(pastureAnimalJob.Position, A.ConstantPool.GetInt32(67380) != 0) && pastureAnimalJob.PathTo(character))
						{
							return pastureAnimalJob;
						}
						pastureAnimalJob.Clear();
					}
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Uses the same ordering, but the job targets the animal's current position and only the
	/// character's path is checked.
	/// </summary>
	public FarmAnimalJob FindFarmableAnimalJob(Character character)
	{
		System.Linq.IOrderedEnumerable<Pasture> orderedPastures = System.Linq.Enumerable.ThenBy<Pasture, float>(System.Linq.Enumerable.OrderBy<Pasture, int>(this.mPastures, new System.Func<Pasture, int>(delegate(Pasture pasture)
		{
			return pasture.Priority;
		})), new System.Func<Pasture, float>(delegate(Pasture pasture)
		{
			return Map.DistanceSquaredWithBias(pasture.CenterPosition(), character.Position);
		}));
		foreach (Pasture pasture in orderedPastures)
		{
			if (!pasture.Suspended)
			{
				Character animal = pasture.FindFarmableAnimal();
				if (animal != null)
				{
					FarmAnimalJob farmAnimalJob = new FarmAnimalJob(animal.Position, animal, A.ConstantPool.GetSingle(67384), A.ConstantPool.GetInt32(67388));
					if (farmAnimalJob.PathTo(character))
					{
						return farmAnimalJob;
					}
					farmAnimalJob.Clear();
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Returns the first pooled flag as soon as any pasture can fit the character; an empty list or
	/// no fit gives the second.
	/// </summary>
	public bool CanBePastured(Character character)
	{
		foreach (Pasture pasture in this.mPastures)
		{
			if (pasture.CanFitAnimal(character))
			{
				return A.ConstantPool.GetInt32(67392) != 0;
			}
		}
		return A.ConstantPool.GetInt32(67396) != 0;
	}
	/// <summary>
	/// Uses the same ordering. The trough receives the job through SetCurrentJob only after the
	/// path succeeds, so a cleared candidate is never attached.
	/// </summary>
	public FillTroughJob FindFillTroughJob(Character character)
	{
		System.Linq.IOrderedEnumerable<Pasture> orderedPastures = System.Linq.Enumerable.ThenBy<Pasture, float>(System.Linq.Enumerable.OrderBy<Pasture, int>(this.mPastures, new System.Func<Pasture, int>(delegate(Pasture pasture)
		{
			return pasture.Priority;
		})), new System.Func<Pasture, float>(delegate(Pasture pasture)
		{
			return Map.DistanceSquaredWithBias(pasture.CenterPosition(), character.Position);
		}));
		foreach (Pasture pasture in orderedPastures)
		{
			if (!pasture.Suspended)
			{
				Trough trough = pasture.FindTroughToFill();
				if (trough != null)
				{
					FillTroughJob fillTroughJob = new FillTroughJob(trough.Position);
					fillTroughJob.RequiredComponents.Add(new JobComponent(trough.FoodItemID, trough.FoodMaterial));
					if (fillTroughJob.PathTo(character))
					{
						trough.SetCurrentJob(fillTroughJob);
						return fillTroughJob;
					}
					fillTroughJob.Clear();
				}
			}
		}
		return null;
	}
}
}
