/*
 * A job for turning a handcrank power source. It saves its PowersourceJobData after the base state
 * and replaces the base Progress logic.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameLibrary;
using Game.GUI;
namespace Game
{
	public sealed class TurnCrankJob : Job
	{
		public TurnCrankJob(Vector3 position, PowersourceJobData data) : base(JobType.TurnCrank, position, false, 1, 1, data, false)
		{
		}
		public TurnCrankJob(BinaryReader reader) : base(reader)
		{
			this.mData = new PowersourceJobData(reader);
		}
		public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);
			this.mData.Serialize(writer);
		}
		/// <summary>
		/// Elapsed time is added straight to the progression, skipping the base logic, and the
		/// method returns true. When dt is exactly zero, a fixed step of 0.016666 is added instead
		/// so that progress still advances.
		/// </summary>
		public override bool Progress(Character character, float dt)
		{
			this.mProgression += ((dt != 0f) ? dt : 0.016666f);
			return true;
		}
		private PowersourceJobData PowersourceJobData
		{
			get
			{
				return base.Data as PowersourceJobData;
			}
		}
	}
}
