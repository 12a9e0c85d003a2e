/*
 * Holds the fields at the start of a save file and reads or writes them with BinaryReader and
 * BinaryWriter in one fixed order: version, faction name, day, last-played ticks, mod folder and
 * workshop item ID. The reading constructor uses the stored version to decide whether the last two
 * fields are present, and defaults them to an empty string and zero for older saves.
 */
using System.IO;

namespace Game.Common
{
    public sealed class GameSaveHeader
    {
        public uint SaveFileVersion;
        public string FactionName;
        public uint Day;
        public System.DateTime LastPlayed;
        public string ModFolder;
        public ulong WorkshopItemID;

        public GameSaveHeader()
        {
        }

        /// <summary>
        /// WorkshopItemID keeps its default of 0.
        /// </summary>
        public GameSaveHeader(uint version, string factionName, uint day, System.DateTime lastPlayed, string modFolder)
        {
            SaveFileVersion = version;
            FactionName = factionName;
            Day = day;
            LastPlayed = lastPlayed;
            ModFolder = modFolder;
        }

        public GameSaveHeader(BinaryReader reader)
        {
            SaveFileVersion = reader.ReadUInt32();
            FactionName = reader.ReadString();
            Day = reader.ReadUInt32();
            // Stored as DateTime.Ticks, so the moment round-trips but comes back with
            // DateTimeKind.Unspecified.
            LastPlayed = new System.DateTime(reader.ReadInt64());
            if (SaveFileVersion >= 30)
            {
                ModFolder = reader.ReadString();
            }
            else
            {
                ModFolder = "";
            }
            if (SaveFileVersion >= 63)
            {
                WorkshopItemID = reader.ReadUInt64();
            }
            else
            {
                WorkshopItemID = 0;
            }
        }

        /// <summary>
        /// Every serializer writes its newest format, so a save is stamped with the highest
        /// version any reader tests (AttackDef reads its damage scale from 0xC0D00019 on).
        /// </summary>
        public static uint CurrentVersion = 0xC0D00019;

        /// <summary>
        /// FactionName and ModFolder must be non-null here, since BinaryWriter.Write(string) throws
        /// on null, and the parameterless constructor leaves both null.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(SaveFileVersion);
            writer.Write(FactionName);
            writer.Write(Day);
            writer.Write(LastPlayed.Ticks);
            writer.Write(ModFolder);
            writer.Write(WorkshopItemID);
        }
    }
}
