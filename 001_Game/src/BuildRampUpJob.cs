/*
 * Job that builds a ramp-up construction described by BuildConstructionJobData. It adds only that
 * data to the base job's saved state, and supplies its own build window and display names.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using GameLibrary;
using Game.GUI;

namespace Game
{
   public sealed class BuildRampUpJob : Job
   {
      public BuildRampUpJob(Vector3 position, BuildConstructionJobData data)
         :base(JobType.BuildRampUp, position, true, 20f, 0, data)
      {
         mAttributeUsed = CharacterAttributeType.Fitness;
      }

      public BuildRampUpJob(BinaryReader reader)
         :base(reader)
      {
         // The data must be read after the base state, matching Serialize, which writes it after
         // the base fields.
         mData = new BuildConstructionJobData(reader);
      }

      public override void Serialize(BinaryWriter writer)
      {
         base.Serialize(writer);

         mData.Serialize(writer);
      }

      public override void ShowUI()
      {
         ViewBuildJobUI gui = new ViewBuildJobUI(GnomanEmpire.Instance.GuiManager.Manager, this);
         GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(gui, true);
      }

      public override string JobName()
      {
         BuildConstructionJobData jobData = GetConstructionJobData();

         // Without construction data, both names fall back to fixed text; otherwise they include
         // the group name of the construction ID.
         if (jobData == null == true)
         {
            return "BuildRampUp JobData";
         }

         return string.Format("Build Stairs Down : {0}", Construction.GroupName(jobData.ConstructionID));
      }

      public override string JobActionName()
      {
         var jobData = GetConstructionJobData();

         if (jobData == null == true)
         {
            return "Building RampUp "+" JobData";
         }

         return string.Format("Building Downward Stairs : {0}", Construction.GroupName(jobData.ConstructionID));
      }

      BuildConstructionJobData GetConstructionJobData()
      {
         return (mData as BuildConstructionJobData);
      }
   }
}
