/*
 * Job that puts scaffolding on its cell and, on completion, first clears the cell directly below.
 * Completion removes a natural wall or floor below and deconstructs a built floor below. It stops
 * without building if the cell below is missing or holds a built wall other than scaffolding.
 * Then, only when components are gathered, the claimed items are taken out of the map and the
 * fortress and handed to the new Scaffolding entity.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using GameLibrary;
using Game.GUI;

namespace Game
{
   public sealed class BuildScaffoldingJob : Job
   {
      public BuildScaffoldingJob(Vector3 position, BuildConstructionJobData data, bool setInCell = true)
         :base(JobType.BuildScaffolding, position, true, 10f, 0, data, setInCell)
      {
         mAttributeUsed = CharacterAttributeType.Nimbleness;
      }

      public BuildScaffoldingJob(BinaryReader reader)
         :base(reader)
      {
         mData = new BuildConstructionJobData(reader);
      }

      public override void Serialize(BinaryWriter writer)
      {
         base.Serialize(writer);

         mData.Serialize(writer);
      }

      public override void Complete(Character character)
      {
         // Clearing below happens before the component check, so it takes effect even when no
         // scaffolding is spawned.
         base.Complete(character);

         Map map = GnomanEmpire.Instance.Map;
         MapCell cell = map.GetCell(Position);
         GameEntityManager em = GnomanEmpire.Instance.EntityManager;

         // Z - 1 is the layer beneath; for a job at Z 5, the cell at Z 4 is cleared.
         Vector3 pos = new Vector3(Position.X, Position.Y, Position.Z - 1);
         MapCell below = GnomanEmpire.Instance.Map.GetCell(pos);

         if (below != null)
         {
            // remove below walls and floor
            if (below.HasWall() == true)
            {
               if (below.HasNaturalWall() == true)
               {
                  map.RemoveWall(pos);
               }
               else if (below.HasEmbeddedWall() == true)
               {
                  // A built wall below that is scaffolding stays in place and building continues;
                  // any other built wall ends completion here.
                  if ((below.EmbeddedWall is Scaffolding) == false)
                  {
                     return;
                  }
               }
            }
            
            if (below.HasNaturalFloor() == true)
            {       
               map.RemoveFloor(pos, true);
            }
            else if (below.HasEmbeddedFloor() == true)
            {
               if (below.EmbeddedFloor is Construction)
               {
                  // A built floor is deconstructed from the character's position, and both cells
                  // are told the floor is gone. Outside state is then spread from the character's
                  // position using the lower cell's Outside value.
                  var cons = (below.EmbeddedFloor as Construction);
                  cons.Deconstruct(character.Position, false);
                  below.OnFloorRemoved(below);
                  cell.OnFloorRemoved(below);
                  map.PropagateOutside(character.Position, below.Outside);
               }
            }
         }
         else
         {
            return;
         }

         if (AreComponentsGathered() == true)
         {
            var fortress = GnomanEmpire.Instance.Fortress;
            foreach (Item item in ClaimedComponents)
            {
               // Items are removed from each item's own cell, as the stairs job does.
               map.GetCell(item.Position).RemoveObject(item);
               fortress.RemoveItem(item);
            }

            // The list is copied, so the Scaffolding gets its own list of the claimed items.
            List<Item> components = new List<Item>(ClaimedComponents);

            Scaffolding s = new Scaffolding(Position, GetConstructionJobData().ConstructionID, components);
            s.Orientation = GetConstructionJobData().Orientation;
            em.SpawnEntityImmediate(s);
            // Gains scale with difficulty: at difficulty 2, Curiosity rises by 10 and Nimbleness
            // by 4.
            character.IncreaseAttribute(CharacterAttributeType.Curiosity, 5f * mDifficulty);
            character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 2f * mDifficulty);
            IncreaseSkills(character);
            // A grass or farm-plot floor in the job's cell is deleted under the new scaffolding.
            if (cell.EmbeddedFloor is Grass || cell.EmbeddedFloor is FarmPlot)
            {
               em.DeleteEntity(cell.EmbeddedFloor);
            }

            if (cell.HasRamp() == true)
            {
               // Only a ramp positioned at exactly this cell is deconstructed.
               if (cell.Ramp.Position == Position)
               {
                  cell.Ramp.Deconstruct();
               }
            }
         }
      }

      public override void Draw(SpriteBatch spriteBatch, Vector3 position)
      {
         Camera c = GnomanEmpire.Instance.Camera;
         GameEntityManager em = GnomanEmpire.Instance.EntityManager;
         Vector2 pos = c.MapIndexToScreenCoords(position);
         // Claimed jobs are tinted yellowish and unclaimed ones cyan, both at half alpha; sprites
         // are drawn without a rotation suffix.
         Color color = Claimed ? new Color(255, 255, 200, 128) : new Color(200, 255, 255, 128);

         GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
         ConstructionDef constructionDef = gameDefs.ConstructionDef(GetConstructionJobData().ConstructionID);
         SpriteDesc[] spriteIDs = constructionDef.SpriteIDs;
         for (int i = 0; i < spriteIDs.Length; ++i)
         {
            SpriteDesc spriteID = spriteIDs[i];
            em.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(spriteID.SpriteID), pos, color);
         }
      }

      public override void ShowUI()
      {
         ViewBuildJobUI gui = new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this);
         GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(gui, true);
      }

      BuildConstructionJobData GetConstructionJobData()
      {
         return (mData as BuildConstructionJobData);
      }
   }
}
