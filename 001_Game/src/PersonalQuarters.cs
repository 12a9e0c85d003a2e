/*
 * A room that may belong to one Character, keeping the owner, the room's furniture and the room
 * manager's claimed or unclaimed record in step. SetOwner updates all three, and loading,
 * furniture changes and Remove keep them consistent with it. The owner is saved as an entity ID
 * and looked up again on load.
 */
#region Using Statements
using System.Collections.Generic;
using System.IO;

using GUI = Game.GUI;
#endregion

namespace Game
{
	public sealed class PersonalQuarters : Room
    {
        #region Fields

        private Character mOwner;

        #endregion

        #region Constructors

        public PersonalQuarters(int level) : base(RoomType.PersonalQuarters, level)
        {
            mOwner = null;
        }

        public PersonalQuarters(BinaryReader reader, RoomManager roomManager) : base(reader)
        {
            // The saved ID is looked up and cast with as, so an entity that is not a Character
            // gives no owner; the room manager supplied during loading is passed so SetOwner does
            // not fetch the fortress's own.
            SetOwner(GnomanEmpire.Instance.EntityManager.Entity(reader.ReadUInt32()) as Character, roomManager);
        }
	
        #endregion

        #region Properties

        public Character Owner { get { return mOwner; } }

        public bool Owned { get { return mOwner != null; } }

        #endregion

        #region Game object methods

        public override void Serialize(BinaryWriter writer)
		{
			base.Serialize(writer);

            // Without an owner, the INVALID ID is written in its place.
            if (mOwner == null)
                writer.Write(GameEntity.INVALID);
            else
                writer.Write(mOwner.ID);
		}

        protected override bool ShouldDraw()
        {
            return mMouseHovered ||
                GnomanEmpire.Instance.Region.TileSelectionManager.NextJob == GameLibrary.JobType.CreatePersonalQuarters ||
                GnomanEmpire.Instance.Settings.ShowPersonalQuarters;
        }

        public override void Remove()
        {
            if (mOwner != null)
                mOwner.RemovePersonalQuarters(this);

            base.Remove();
        }

        #endregion

        #region Member management

        public override bool AddFurniture(Construction furniture)
        {
            // Furniture takes the room's current owner only if the base room accepted it.
            if (base.AddFurniture(furniture))
            {   furniture.SetOwner(mOwner);     return true;    }
            return false;
        }

        public override bool RemoveFurniture(Construction furniture)
        {
            if (base.RemoveFurniture(furniture))
            {   furniture.SetOwner(null);   return true;    }
            return false;
        }

        protected override string GenerateName()
        {
            if (mOwner != null)
                return string.Format("{0}'s Personal Quarters", mOwner.Name());
            else return "Personal Quarters";
        }

        public override void ShowUI()
        {
            GnomanEmpire.Instance.GuiManager.HUD.ShowWindow(new GUI.ViewPersonalQuartersUI(GnomanEmpire.Instance.GuiManager.Manager, this));
        }

        public void SetOwner(Character owner, RoomManager roomManager = null)
        {
            // The old owner is detached first, so reassigning the same character removes and then
            // re-adds the quarters rather than skipping.
            if (mOwner != null)
                mOwner.RemovePersonalQuarters(this);
            mOwner = owner;
            if (mOwner != null)
                owner.AddPersonalQuarters(this);

            foreach (Construction construction in mFurniture)
                construction.SetOwner(mOwner);

			if (roomManager == null) roomManager = GnomanEmpire.Instance.Fortress.RoomManager;
            // The claim is updated last, after the owner and the furniture agree.
            if (mOwner == null)
                roomManager.UnclaimPersonalQuarters(this);
            else
                roomManager.ClaimPersonalQuarters(this);
        }
        #endregion
    }
}
