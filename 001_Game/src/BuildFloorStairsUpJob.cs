/*
 * Builds up-stairs in two stages through one inner job. If the target cell is air, the inner job
 * first lays a floor matching the stairs' construction, and once that finishes it is replaced by a
 * stairs-up job on the same cell. Most queries and actions are forwarded to the inner job, while
 * reachability and site checks use this job's own position with the inner job's adjacency rule.
 * Components are kept on both this job and the inner job, so a stage switch can copy them into the
 * new inner job. Saving writes the base state, then the construction data, then the inner job, and
 * loading reads them in that order.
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
   public sealed class BuildFloorStairsUpJob : Job
   {
      /// <summary>
      /// The current stage's job, either a floor job or a stairs-up job; SetJobs replaces it when
      /// the floor stage finishes, and it is saved and loaded through the job board.
      /// </summary>
      Job mJob;

      public BuildFloorStairsUpJob(Vector3 position, BuildConstructionJobData data)
         :base(JobType.BuildFloorStairsUp, position, true, 20f, 0, data)
      {
         mAttributeUsed = CharacterAttributeType.Fitness;
         mAdjacentComponents = true;
         // Choosing the first stage here means the inner job exists before AddComponents or any
         // forwarded call uses it.
         SetJobs();
      }

      public BuildFloorStairsUpJob(BinaryReader reader)
         :base(reader)
      {
         mData = new BuildConstructionJobData(reader);
         // The inner job is rebuilt in whichever stage it was saved, so a load during the floor
         // stage resumes the floor stage.
         mJob = JobBoard.CreateJob(reader);
      }

      public override bool Adjacent
      {
         get
         {
            return mJob.Adjacent;
         }
      }

      public override bool AdjacentComponents
      {
         get
         {
            return mJob.AdjacentComponents;
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         base.Serialize(writer);

         mData.Serialize(writer);
         JobBoard.SerializeJob(writer, mJob);
      }

      /// <summary>
      /// The stage is picked from the cell's current state: air gets a floor job and anything else
      /// gets a stairs-up job, so calling this again after the floor is built moves to the stairs
      /// stage. Each new inner job gets every component this job requires. If the cell is missing,
      /// nothing changes.
      /// </summary>
      void SetJobs()
      {
         Map map = GnomanEmpire.Instance.Map;
         MapCell cell = map.GetCell(mPosition);
         if (cell == null)
            return;

         if (cell.IsAir())
         {
            // The floor kind comes from the construction settings for this job's construction ID
            // and is always built with FrontLeft orientation.
            mJob = new BuildFloorJob(mPosition, new BuildConstructionJobData(GetMatchingFloor(), CameraOrientation.FrontLeft), true);
            foreach (var c in mRequiredComponents)
            {
               mJob.RequiredComponents.Add(c);
            }
         }
         else
         {
            mJob = new BuildStairsUpJob(mPosition, mData as BuildConstructionJobData, true);
            foreach (var c in mRequiredComponents)
            {
               mJob.RequiredComponents.Add(c);
            }

            // On the switch to stairs, the character already holding this job has its current job
            // cancelled through CancelJob(null).
            if (mClaimedBy != null)
            {
               mClaimedBy.CancelJob(null);
            }
         }
      }

      /// <summary>
      /// Components are added to both lists: the inner job's list serves the current stage, and
      /// this job's list is what SetJobs copies into the next stage.
      /// </summary>
      public void AddComponents(List<JobComponent> components)
      {
         foreach (var c in components)
         {
            mRequiredComponents.Add(c);
            mJob.RequiredComponents.Add(c);
         }
      }

      string GetMatchingFloor()
      {
         var data = mData as BuildConstructionJobData;
         var settings = GnomanEmpire.Instance.GameDefs.ConstructionSettings;
         return settings.GetMatchingFloor(data.ConstructionID);
      }

      public override void Claim(Character character)
      {
         // The claimant is kept here so SetJobs can cancel its work when the stage changes.
         mClaimedBy = character;
         mJob.Claim(character);
      }

      /// <summary>
      /// Finishing the floor stage completes it and starts the stairs stage, and reports not done
      /// to the caller.
      /// </summary>
      public override bool Progress(Character character, float dt)
      {
         if (mJob.Progress(character, dt))
         {
            // Only the floor stage chains on to another stage; when the stairs stage reports done,
            // true is returned as the whole job's completion.
            if (mJob.Type == JobType.BuildFloor)
            {
               mJob.Complete(character);
               SetJobs();
               return false;
            }
            return true;
         }
         return false;
      }

      public override void Complete(Character character)
      {
         base.Complete(character);
         mJob.Complete(character);
      }

      public override void Draw(SpriteBatch spriteBatch, Vector3 position)
      {
         mJob.Draw(spriteBatch, position);
         // During the stairs stage, the planned stairs are drawn over the inner job's drawing in a
         // half-alpha cyan tint.
         if (mJob.Type == JobType.BuildStairsUp)
         {
            DrawStairs(spriteBatch, position);
         }
      }

      void DrawStairs(SpriteBatch spriteBatch, Vector3 position)
      {
         var em = GnomanEmpire.Instance.EntityManager;
         Vector2 pos = GnomanEmpire.Instance.Camera.MapIndexToScreenCoords(position);
         Color color = new Color(200, 255, 255, 128);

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

      public override void Cancel()
      {
         base.Cancel();
         mJob.Cancel();
      }

      public override void Clear()
      {
         base.Clear();
         mJob.Clear();
      }

      public override Item NextComponent()
      {
         return mJob.NextComponent();
      }

      public override bool AreComponentsGathered()
      {
         return mJob.AreComponentsGathered();
      }

      public override void ClearClaimedComponents()
      {
         base.ClearClaimedComponents();
         mJob.ClearClaimedComponents();
      }

      /// <summary>
      /// Reachability and pathing use this job's position with the current stage's adjacency rule,
      /// so a character may work from a neighbouring cell when the stage allows it.
      /// </summary>
      public override bool CanReach(Character character)
      {
         return character.CanReach(Position, Adjacent);
      }

      public override bool PathTo(Character character)
      {
         return character.PathTo(Position, Adjacent);
      }

      public override bool AtSite(Vector3 position)
      {
         if (Adjacent == true)
            return Pathfinder.IsAdjacent(position, Position);

         return position == Position;
      }

      public override void ShowUI()
      {
         // The build window is opened for the inner job, so it shows the current stage's details.
         ViewBuildJobUI gui = new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, mJob);
         GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(gui, true);
      }

      public override string JobName()
      {
         return mJob.JobName();
      }

      public override string JobActionName()
      {
         return mJob.JobActionName();
      }

      BuildConstructionJobData GetConstructionJobData()
      {
         return (mData as BuildConstructionJobData);
      }
   }
}
