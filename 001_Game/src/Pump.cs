/*
 * Moves liquid from the cell above the pump into the pump's own cell, scaled by frame time.
 * OnSpawn places the pump in its cell's floor and the wall of the cell above, adds a navigation
 * tile, registers it with the fortress, connects it and then calls OnSystemUpdate, which puts it
 * on or takes it off the entity update list depending on whether its mechanism system is active.
 * OnDelete reverses these steps and also stops the sound. Update plays the animation and running
 * sound only while the system is active, but calls UpdateWater on every update. The sound event is
 * not saved and is rebuilt after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GameLibrary;

namespace Game
{
	public sealed class Pump : Mechanism
	{
		#region Fields

		#region Sound Effects
		protected SFXEvent mSFX = null;

		#endregion

		#endregion
		#region Constructors

		public Pump(Vector3 position, string mechanismID, List<Item> components)
			: base(position, mechanismID, components)
		{
			// The reader constructor creates no sound, so OnSerializationComplete recreates it;
			// Update and OnDelete use mSFX without a null check.
			mSFX = new SFXEvent("PumpRunning", Position);
		}

		public Pump(System.IO.BinaryReader reader, GameEntityManager entMan)
			: base(reader, entMan)
		{
		}

		public override void OnSerializationComplete()
		{
			base.OnSerializationComplete();
			mSFX = new SFXEvent("PumpRunning", Position);
		}

		public override void Serialize(System.IO.BinaryWriter writer)
		{
			base.Serialize(writer);
		}

		#endregion
		#region Accessors

		public override int TypeID()
		{
			return (int)GameEntityType.Pump;
		}

		#endregion

		public override void OnSpawn()
		{
			// This registration can be undone by OnSystemUpdate at the end of OnSpawn when the
			// system is inactive.
			if (mAnimation != null)
				GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);

			var map = GnomanEmpire.Instance.Map;
			var cell = map.GetCell(Position);
			cell.SetInFloor(this);

			map.NavGraph.AddTile(Position);
			// The cell one level up holds the pump's wall part; the casts truncate the position to
			// whole cell coordinates.
			var wallPosition = new Vector3((int)Position.X, (int)Position.Y, (int)Position.Z + 1);
			var wallCell = map.GetCell(wallPosition);
			wallCell.SetInWall(this);

			GnomanEmpire.Instance.Fortress.TrackConstruction(this);

			if (mEngaged || mAcceptingNewConnections)
				MakeConnections();

			OnSystemUpdate();
		}

		public override void OnDelete()
		{
			var map = GnomanEmpire.Instance.Map;
			var cell = map.GetCell(Position);
			cell.SetInFloor(null);
			map.NavGraph.RemoveTile(Position);
			var wallPosition = new Vector3((int)Position.X, (int)Position.Y, (int)Position.Z + 1);
			var wallCell = map.GetCell(wallPosition);
			wallCell.SetInWall(null);

			GnomanEmpire.Instance.Fortress.StopTrackingConstruction(this);

			BreakConnections();

			if (mMechanismJob != null)
				mMechanismJob.RemoveJob();

			mSFX.Stop();
		}

		#region Update and Draw

		public override void Update(float dt)
		{
			if (mAnimation != null)
			{
				if (System != null)
				{
					if (System.IsActive)
						mAnimation.Update(dt);
				}
			}

			UpdateWater(dt);

			if (System != null && System.IsActive)
			{
				mSFX.Update();
				mSFX.Paused = GnomanEmpire.Instance.World.Paused.Value;
			}
			else
			{
				// With no active system the sound stays paused instead of following the world
				// pause state.
				mSFX.Paused = true;
			}

		}

		public override void Draw(SpriteBatch spriteBatch, Vector3 position)
		{
			var entityMan = GnomanEmpire.Instance.EntityManager;
			var map = GnomanEmpire.Instance.Map;
			var gameDefs = GnomanEmpire.Instance.GameDefs;
			var lightLevel = map.GetCell(position).LightLevel;

			var materialColor = GameEntity.Darken(GameLibrary.SpriteDef.NoTintColor, lightLevel);
			var screenPosition = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);

			var constructionDef = gameDefs.ConstructionDef(ConstructionID);
			var spriteDescs = mConstructionDef.SpriteIDs;

			// When drawn at a level above the pump's own Z, the animation's current tiles replace
			// the static sprite list.
			if (position.Z > Position.Z)
			{
				if (mAnimation != null)
					spriteDescs = mAnimation.TileDescs();
			}

			foreach (var spriteDesc in spriteDescs)
			{
				var spriteID = spriteDesc.GetSpriteID(MaterialID);
				// Each sprite's material index is mapped to a component to choose its colour;
				// index 0 instead uses the untinted colour darkened by the cell's light.
				var materialID = mComponents[constructionDef.ComponentIndex(spriteDesc.MaterialIndex)].MaterialID;
				var spriteColor = gameDefs.MaterialDef(materialID).ConvertColor(lightLevel);
				entityMan.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), screenPosition, spriteDesc.MaterialIndex == 0 ? materialColor : spriteColor);
			}
		}


		public override void OnSystemUpdate()
		{
			if (MechanismSystemActive())
			{
				GnomanEmpire.Instance.EntityManager.AddToUpdateList(this);
			}
			else
			{
				GnomanEmpire.Instance.EntityManager.RemoveFromUpdateList(this);
			}
		}

		protected override bool MakeConnection(Mechanism mechanism)
		{
			if (!base.MakeConnection(mechanism))
			{
				// Fallback when the base check refuses: the offset from the other mechanism to
				// this pump, plus one level, must be among that mechanism's connection cells; e.g.
				// pump (5,5,3) and mechanism (5,4,4) give (0,1,0).
				var offset = Position - mechanism.Position + Vector3.UnitZ;
				if (mechanism.ConnectionCells().Contains(offset))
				{
					ForceConnection(mechanism);
					return true;
				}

				return false;
			}

			return true;
		}

		#endregion
		#region Helper Functions
		bool MechanismSystemActive()
		{
			if (System == null)
				return false;

			return System.IsActive;
		}

		void UpdateWater(float dt)
		{
			var map = GnomanEmpire.Instance.Map;
			var cell = map.GetCell(Position);
			var cellAbove = map.GetCell(Position + Vector3.UnitZ);

			// Nothing is pumped unless the pump's own cell is walkable.
			if (!map.IsWalkable(Position))
				return;

			// No liquid to pump?
			if (cellAbove.Liquid == null)
				return;

			// Example: a rate of 2 per second with dt 0.5 moves 1 unit this update.
			var pumpAmount = GameConfigUtils.DefaultPumpAmountPerSecond * dt;

			cellAbove.Liquid.RemoveAmount(pumpAmount);

			if (cell.Liquid != null)
			{
				cell.Liquid.AddAmount(pumpAmount);
			}
			else
			{
				// With no liquid in the pump's cell, a new liquid entity is spawned with the
				// source's material and a direction of -UnitZ.
				var liquid = new Liquid(Position, cellAbove.Liquid.MaterialID, pumpAmount, -Vector3.UnitZ, false, false);
				GnomanEmpire.Instance.EntityManager.SpawnEntityImmediate(liquid);
			}

		}

		#endregion
	}
}
