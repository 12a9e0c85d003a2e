/*
 * Turns a door build order into a placed door entity. The job is created with a position and
 * construction ID, and written and read back through the binary writer and reader. On completion
 * it checks the target cell before using up the gathered components. A door needs a floor, no wall
 * in its own cell and a wall on at least one of the four horizontal neighbours. Only then are the
 * claimed items taken off the map and out of the fortress, handed to a new Door, and the worker's
 * attributes and skills raised.
 */
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameLibrary;
using Game.GUI;

namespace Game
{
	/// <summary>
	/// Creates a Build Door Job instance with options set.
    /// </summary>
    public sealed class BuildDoorJob : Job
    {
        /// <summary>
        /// Construction ID given to the spawned Door; it is written after the base job data, so
        /// loading must read it back in that same position.
        /// </summary>
        string mDoorConstructionID;

        public BuildDoorJob(Vector3 position, string constructionID)
            : base(JobType.BuildDoor, position, false, GnomanEmpire.Instance.GameDefs.JobDef(JobType.BuildDoor).Time, 0)
        {
			mAttributeUsed = CharacterAttributeType.Count;

            mDoorConstructionID = constructionID;
        }

        public BuildDoorJob(BinaryReader reader)
            : base(reader)
        {
            // Saves older than the door construction ID version hold no ID after the base data, so
            // the ID is taken from the first required component's item ID and no further bytes are
            // read.
            if (GnomanEmpire.Instance.LoadingSaveVersion < AttributeDef.DoorConstructionIDSaveVersion)
            {
                mDoorConstructionID = this.mRequiredComponents[0].ItemID;
            }
            else
            {
                mDoorConstructionID = reader.ReadString();
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(mDoorConstructionID);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(this.Position);

            // don't try and put a door on a wall
            if (cell.HasWall())
                return;

            if (cell.HasFloor() == true)
            {
                if (AreComponentsGathered() == true)
                {
                    Map gameMap = GnomanEmpire.Instance.Map;
                    int pos = (int)this.Position.X;
                    int order = (int)this.Position.Y;
                    int height = (int)this.Position.Z;
                    // X is used as the column and Y as the row, and cells are looked up with Z
                    // first; a null neighbour counts as having no wall.
                    MapCell eWallCell = gameMap.GetCell(height, order, pos - 1);
                    MapCell wWallCell = gameMap.GetCell(height, order, pos + 1);
                    MapCell sWallCell = gameMap.GetCell(height, order - 1, pos);
                    MapCell nWallCell = gameMap.GetCell(height, order + 1, pos);
                    // Placement is rejected only when none of the four neighbours has a wall, so a
                    // single wall on any side is enough.
                    if (((eWallCell == null || !eWallCell.HasWall()) && (wWallCell == null || !wWallCell.HasWall())))
                    {
                        if (((sWallCell == null || !sWallCell.HasWall()) && (nWallCell == null || !nWallCell.HasWall())))
                        {
                            // invalid door placement
                            return;
                        }
                    }

                    Fortress fortress = GnomanEmpire.Instance.Fortress;
                    // Each claimed component is removed from the door's own cell and from the
                    // fortress item list before the door takes them.
                    foreach (Item component in this.ClaimedComponents)
                    {
                        cell.RemoveObject(component);
                        fortress.RemoveItem(component);
                    }

                    // A new list is built from the claimed components, so the door holds its own
                    // list of the items.
                    List<Item> components = new List<Item>(this.ClaimedComponents);

                    GnomanEmpire.Instance.EntityManager.SpawnEntity(new Game.Door(this.Position, mDoorConstructionID, components));

                    // Both attribute gains scale with the job's difficulty, and skills are raised
                    // after them.
                    character.IncreaseAttribute(CharacterAttributeType.Nimbleness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                    character.IncreaseAttribute(CharacterAttributeType.Curiosity, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);

                    IncreaseSkills(character);
                }
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }
    }
}
