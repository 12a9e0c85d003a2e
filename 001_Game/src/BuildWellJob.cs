/*
 * Builds a well from a BuildConstructionJobData that carries the construction ID. While the job is
 * pending, it draws a tinted preview of that construction's sprites. On completion it spawns a
 * Well in the cell, but only if the cell is still air. Completion removes each claimed component
 * from whatever cell it lies in and from the fortress, then passes a copy of the list to the Well
 * and raises the worker's attributes and skills.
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
	/// Creates a Build Well Job instance with options set. 
    /// This is a patch for a construct added after launch to support save file backwards compatibility
    /// </summary>
    public sealed class BuildWellJob : Job
    {
        /// <summary>
        /// Work time here is a fixed 1f, not a value looked up from a job definition.
        /// </summary>
        public BuildWellJob(Microsoft.Xna.Framework.Vector3 position, BuildConstructionJobData data)
            : base(JobType.BuildWell, position, false, 1f, 0, data, false)
        {
            mAttributeUsed = CharacterAttributeType.Count;
            mAdjacentComponents = false;
        }

        public BuildWellJob(BinaryReader reader)
            : base(reader)
        {
            // Saves older than the well construction ID version store no construction data, so a
            // default ConstructionID with FrontLeft orientation is used and no further bytes are
            // read.
            if (GnomanEmpire.Instance.LoadingSaveVersion < AttributeDef.WellAndStoneWellConstructionIDSaveVersion)
            {
                mData = new BuildConstructionJobData(new ConstructionID().ToString(), CameraOrientation.FrontLeft);
            }
            else
            {
                mData = new BuildConstructionJobData(reader);
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            mData.Serialize(writer);
        }

        public override void Complete(Character character)
        {
            base.Complete(character);

            Map map = GnomanEmpire.Instance.Map;
            MapCell cell = map.GetCell(this.Position);
            // Check that the cell is clear
            if (!cell.IsAir())
            {
                // Anything other than air cancels the spawn, and base.Complete has already run by
                // this point.
                return;
            }

            if (AreComponentsGathered() == true)
            {
                Fortress fortress = GnomanEmpire.Instance.Fortress;
                foreach (Item component in this.ClaimedComponents)
                {
                    // Each component is removed from its own cell, which need not be the well's
                    // cell, unlike door and workshop completion.
                    component.Cell().RemoveObject(component);
                    fortress.RemoveItem(component);
                }

                List<Item> components = new List<Item>(this.ClaimedComponents);

                // The well is given the construction ID from the job data, so old saves that fell
                // back to the default ID spawn that default construction.
                GnomanEmpire.Instance.EntityManager.SpawnEntity(new Game.Well(this.Position, JobData.ConstructionID, components));

                character.IncreaseAttribute(CharacterAttributeType.Nimbleness, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);
                character.IncreaseAttribute(CharacterAttributeType.Curiosity, JobConstants.JOB_ATTRIBUTE_INCREASE * mDifficulty);

                IncreaseSkills(character);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Vector3 position)
        {
            Camera camera = GnomanEmpire.Instance.Camera;
            GameEntityManager mgr = GnomanEmpire.Instance.EntityManager;
            Vector2 screenLocation = camera.MapIndexToScreenCoords(position);
            // Green at half alpha once the job is claimed, red at half alpha while it is
            // unclaimed.
            Color tint = this.Claimed == true ? new Color(0, 255, 0, 127) : new Color(255, 0, 0, 127);

            GameDefs defs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef def = defs.ConstructionDef(this.JobData.ConstructionID);
            // Every sprite of the construction is drawn at the same screen point in definition
            // order, layering them into one preview.
            foreach (SpriteDesc desc in def.SpriteIDs)
            {
                mgr.DrawObjectIsoTile(spriteBatch, defs.SpriteDef(desc.SpriteID), screenLocation, tint);
            }
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this), false);
        }

        private BuildConstructionJobData JobData
        {
            get
            {
                return this.Data as BuildConstructionJobData;
            }
        }
    }
}
