/*
 * ToggleSwitch is a mechanism whose engaged state is changed by worker jobs. Engaging accepts new
 * connections and calls MakeConnections, and disengaging refuses them and calls BreakConnections.
 * A reversed flag swaps what Engage and Disengage do. ToggleJob and ToggleReverseJob each post a
 * job, or cancel the one already pending. Toggle and ToggleReversed clear that job reference and
 * apply the change.
 */
using Game.GUI;
using GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.IO;

namespace Game
{
	public sealed class ToggleSwitch : Mechanism
	{
		/// <summary>
		/// When true, Engage puts the switch into the disengaged state and Disengage puts it into
		/// the engaged state.
		/// </summary>
		private bool m_Reversed;

		public ToggleSwitch(Vector3 position, string mechanismID, List<Item> components)
			: base(position, mechanismID, components)
		{
			m_Reversed = false;
			// A new switch starts disengaged, so, as SetDisengaged leaves it, it takes no connections.
			mAcceptingNewConnections = false;
		}

		public ToggleSwitch(BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
			m_Reversed = reader.ReadBoolean();
		}

		public bool Reversed
		{
			get { return m_Reversed; }
		}

		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

			writer.Write(m_Reversed);
		}

		public override int TypeID()
		{
			return (int)GameEntityType.ToggleSwitch;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector3 position)
		{
			GameEntityManager entMan = GnomanEmpire.Instance.EntityManager;
			Map map = GnomanEmpire.Instance.Map;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;

			float lightLevel = Cell().LightLevel;

			Color color = gameDefs.MaterialDef(MaterialID).ConvertColor(lightLevel);
			Color shadowColor = Darken(SpriteDef.NoTintColor, lightLevel);

			Vector2 screenCoords = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(Position);

			Camera camera = GnomanEmpire.Instance.Camera;

			// Sprites come from the "Engaged" or "Disengaged" state set. Each sprite's material is
			// taken from MaterialAtIndex, a rotation suffix is added if the construction rotates,
			// and MaterialIndex 1 is drawn with the shadow colour.
			SpriteDesc[] sprites = mConstructionDef.StateSprites[mEngaged
				? "Engaged"
				: "Disengaged"];

			foreach (SpriteDesc desc in sprites)
			{
				string materialID = MaterialAtIndex(desc.MaterialIndex);
				string spriteID = desc.GetSpriteID(materialID);

				if (mConstructionDef.Rotates)
				{
					spriteID += camera.RotationSpriteSuffix(Orientation);
				}

				color = desc.MaterialIndex == 1 ? shadowColor : gameDefs.MaterialDef(materialID).ConvertColor(lightLevel);

				entMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), screenCoords, color);
			}
		}

		public override void ShowDetailsUI()
		{
			GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(
				new ViewToggleSwitchUI(
				GnomanEmpire.Instance.GuiManager.Manager, 
				this), 
				true);
		}

		/// <summary>
		/// Only one job is pending at a time in mMechanismJob. A second call removes it instead of
		/// adding another. ToggleReverseJob uses the same field, so either call also cancels a job
		/// posted by the other.
		/// </summary>
		public void ToggleJob()
		{
			if (mMechanismJob == null)
			{
				mMechanismJob = new FlipLeverJob(
					Position,
					new ToggleSwitchJobData(this));
				GnomanEmpire.Instance.Fortress.JobBoard.AddJob(mMechanismJob);
			}
			else
			{
				mMechanismJob.RemoveJob();
				mMechanismJob = null;
			}
		}

		public void ToggleReverseJob()
		{
			if (mMechanismJob == null)
			{
				mMechanismJob = new ReversePressurePlateJob(
					Position,
					new ToggleSwitchJobData(this));
				GnomanEmpire.Instance.Fortress.JobBoard.AddJob(mMechanismJob);
			}
			else
			{
				mMechanismJob.RemoveJob();
				mMechanismJob = null;
			}
		}

		public void Toggle()
		{
			// Clearing the job reference lets a new job be posted after this change.
			mMechanismJob = null;

			if (mEngaged)
			{
				Disengage();
			}
			else
			{
				Engage();
			}
		}

		public void ToggleReversed()
		{
			mMechanismJob = null;

			// Every call flips both m_Reversed and mEngaged. Example: not reversed and engaged
			// becomes reversed; mEngaged stays true, so Engage runs, which when reversed calls
			// SetDisengaged, leaving mEngaged false. From reversed and engaged: the flag clears,
			// mEngaged becomes false, and Disengage calls SetDisengaged.
			m_Reversed = Reversed == false;
			if (!m_Reversed)
			{
				mEngaged = mEngaged == false;
			}

			if (mEngaged)
			{
				Engage();
			}
			else
			{
				Disengage();
			}
		}

		public void Disengage()
		{
			if (m_Reversed)
			{
				SetEngaged();
			}
			else
			{
				SetDisengaged();
			}
		}

		public void Engage()
		{
			if (m_Reversed)
			{
				SetDisengaged();
			}
			else
			{
				SetEngaged();
			}
		}

		private void SetEngaged()
		{
			mEngaged = true;
			mAcceptingNewConnections = true;
			MakeConnections();
		}

		private void SetDisengaged()
		{
			mEngaged = false;
			mAcceptingNewConnections = false;
			BreakConnections();
		}
	}
}
