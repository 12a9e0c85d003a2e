/*
 * Represents a character of the zombie entity type that adds nothing to the base character's
 * state, so its loading, saving and post-load steps pass straight through to the base. It differs
 * from the base only in its type ID and in prefixing uniquely named zombies with "Animated".
 * SpawnedFromCorpse copies the source character's history, missing body sections and decorations,
 * so the zombie matches the character it was made from.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GameLibrary;

namespace Game
{
    public sealed class Zombie : Character
    {
        #region Constructors
        public Zombie(Vector3 position, string raceID, uint factionID)
            : base(position, raceID, factionID)
        {}

        public Zombie(Vector3 position, RaceClassDef raceClassDef, uint factionID)
            : base(position, raceClassDef, factionID)
        {

        }

        public Zombie(BinaryReader reader, GameEntityManager entMan)
            : base(reader, entMan)
        {

        }
        #endregion

        #region Interface Implementations

        #region Entity
        public override void OnSerializationComplete()
        {
            base.OnSerializationComplete();
        }
        #endregion

        #region ISaveable Implementation
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
        #endregion

        #region GameEntity Implementation
        public override int TypeID()
        {
            return (int)GameEntityType.Zombie;
        }
        #endregion

        #region Object
        public override string Name()
        {
            // Characters without a unique name keep the base name unchanged.
            if (HasUniqueName())
            {
                return string.Format("Animated {0}", base.Name());
            }
            return base.Name();
        }
        #endregion

        #endregion

        public void SpawnedFromCorpse(Character character)
        {
            History.CopyHistory(character.History);
            Body.MatchMissingSections(character.Body);
            Body.MatchDecorations(character.Body);
        }
    }
}
