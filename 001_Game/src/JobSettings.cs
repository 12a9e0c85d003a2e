/*
 * Holds job definitions keyed by job type and answers lookups for a job's setting or skill ID. The
 * definitions come from a content asset or a parsed XML file. ReadDefsVanilla or ReadDefsMod must
 * run before AddDefsMod or either lookup, because only those two build the dictionary the others
 * read. A later read replaces the dictionary and defaults wholesale. AddDefsMod only appends
 * construction IDs to job types that are already loaded.
 */
namespace Game
{
    using GameLibrary;
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;

    public sealed class JobSettings
    {
        /// <summary>
        /// Fallback sprite list, copied into every job whose own Sprites is null when definitions
        /// are read.
        /// </summary>
        private SpriteDesc[] defaultJobSprite;
        private string defaultJobSkillID;
        private string heightIndicatorSpriteID;
        private Color heightIndicatorColor;
        /// <summary>
        /// Null until ReadGameSettings runs, so lookups before a read would fail.
        /// </summary>
        private Dictionary<JobType, JobSetting> assignedDict;

        public JobSettings()
        {
        }

        public SpriteDesc[] DefaultJobSprite =>
            this.defaultJobSprite;

        public string DefaultJobSkillID =>
            this.defaultJobSkillID;

        public string HeightIndicatorSpriteID =>
            this.heightIndicatorSpriteID;

        public Color HeightIndicatorColor =>
            this.heightIndicatorColor;

        public void ReadDefsVanilla(string path)
        {
            GameLibrary.JobSettings gameSettings = GnomanEmpire.Instance.Content.Load<GameLibrary.JobSettings>(path);
            this.ReadGameSettings(gameSettings);
        }

        public void ReadDefsMod(string path)
        {
            GameLibrary.JobSettings gameSettings = GameLibrary.JobSettings.ParseXML(path);
            this.ReadGameSettings(gameSettings);
        }

        /// <summary>
        /// Does nothing when the file is missing, so an optional mod file can simply be absent.
        /// </summary>
        public void AddDefsMod(string path)
        {
            if (File.Exists(path))
            {
                GameLibrary.JobSettings settings = GameLibrary.JobSettings.ParseXML(path);
                this.AddGameSettings(settings);
            }
        }

        private void ReadGameSettings(GameLibrary.JobSettings gameSettings)
        {
            this.defaultJobSprite = gameSettings.DefaultSprite;
            this.defaultJobSkillID = gameSettings.DefaultJobSkillID;
            this.heightIndicatorSpriteID = gameSettings.HeightIndicatorSpriteID;
            // Each vector component is truncated to an int channel, so (255.9, 0.5, 0, 255)
            // becomes (255, 0, 0, 255).
            this.heightIndicatorColor = new Color((int) gameSettings.HeightIndicatorColor.X, (int) gameSettings.HeightIndicatorColor.Y, (int) gameSettings.HeightIndicatorColor.Z, (int) gameSettings.HeightIndicatorColor.W);
            this.assignedDict = new Dictionary<JobType, JobSetting>();
            foreach (JobSetting setting in gameSettings.Jobs)
            {
                // Filling null sprites here hands callers of GetJobSetting the default list
                // instead of null, unless the default is itself null.
                if (setting.Sprites == null)
                {
                    setting.Sprites = this.defaultJobSprite;
                }
                // Dictionary.Add throws ArgumentException if one file lists the same job type
                // twice.
                this.assignedDict.Add(setting.Type, setting);
            }
        }

        private void AddGameSettings(GameLibrary.JobSettings settings)
        {
            foreach (JobSetting setting in settings.Jobs)
            {
                JobSetting loadedSetting;
                // Job types absent from the base definitions are ignored, so a mod file cannot
                // introduce new job types this way.
                if (this.assignedDict.TryGetValue(setting.Type, out loadedSetting))
                {
                    // Mutates the stored JobSetting in place, so each call appends again and
                    // duplicate IDs accumulate.
                    loadedSetting.ConstructionIDs.AddRange(setting.ConstructionIDs);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown job type, so callers must check the result.
        /// </summary>
        public JobSetting GetJobSetting(JobType jobType)
        {
            JobSetting setting;
            if (this.assignedDict.TryGetValue(jobType, out setting))
            {
                return setting;
            }
            return null;
        }

        /// <summary>
        /// Unlike GetJobSetting, an unknown job type falls back to the default skill ID rather than
        /// null.
        /// </summary>
        public string GetJobSkillID(JobType jobType)
        {
            JobSetting setting;
            if (this.assignedDict.TryGetValue(jobType, out setting))
            {
                return setting.SkillID;
            }
            return this.defaultJobSkillID;
        }
    }
}
