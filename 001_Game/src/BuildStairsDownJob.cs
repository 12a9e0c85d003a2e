/*
 * Job that builds stairs leading down from the level above: the job sits on the lower cell, while
 * the Stairs entity is spawned one level up at Z + 1. Creating or loading the job registers it as
 * the proposed job of the cell above, and Clear removes that registration from both cells before
 * cancelling. Completion needs the lower cell to be air and the upper cell to have a floor and no
 * wall, and it spawns stairs only when components are gathered. When drawn on the upper level it
 * previews the stairs sprites; on its own level it draws as the base job does.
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
   public sealed class BuildStairsDownJob : Job
   {
      public BuildStairsDownJob(Vector3 position, BuildConstructionJobData data)
         :base(JobType.BuildStairsDown, position, true, 20f, 0, data)
      {
         mAdjacentComponents = true;
      	mAttributeUsed = CharacterAttributeType.Fitness;
         // GetCell here takes Z, Y, X in that order; for a job at X 3, Y 4, Z 7, it looks up Z 8,
         // Y 4, X 3.
         MapCell cell = GnomanEmpire.Instance.Map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X);
         // Any other job already proposed on the upper cell is removed, so only this one stays
         // proposed there.
         if (cell.ProposedJob != null)
            cell.ProposedJob.RemoveJob();
         cell.ProposedJob = this;
      }

      public BuildStairsDownJob(BinaryReader reader)
         :base(reader)
      {
         mData = new BuildConstructionJobData(reader);
         // Loading re-registers the job on the cell above without removing another proposed job
         // there; the data is read after the base state, as Serialize writes it.
         MapCell cell = GnomanEmpire.Instance.Map.GetCell((int)mPosition.Z + 1, (int)mPosition.Y, (int)mPosition.X);
         cell.ProposedJob = this;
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
         MapCell cell = map.GetCell(Position);
         // The spawn position truncates X, Y and Z to whole numbers and is one level up.
         Vector3 pos = new Vector3((int)Position.X, (int)Position.Y, (int)Position.Z + 1);
         MapCell above = map.GetCell(pos);

         // If these conditions fail, the base completion has still run, but nothing is built.
         if (cell.IsAir() == true && above != null)
         {
            if (above.HasWall() == false && above.HasFloor() == true)
            {   
               // The upper cell stops advertising this job before the stairs are placed.
               above.ProposedJob = null;
               BuildConstructionJobData data = GetConstructionJobData();
               if (data == null)
               {
                  System.Console.WriteLine("wtf");
               }
               GameEntityManager em = GnomanEmpire.Instance.EntityManager;
               if (AreComponentsGathered() == true)
               {
                  var fortress = GnomanEmpire.Instance.Fortress;
                  foreach (Item item in ClaimedComponents)
                  {
                     item.Cell().RemoveObject(item);
                     fortress.RemoveItem(item);
                  }

                  List<Item> components = new List<Item>(ClaimedComponents);

                  // Stairs go on the upper cell with the job's construction ID and orientation,
                  // and own a copy of the claimed items list.
                  Stairs s = new Stairs(pos, data.ConstructionID, components);
                  s.Orientation = GetConstructionJobData().Orientation;
                  em.SpawnEntityImmediate(s);
                  // Gains scale with difficulty: at difficulty 3, Curiosity rises by 15 and
                  // Nimbleness by 6.
                  character.IncreaseAttribute(CharacterAttributeType.Curiosity, 5f * mDifficulty);
                  character.IncreaseAttribute(CharacterAttributeType.Nimbleness, 2f * mDifficulty);
                  IncreaseSkills(character);
                  // Grass or a farm plot covering the upper floor is deleted, and a ramp
                  // positioned exactly at the spawn position is deconstructed.
                  if (above.EmbeddedFloor is Grass || above.EmbeddedFloor is FarmPlot)
                  {
                     em.DeleteEntity(above.EmbeddedFloor);
                  }
                  
                  if (above != null)
                  {
                     if (above.HasRamp() == true)
                     {
                        if (above.Ramp.Position == pos)
                        {
                           above.Ramp.Deconstruct();
                        }
                     }
                  }
               }
            }
         }
      }

      public override void Clear()
      {
         // Each of the two cells is cleared only if its proposed job is this one, so a job that
         // replaced it there is left alone.
         MapCell cell = GnomanEmpire.Instance.Map.GetCell(mPosition);
         if (cell.ProposedJob == this)
         {
            cell.ProposedJob = null;
         }
         cell = GnomanEmpire.Instance.Map.GetCell(new Vector3(mPosition.X, mPosition.Y, mPosition.Z + 1));
         if (cell.ProposedJob == this)
         {
            cell.ProposedJob = null;
         }

         Cancel();
      }

      public override void Draw(SpriteBatch spriteBatch, Vector3 position)
      {
         // Drawing at a Z above the job's own means drawing the upper cell, where the planned
         // stairs are previewed, with the camera's rotation suffix when the construction rotates.
         if (position.Z > mPosition.Z)
         {
            Camera c = GnomanEmpire.Instance.Camera;
            Color color = Claimed ? new Color(255,255,200,128) : new Color(200,255,255,128);
            Vector2 pos = c.MapIndexToScreenCoords(position);

            GameEntityManager em = GnomanEmpire.Instance.EntityManager;
            var data = GetConstructionJobData();
            GameDefs gameDefs = GnomanEmpire.Instance.GameDefs;
            ConstructionDef constructionDef = gameDefs.ConstructionDef(data.ConstructionID);
            SpriteDesc[] spriteIDs = constructionDef.SpriteIDs;
            for (int i = 0; i < spriteIDs.Length; ++i)
            {
               SpriteDesc spriteID = spriteIDs[i];
               string strID = spriteID.SpriteID;
               if (constructionDef.Rotates == true)
                  strID += GnomanEmpire.Instance.Camera.RotationSpriteSuffix(data.Orientation);
               em.DrawObjectIsoTile(spriteBatch, gameDefs.SpriteDef(strID), pos, color);
            }
         }
         else
         {
            base.Draw(spriteBatch, position);
         }
      }

      public override void ShowUI()
      {
         ViewBuildJobUI gui = new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this);
         GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(gui, true);
      }

      public override string JobName()
      {
         BuildConstructionJobData jobData = GetConstructionJobData();

         if (jobData == null == true)
         {
            return "BuildStairsDown JobData";
         }

         return string.Format("Build Stairs Down : {0}", Construction.GroupName(jobData.ConstructionID));
      }

      public override string JobActionName()
      {
         var jobData = GetConstructionJobData();

         if (jobData == null == true)
         {
            return "Building Stairs Down JobData";
         }


         return string.Format("Building Downward Stairs : {0}", Construction.GroupName(jobData.ConstructionID));
      }

      BuildConstructionJobData GetConstructionJobData()
      {
         return (mData as BuildConstructionJobData);
      }
   }
}
