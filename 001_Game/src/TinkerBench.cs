/*
 * A workshop that holds at most one tinker job at a time, placed at the bench's craft position,
 * and hands that job to characters until research is finished. The bench adds itself to the
 * blueprint manager's bench list on spawn and after loading. On deletion it removes itself from
 * that list and removes its job.
 */
#region Using Directives

using System.Collections.Generic;
using System.IO;

#endregion

namespace Game
{
  public sealed class TinkerBench : Workshop
  {
    private TinkerJob mTinkerJob;

    public TinkerBench(Microsoft.Xna.Framework.Vector3 pos, List<Item> components)
      : base(pos, GnomanEmpire.Instance.GameDefs.WorkshopSettings.TinkerBenchID, components)
    {
      this.mTinkerJob = null;
    }

    public TinkerBench(BinaryReader reader, GameEntityManager entMan)
      : base(reader, entMan)
    {
    }

    public TinkerJob TinkerJob
    {
      get
      {
        return this.mTinkerJob;
      }
    }

    public override void OnSerializationComplete()
    {
      base.OnSerializationComplete();
      // The job is not saved with the bench; after loading it is recovered from the proposed job
      // on the craft cell, if that job is a tinker job.
      this.mTinkerJob = GnomanEmpire.Instance.Map.GetCell(this.CraftPos()).ProposedJob as TinkerJob;
      GnomanEmpire.Instance.Fortress.BlueprintManager.TinkerBenches.Add(this);
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
    }

    public override int TypeID()
    {
      return A.ConstantPool.GetInt32(80548);
    }

    public override void OnSpawn()
    {
      base.OnSpawn();
      this.CreateJob();
      GnomanEmpire.Instance.Fortress.BlueprintManager.TinkerBenches.Add(this);
    }

    public override void OnDelete()
    {
      base.OnDelete();
      if (this.mTinkerJob != null)
        this.mTinkerJob.RemoveJob();
      GnomanEmpire.Instance.Fortress.BlueprintManager.TinkerBenches.Remove(this);
    }

    public override void ShowBuildMenu()
    {
      GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new Game.GUI.TinkerBenchUI(GnomanEmpire.Instance.GuiManager.Manager, this), A.ConstantPool.GetInt32(80552) != 0);
    }

    protected override Microsoft.Xna.Framework.Color FloorColor()
    {
      if (this.mTinkerJob != null && this.mTinkerJob.Claimed)
        return new Microsoft.Xna.Framework.Color(A.ConstantPool.GetSingle(80556), A.ConstantPool.GetSingle(80560), A.ConstantPool.GetSingle(80564), A.ConstantPool.GetSingle(80568));
      return new Microsoft.Xna.Framework.Color(A.ConstantPool.GetSingle(80572), A.ConstantPool.GetSingle(80576), A.ConstantPool.GetSingle(80580), A.ConstantPool.GetSingle(80584));
    }

    public override Job GetJob(Character character)
    {
      // No job is offered while the bench is suspended or once all research is done. A claimed job
      // yields null rather than a second job, and a missing job is created on demand.
      if (this.Suspended || GnomanEmpire.Instance.Fortress.BlueprintManager.FinishedResearching())
        return null;
      if (this.mTinkerJob != null)
      {
        if (!this.mTinkerJob.Claimed)
          return this.mTinkerJob;
        return null;
      }
      this.CreateJob();
      return this.mTinkerJob;
    }

    public void JobComplete(TinkerJob job)
    {
      // Completion of any job other than the current one is ignored, so a stale job cannot clear
      // the bench's current one.
      if (this.mTinkerJob != job)
        return;
      this.mTinkerJob = null;
    }

    protected override void RemoveJob()
    {
      base.RemoveJob();
      if (this.mTinkerJob == null)
        return;
      this.mTinkerJob.RemoveJob();
      this.mTinkerJob = null;
    }

    private void CreateJob()
    {
      // The workshop definition's craft position supplies the X and Y offset from the bench, and a
      // fixed value supplies Z.
      this.mTinkerJob = new TinkerJob(this.Position + new Microsoft.Xna.Framework.Vector3(GnomanEmpire.Instance.GameDefs.WorkshopDef(this.WorkshopID).CraftPosition, A.ConstantPool.GetSingle(80588)), new TinkerJobData(this.ID));
    }
  }
}
