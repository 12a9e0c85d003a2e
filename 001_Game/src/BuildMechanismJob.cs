/*
 * Turns a queued mechanism placement into a built mechanism. The constructor reads the mechanism
 * and construction definitions to set how the builder works. Progress holds back work on
 * movement-blocking constructions until the target cell has been cleared of characters. Complete
 * consumes the claimed components and spawns the matching Mechanism subclass. The job's data is a
 * BuildMechanismJobData carrying the mechanism ID and orientation; it is written after the base
 * job state and read back in the same order. Draw shows the construction's sprites at the job
 * position, and ShowUI opens the build-job window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class BuildMechanismJob : Job
	{
		/// <summary>
		/// The definitions are reached through the BuildMechanismJobData property, which reads the
		/// data handed to the base constructor. So the mechanism ID must resolve to a MechanismDef
		/// whose ConstructionID resolves to a ConstructionDef.
		/// </summary>
		public BuildMechanismJob(Vector3 position, BuildMechanismJobData data) : base(JobType.BuildMechanism, position, false, 1, 3, data, true)
		{
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			MechanismDef mechanismDef = gameDefs.MechanismDef(this.BuildMechanismJobData.MechanismID);
			ConstructionDef constructionDef = gameDefs.ConstructionDef(mechanismDef.ConstructionID);
			this.mAdjacent = constructionDef.BuildAdjacent;
			// mAdjacentComponents is set here only when the target cell lacks a floor; otherwise
			// it keeps whatever the base constructor gave it.
			if (!GnomanEmpire.Instance.Map.GetCell(position).HasFloor())
			{
				this.mAdjacentComponents = true;
			}
			this.mAttributeUsed = CharacterAttributeType.Nimbleness;
		}
		/// <summary>
		/// The data record must be read right after the base state, mirroring the write order in
		/// Serialize.
		/// </summary>
		public BuildMechanismJob(BinaryReader reader) : base(reader)
		{
			this.mData = new BuildMechanismJobData(reader);
		}
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			this.mData.Serialize(writer);
		}
		public override bool Progress(Character character, float dt)
		{
			BuildMechanismJobData buildMechanismJobData = this.BuildMechanismJobData;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			MechanismDef mechanismDef = gameDefs.MechanismDef(buildMechanismJobData.MechanismID);
			ConstructionDef constructionDef = gameDefs.ConstructionDef(mechanismDef.ConstructionID);
			// Only constructions that block movement need the cell emptied first; all others
			// progress through the base logic at once.
			if (!constructionDef.Properties.HasFlag(ConstructionProperty.BlocksMovement))
			{
				return base.Progress(character, dt);
			}
			Map map = GnomanEmpire.Instance.Map;
			MapCell cell = map.GetCell(this.Position);
			// Each character on the target cell that is not already pathing is ordered to walk to
			// the builder's position.
			for (int i = 0; i < cell.Characters.Count; i++)
			{
				if (cell.Characters[i].Pathfinder.Pathing)
				{
					// Returning false without calling the base keeps the job alive but adds no
					// progress until the cell is clear.
					return false;
				}
				cell.Characters[i].MoveTo(character.Position, false);
			}
			return base.Progress(character, dt);
		}
		/// <summary>
		/// Base completion runs first. Then, only if the components are gathered, each one is
		/// removed from its cell and from fortress stock, and the new mechanism receives a copy of
		/// the list.
		/// </summary>
		public override void Complete(Character character)
		{
			base.Complete(character);
			MapCell cell = GnomanEmpire.Instance.Map.GetCell(this.Position);
			BuildMechanismJobData buildMechanismJobData = this.BuildMechanismJobData;
			if (buildMechanismJobData == null)
			{
				Console.WriteLine("FIX ME: BuildMechanismJob data was null");
				return;
			}
			if (this.AreComponentsGathered())
			{
				Fortress fortress = GnomanEmpire.Instance.Fortress;
				foreach (Item current in this.ClaimedComponents)
				{
					current.Cell().RemoveObject(current);
					fortress.RemoveItem(current);
				}
				GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
				// A new list is built from ClaimedComponents, so the mechanism does not share the
				// job's own collection.
				List<Item> list = new List<Item>(this.ClaimedComponents);
				MechanismDef mechanismDef = gameDefs.MechanismDef(buildMechanismJobData.MechanismID);
				MechanismSettings mechanismSettings = gameDefs.MechanismSettings;
				Mechanism mechanism = null;
				// The type tests run in a fixed order and the first match wins: switch, trap,
				// handcrank, steam engine, any def with Power above zero, mechanical wall, hatch,
				// pump, axle, and finally a plain Mechanism. For example, a steam engine ID whose
				// def has Power 5 still becomes a SteamEngine, because that test comes before the
				// Power check.
				if (mechanismSettings.IsSwitch(buildMechanismJobData.MechanismID))
				{
					mechanism = new ToggleSwitch(this.Position, buildMechanismJobData.MechanismID, list);
				}
				else
				{
					if (mechanismSettings.IsTrap(buildMechanismJobData.MechanismID))
					{
						mechanism = new Trap(this.Position, buildMechanismJobData.MechanismID, list);
					}
					else
					{
						if (mechanismSettings.IsHandcrank(buildMechanismJobData.MechanismID))
						{
							mechanism = new Handcrank(this.Position, buildMechanismJobData.MechanismID, list);
						}
						else
						{
							if (mechanismSettings.IsSteamEngine(buildMechanismJobData.MechanismID))
							{
								mechanism = new SteamEngine(this.Position, buildMechanismJobData.MechanismID, list);
							}
							else
							{
								if (mechanismDef.Power > 0)
								{
									mechanism = new Powersource(this.Position, buildMechanismJobData.MechanismID, list);
								}
								else
								{
									if (mechanismSettings.IsMechanicalWall(buildMechanismJobData.MechanismID))
									{
										mechanism = new FloodGate(this.Position, buildMechanismJobData.MechanismID, list);
									}
									else
									{
										if (mechanismSettings.IsHatch(buildMechanismJobData.MechanismID))
										{
											mechanism = new Hatch(this.Position, buildMechanismJobData.MechanismID, list);
										}
										else
										{
											if (mechanismSettings.IsPump(buildMechanismJobData.MechanismID))
											{
												mechanism = new Pump(this.Position, buildMechanismJobData.MechanismID, list);
											}
											else
											{
												if (mechanismSettings.IsAxle(buildMechanismJobData.MechanismID))
												{
													mechanism = new Axle(this.Position, buildMechanismJobData.MechanismID, list);
												}
												else
												{
													mechanism = new Mechanism(this.Position, buildMechanismJobData.MechanismID, list);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// Orientation is set before spawning, so the spawned entity carries the chosen
				// facing from the start.
				mechanism.Orientation = buildMechanismJobData.Orientation;
				GnomanEmpire.Instance.EntityManager.SpawnEntity(mechanism);
				// Nimbleness grows by the job's difficulty, matching the attribute chosen in the
				// constructor.
				character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 1 * this.mDifficulty);
				this.IncreaseSkills(character);
				ConstructionDef constructionDef = gameDefs.ConstructionDef(mechanismDef.ConstructionID);
				// Constructions that block movement or are built adjacent get their cell cleared
				// after the mechanism is spawned.
				if (constructionDef.Properties.HasFlag(ConstructionProperty.BlocksMovement) || constructionDef.BuildAdjacent)
				{
					if (character != null)
					{
						// Each pass handles Objects[0] and the loop ends once one object remains.
						// Objects whose position differs from the job's are removed outright,
						// while those at the job position are moved to the builder's position.
						while (cell.Objects.Count > 1)
						{
							if (this.Position != cell.Objects[0].Position)
							{
								cell.RemoveObject(cell.Objects[0]);
							}
							else
							{
								cell.Objects[0].MoveTo(character.Position, false);
							}
						}
						// Every character left on the cell is sent to the builder's position,
						// always taking the front of the list.
						while (cell.Characters.Count > 0)
						{
							cell.Characters[0].MoveTo(character.Position, false);
						}
					}
				}
			}
		}
		/// <summary>
		/// Unclaimed jobs draw with alpha 160, claimed ones fully opaque. Every sprite layer of the
		/// construction is drawn at the same screen point, with a rotation suffix appended for
		/// rotating constructions.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch, Vector3 position)
		{
			Camera camera = GnomanEmpire.Instance.Camera;
			GameEntityManager entityManager = GnomanEmpire.Instance.EntityManager;
			Vector2 pos = camera.MapIndexToScreenCoords(position);
			Color color = (!this.Claimed) ? new Color(255, 255, 255, 160) : new Color(255, 255, 255, 255);
			BuildMechanismJobData buildMechanismJobData = this.BuildMechanismJobData;
			GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
			MechanismDef mechanismDef = gameDefs.MechanismDef(buildMechanismJobData.MechanismID);
			ConstructionDef constructionDef = gameDefs.ConstructionDef(mechanismDef.ConstructionID);
			SpriteDesc[] spriteIDs = constructionDef.SpriteIDs;
			for (int i = 0; i < spriteIDs.Length; i++)
			{
				SpriteDesc spriteDesc = spriteIDs[i];
				string spriteID = spriteDesc.SpriteID;
				if (constructionDef.Rotates)
				{
					spriteID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(buildMechanismJobData.Orientation);
				}
				entityManager.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID), pos, color);
			}
		}
		public override void ShowUI()
		{
			InGameHUD hud = GnomanEmpire.Instance.GuiManager.HUD;
			hud.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), true);
		}
		/// <summary>
		/// Typed view of the base Data; it yields null if the stored data is of another type, which
		/// Complete checks for.
		/// </summary>
		private BuildMechanismJobData BuildMechanismJobData
		{
			get
			{
				return base.Data as BuildMechanismJobData;
			}
		}
	}
}
