/*
 * Records game notifications and combat messages, keeps them by in-game day, and writes them to
 * and reads them from a binary save stream. A CombatMessage carries a type and text, and its type
 * picks a display color and a label. A CombatReport holds the messages of one fight with the
 * characters who took part, and an ActiveCombatReport wraps a report for a fight that is still
 * going on, together with the characters still fighting. NotificationManager groups finished
 * reports by day, keeps the running fights in a list and moves a report to the day log once its
 * last combatant leaves. Each Serialize call writes the same fields, in the same order, that the
 * matching BinaryReader constructor reads back.
 */
#region USINGZ
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Game
{
    /// <summary>
    /// Mirror of a log message, only contains the body so the color and type can be translated
    /// </summary>
    public sealed class CombatMessage
    {
        public CombatMessageType Type;
        public string Message;

        public CombatMessage(CombatMessageType type, string msg)
        {
            Type = type;
            Message = msg;
        }

        /// <summary>
        /// Reads the two fields in the order Serialize writes them: the type as an Int32, then the
        /// text as a length-prefixed string.
        /// </summary>
        public CombatMessage(BinaryReader reader)
        {
            Type = (CombatMessageType)reader.ReadInt32();
            Message = reader.ReadString();
        }

        /// <summary>
        /// These colors are static, so changing one changes the color of every message of that
        /// type, including messages already logged.
        /// </summary>
        public static Color HitColor = Color.White;
        public static Color MissColor = Color.DarkGray;
        public static Color DefendedColor = Color.Yellow;
        public static Color StatusColor = new Color(255, 0, 0);
        public static Color DeathColor = new Color(0, 0, 0);

        public void Serialize(BinaryWriter writer)
        {
            writer.Write((int)Type);
            writer.Write(Message);
        }

        /// <summary>
        /// An unrecognized type value, for example one read from a save that has no matching enum
        /// member, falls through the default label and gets the hit color.
        /// </summary>
        public Color MessageColor()
        {
            switch (Type)
            {
                default:
                case CombatMessageType.Hit:
                    return HitColor;
                case CombatMessageType.Miss:
                    return MissColor;
                case CombatMessageType.Defended:
                    return DefendedColor;
                case CombatMessageType.Status:
                    return StatusColor;
                case CombatMessageType.Death:
                    return DeathColor;
            }
        }

        /// <summary>
        /// Each label is seven characters long and padded with spaces. An unrecognized type gets an
        /// empty label, unlike MessageColor, which treats it as a hit.
        /// </summary>
        public string MessageTypeText()
        {
            switch (Type)
            {
                default:
                    return "";
                case CombatMessageType.Hit:
                    return "Hit:   ";
                case CombatMessageType.Miss:
                    return "Miss:  ";
                case CombatMessageType.Defended:
                    return "Block: ";
                case CombatMessageType.Status:
                    return "Status:";
                case CombatMessageType.Death:
                    return "Death: ";
            }
        }
    }

    /// <summary>
    /// Container class for combat logs
    /// </summary>
    public sealed class CombatReport
    {
        /// <summary>
        /// Characters who have ever taken part in this fight. AddCombatant keeps this list free of
        /// duplicates, but it is never shortened when someone leaves.
        /// </summary>
        List<CharacterHistory> combatants;
        List<CombatMessage> combatLog;

        public CombatReport(CharacterHistory combatant)
        {
            combatants = new List<CharacterHistory>();
            combatants.Add(combatant);
            combatLog = new List<CombatMessage>();
        }

        /// <summary>
        /// Reads a count and that many character IDs, resolving each one to a history through
        /// histMan, then reads a count and that many messages. This is the layout Serialize writes.
        /// </summary>
        public CombatReport(BinaryReader reader, HistoryManager histMan)
        {
            int count = reader.ReadInt32();
            this.combatants = new List<CharacterHistory>(count);
            for (int i = 0; i < count; i += 1)
            {
                combatants.Add(histMan.History(reader.ReadUInt32()));
            }

            count = reader.ReadInt32();
            this.combatLog = new List<CombatMessage>(count);
            for (int i = 0; i < count; i += 1)
            {
                combatLog.Add(new CombatMessage(reader));
            }
        }

        /// <summary>
        /// Both properties return the live lists, so callers that add to or remove from them change
        /// the report itself. UpdateHistoryReferences relies on this.
        /// </summary>
        public List<CharacterHistory> Combatants
        {
            get { return combatants; }
        }

        public List<CombatMessage> Messages
        {
            get { return combatLog; }
        }

        /// <summary>
        /// Only character IDs are written, not the histories, so loading needs a HistoryManager
        /// that can resolve those IDs again.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(combatants.Count);
            foreach (CharacterHistory history in combatants)
            {
                writer.Write(history.CharacterID);
            }
            writer.Write(combatLog.Count);
            foreach (CombatMessage msg in combatLog)
            {
                msg.Serialize(writer);
            }
        }

        public void AddCombatant(CharacterHistory combatant)
        {
            if (!combatants.Contains(combatant))
            {
                combatants.Add(combatant);
            }
        }
    }

    /// <summary>
    /// Container class for full on going combat logs
    /// </summary>
    public sealed class ActiveCombatReport
    {
        /// <summary>
        /// Characters still fighting. This list can shrink while the inner report's combatant list
        /// keeps everyone who took part.
        /// </summary>
        List<CharacterHistory> activeCombatants;
        CombatReport activeReport;

        public ActiveCombatReport(CharacterHistory combatant)
        {
            activeCombatants = new List<CharacterHistory>();
            activeCombatants.Add(combatant);
            activeReport = new CombatReport(combatant);
        }

        /// <summary>
        /// Histories whose DiedDate is not 0 are skipped. A fight whose members have all died
        /// therefore loads with no active combatants, and NotificationManager then archives it or
        /// drops it.
        /// </summary>
        public ActiveCombatReport(BinaryReader reader, HistoryManager histMan)
        {
            int count = reader.ReadInt32();
            this.activeCombatants = new List<CharacterHistory>(count);
            for (int i = 0; i < count; i += 1)
            {
                CharacterHistory history = histMan.History(reader.ReadUInt32());
                if (history.DiedDate == 0)
                {
                    activeCombatants.Add(history);
                }
            }
            this.activeReport = new CombatReport(reader, histMan);
        }

        public List<CharacterHistory> ActiveCombatants
        {
            get { return activeCombatants; }
        }

        public CombatReport Report
        {
            get { return activeReport; }
        }

        /// <summary>
        /// Store the state of the log in a file so it can be brought up to date when the region reloads
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            HistoryManager hMan = GnomanEmpire.Instance.World.Region.Fortress.HistoryManager;
            writer.Write(activeCombatants.Count);
            foreach (CharacterHistory history in activeCombatants)
            {
                writer.Write(history.CharacterID);
            }
            activeReport.Serialize(writer);
        }

        /// <summary>
        /// Adds to both lists: the active list so the character can later leave the fight, and the
        /// report's list so the finished record names them.
        /// </summary>
        public void AddCombatant(CharacterHistory combatant)
        {
            if (!activeCombatants.Contains(combatant))
            {
                activeCombatants.Add(combatant);
            }
            activeReport.AddCombatant(combatant);
        }

        /// <summary>
        /// Remove a combatant, if no combatants remain return true to indicate the combat log should be removed
        /// </summary>
        public bool RemoveCombatant(CharacterHistory combatant)
        {
            activeCombatants.Remove(combatant);
            return activeCombatants.Count == 0;
        }
    }

    /// <summary>
    /// Manages the notifications and combat log
    /// </summary>
    public sealed class NotificationManager
    {
        /// <summary>
        /// The newest notifications, in order. Both the load path and AddNotification cut this list
        /// back to 8 entries by dropping the oldest.
        /// </summary>
        LinkedList<Notification> recentNotifications;
        /// <summary>
        /// Every logged notification, keyed by the in-game day on which it was added.
        /// </summary>
        Dictionary<uint, List<Notification>> notifications; // good for saving
        Dictionary<uint, List<CombatReport>> combatLog;     // good for saving
        List<ActiveCombatReport> activeCombatLog;           // good for game

        public NotificationManager()
        {
            recentNotifications = new LinkedList<Notification>();
            notifications = new Dictionary<uint, List<Notification>>();
            combatLog = new Dictionary<uint, List<CombatReport>>();
            activeCombatLog = new List<ActiveCombatReport>();
        }

        /// <summary>
        /// Requires the world's region and fortress HistoryManager to be loaded already, because
        /// both are used below to resolve character IDs and to read the current day. Sections are
        /// read in the order Serialize writes them: notifications, then finished combat reports,
        /// then running fights.
        /// </summary>
        public NotificationManager(BinaryReader reader)
        {
            recentNotifications = new LinkedList<Notification>();
            int count = reader.ReadInt32();
            notifications = new Dictionary<uint, List<Notification>>(count);
            for (int i = 0; i < count; i += 1)
            {
                uint day = reader.ReadUInt32();
                int notificationCount = reader.ReadInt32();
                List<Notification> notificationEntry = new List<Notification>(notificationCount);
                for (int x = 0; x < notificationCount; x += 1)
                {
                    Notification notification = new Notification(reader);
                    notificationEntry.Add(notification);

                    // The recent list is rebuilt from the notifications as they are read, so after
                    // loading it holds the last 8 in stream order.
                    this.recentNotifications.AddLast(notification);
                    if (this.recentNotifications.Count > 8)
                    {
                        this.recentNotifications.RemoveFirst();
                    }
                }
                notifications[day] = notificationEntry;
            }
            HistoryManager hMan = GnomanEmpire.Instance.World.Region.Fortress.HistoryManager;
            uint currentDay = GnomanEmpire.Instance.Region.Day;
            count = reader.ReadInt32();
            this.combatLog = new Dictionary<uint, List<CombatReport>>(count);
            for (int i = 0; i < count; i += 1)
            {
                uint day = reader.ReadUInt32();
                int combatCount = reader.ReadInt32();
                List<CombatReport> combatEntry = new List<CombatReport>(combatCount);
                for (int x = 0; x < combatCount; x += 1)
                {
                    CombatReport report = new CombatReport(reader, hMan);
                    combatEntry.Add(report);
                }
                // Keeps only reports from the last three days and today. For example, on day 10
                // reports from day 7 onward are kept. The currentDay < 3 check keeps every report
                // early on, because currentDay - 3 would wrap around as an unsigned value; on day
                // 2 it would become a very large number and reject everything.
                if (currentDay < 3 || day >= currentDay - 3)
                {
                    this.combatLog[day] = combatEntry;
                }
            }
            // Repopulate the combat logs
            count = reader.ReadInt32();
            this.activeCombatLog = new List<ActiveCombatReport>(count);
            for (int i = 0; i < count; i += 1)
            {
                ActiveCombatReport report = new ActiveCombatReport(reader, hMan);
                // A running fight whose combatants were all dropped on load as dead is no longer
                // running. It is moved to today's log if it recorded any message, and otherwise
                // discarded.
                if (report.ActiveCombatants.Count > 0)
                {
                    activeCombatLog.Add(report);
                }
                else if (report.Report.Messages.Count > 0)
                {
                    AddCombatReport(report.Report);
                }
            }
        }

        public LinkedList<Notification> RecentNotifications
        {
            get { return recentNotifications; }
        }

        public Dictionary<uint, List<Notification>> Notifications
        {
            get { return notifications; }
        }

        public Dictionary<uint, List<CombatReport>> CombatLog
        {
            get { return combatLog; }
        }

        public List<ActiveCombatReport> ActiveCombatLog
        {
            get { return activeCombatLog; }
        }

        /// <summary>
        /// Store the state of the log in a file so it can be brought up to date when the region reloads
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(notifications.Count);
            foreach (KeyValuePair<uint, List<Notification>> entry in notifications)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value.Count);
                foreach (Notification notification in entry.Value)
                {
                    notification.Serialize(writer);
                }
            }
            writer.Write(combatLog.Count);
            foreach (KeyValuePair<uint, List<CombatReport>> entry in combatLog)
            {
                writer.Write(entry.Key);
                writer.Write(entry.Value.Count);
                foreach (CombatReport report in entry.Value)
                {
                    report.Serialize(writer);
                }
            }
            writer.Write(activeCombatLog.Count);
            foreach (ActiveCombatReport report in activeCombatLog)
            {
                report.Serialize(writer);
            }
        }

        /// <summary>
        /// Add a location-less announcement
        /// </summary>
        public void AddNotification(string message, bool log = true)
        {
            AddNotification(new Notification(message), log);
        }

        /// <summary>
        /// Add a location sensitive announcement
        /// </summary>
        public void AddNotification(string message, Vector3 position, bool log = true)
        {
            AddNotification(new Notification(message, position), log);
        }

        /// <summary>
        /// With log false the notification is not stored by day and not added to the recent list,
        /// but it is still passed to the HUD whenever a HUD exists.
        /// </summary>
        void AddNotification(Notification announcement, bool log = true)
        {
            if (log)
            {
                // Notifications are filed under the current in-game day. The first notification of
                // a day creates that day's list.
                uint day = GnomanEmpire.Instance.Region.Day;
                List<Notification> entries;
                if (notifications.TryGetValue(day, out entries))
                {
                    entries.Add(announcement);
                }
                else
                {
                    entries = new List<Notification>();
                    entries.Add(announcement);
                    notifications[day] = entries;
                }
                recentNotifications.AddLast(announcement);
                if (recentNotifications.Count > 8)
                {
                    recentNotifications.RemoveFirst();
                }
            }
            if (GnomanEmpire.Instance.GuiManager.HUD != null)
            {
                GnomanEmpire.Instance.GuiManager.HUD.AddNotification(announcement);
            }
        }

        /// <summary>
        /// Retrieve an on going combat log based on the character being followed
        /// </summary>
        /// <returns>Returns a list of combat messages, this list is live and replications require reading the cached state</returns>
        public List<CombatMessage> GetCombatLog(CharacterHistory first, CharacterHistory second = null)
        {
            if (second != null)
            {
                foreach (ActiveCombatReport report in activeCombatLog)
                {
                    if (report.ActiveCombatants.Contains(second))
                    {
                        if (!report.ActiveCombatants.Contains(first))
                        {
                            // Have the first combatant leave its current combat, then join the second's combat log
                            LeaveCombat(first);
                            report.AddCombatant(first);
                        }
                        return report.Report.Messages;
                    }
                }
            }
            // Reached when second is null or is not in any running fight.
            foreach (ActiveCombatReport report in activeCombatLog)
            {
                if (report.ActiveCombatants.Contains(first))
                {
                    if (second != null)
                    {
                        report.AddCombatant(second);
                    }
                    return report.Report.Messages;
                }
            }
            ActiveCombatReport newReport = new ActiveCombatReport(first);
            if (second != null)
            {
                newReport.AddCombatant(second);
            }
            activeCombatLog.Add(newReport);
            return newReport.Report.Messages;
        }

        /// <summary>
        /// Notifies the log that a combatant has left combat
        /// Moves the on going combat log over to the history log when combat is over
        /// </summary>
        public void LeaveCombat(CharacterHistory history)
        {
            foreach (ActiveCombatReport report in activeCombatLog)
            {
                if (report.ActiveCombatants.Contains(history))
                {
                    if (report.RemoveCombatant(history))
                    {
                        if (report.Report.Messages.Count > 0)
                        {
                            AddCombatReport(report.Report);
                        }
                        activeCombatLog.Remove(report);
                    }
                    // Needed because activeCombatLog may have just been changed, and continuing
                    // the foreach after that change would throw.
                    break;
                }
            }
        }

        /// <summary>
        /// Used for providing a combat log in the situations of death or knockout
        /// Retrieves an unresolved combat log first, then checks the history log for combat events
        /// </summary>
        public List<CombatMessage> GetLastlog(CharacterHistory history)
        {
            foreach (ActiveCombatReport report in activeCombatLog)
            {
                if (report.ActiveCombatants.Contains(history))
                {
                    return report.Report.Messages;
                }
            }

            for (int i = (int)GnomanEmpire.Instance.Region.Day; i >= 0; i -= 1)
            {
                List<CombatReport> entry;
                if (combatLog.TryGetValue((uint)i, out entry))
                {
                    foreach (CombatReport report in entry)
                    {
                        if (report.Combatants.Contains(history))
                        {
                            return report.Messages;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finished reports are always filed under the current day, not the day the fight started.
        /// </summary>
        void AddCombatReport(CombatReport report)
        {
            uint day = GnomanEmpire.Instance.Region.Day;
            List<CombatReport> entry;
            if (combatLog.TryGetValue(day, out entry))
            {
                entry.Add(report);
                return;
            }
            entry = new List<CombatReport>();
            entry.Add(report);
            combatLog[day] = entry;
        }

        /// <summary>
        /// Remove a report for a given day, if the day is empty it is removed from the log
        /// </summary>
        public bool RemoveCombatReport(CombatReport report, uint day)
        {
            List<CombatReport> entry;
            if (combatLog.TryGetValue(day, out entry))
            {
                if (entry.Remove(report))
                {
                    if (entry.Count == 0)
                    {
                        return combatLog.Remove(day);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Update combat logs upon reloading the history of a character
        /// From follow PC to enter history then back again
        /// </summary>
        public void UpdateHistoryReferences(CharacterHistory original, CharacterHistory newHistory)
        {
            foreach (ActiveCombatReport activeReport in activeCombatLog)
            {
                if (activeReport.ActiveCombatants.Remove(original))
                {
                    activeReport.ActiveCombatants.Add(newHistory);
                }
                if (activeReport.Report.Combatants.Remove(original))
                {
                    activeReport.Report.Combatants.Add(newHistory);
                }
            }
            foreach (KeyValuePair<uint, List<CombatReport>> log in combatLog)
            {
                foreach (CombatReport report in log.Value)
                {
                    if (report.Combatants.Remove(original))
                    {
                        report.Combatants.Add(newHistory);
                    }
                }
            }
        }
    }
}
