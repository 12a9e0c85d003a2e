#region File Description
//-----------------------------------------------------------------------------
// BuildMechanismJobData.cs
//
// Jobs are items that can be tracked and assigned indepndent of
// their lcoation in the world.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.IO;
using GameLibrary;
#endregion

namespace Game
{
    /// <summary>
    /// Represents a BuildMechanismJobData object in the game
    /// </summary>
    public sealed class BuildMechanismJobData : JobData
    {
        private string mMechanismID;
        private CameraOrientation mOrientation;

        /// <summary>
        /// Instantiates a new instance of this type
        /// </summary>
        public BuildMechanismJobData(string mechanismID, CameraOrientation orientation = CameraOrientation.FrontLeft)
        {
            mMechanismID = mechanismID;
            mOrientation = orientation;
        }

        /// <summary>
        /// Deserializes a BuildJobData
        /// </summary>
        public BuildMechanismJobData(BinaryReader reader)
        {
            // Saves before version 24 stored the mechanism as an enum integer; it is converted to
            // its name so old saves load as strings.
            if (GnomanEmpire.Instance.LoadingSaveVersion < 24)
            {
                mMechanismID = ((MechanismID)reader.ReadInt32()).ToString();
            }
            else
            {
                mMechanismID = reader.ReadString();
            }
            // Orientation is always an integer after the ID, matching Serialize.
            mOrientation = (CameraOrientation)reader.ReadInt32();
        }

        /// <summary>
        /// Lazy accessor for the mechanism id string
        /// </summary>
        public string MechanismID
        {
            get { return mMechanismID; }
        }

        /// <summary>
        /// Lazy accessor for the orientation of the mechanism
        /// </summary>
        public CameraOrientation Orientation
        {
            get { return mOrientation; }
        }

        public override void Serialize(BinaryWriter writer)
        {
            // Always writes the string form, so new saves must be read with a version of 24 or
            // later.
            writer.Write(mMechanismID);
            writer.Write((int)mOrientation);
        }
    }
}
