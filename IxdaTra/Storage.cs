using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace IxdaTra
{
    /// <summary>
    /// The storage device the controlling player chose and the leaderboard file kept on it, one
    /// "name, score, uploaded" line per gamer, tab separated.
    /// </summary>
    public static class Storage
    {
        public static string MyLeaderboardName = "leaderboard.txt";
        public static bool DoneStorageDeviceSelect = false;
        public static List<LeaderboardEntry> Leaderboard = new List<LeaderboardEntry>();

        private static StorageDevice device;
        private static string containerName;

        /// <summary>
        /// Asks the player to choose the device the game saves to; DoneStorageDeviceSelect is set
        /// once the choice is made.
        /// </summary>
        public static void SetStorageDevice(PlayerIndex player, string gameName)
        {
            containerName = gameName;
            StorageDevice.BeginShowSelector(player, new AsyncCallback(StorageDeviceChosen), null);
        }

        private static void StorageDeviceChosen(IAsyncResult result)
        {
            device = StorageDevice.EndShowSelector(result);
            DoneStorageDeviceSelect = true;
        }

        private static StorageContainer OpenContainer()
        {
            if (device == null || !device.IsConnected)
            {
                return null;
            }
            IAsyncResult result = device.BeginOpenContainer(containerName, null, null);
            return device.EndOpenContainer(result);
        }

        /// <summary>
        /// Reads the leaderboard file into Leaderboard. A missing file gives an empty leaderboard;
        /// with no device or an unreadable file the read fails and Leaderboard is left as it was.
        /// </summary>
        public static bool ReadMyLeaderboardFile(string fileName)
        {
            StorageContainer container = OpenContainer();
            if (container == null)
            {
                return false;
            }
            using (container)
            {
                if (!container.FileExists(fileName))
                {
                    Leaderboard.Clear();
                    return true;
                }
                List<LeaderboardEntry> read = new List<LeaderboardEntry>();
                using (StreamReader reader = new StreamReader(container.OpenFile(fileName, FileMode.Open)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] fields = line.Split('\t');
                        int score;
                        bool uploaded;
                        if (fields.Length != 3 || !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out score)
                            || !bool.TryParse(fields[2], out uploaded))
                        {
                            return false;
                        }
                        LeaderboardEntry entry = new LeaderboardEntry();
                        entry.Name = fields[0];
                        entry.Score = score;
                        entry.Uploaded = uploaded;
                        read.Add(entry);
                    }
                }
                Leaderboard = read;
                return true;
            }
        }

        public static void SaveMyLeaderboardFile(string fileName)
        {
            StorageContainer container = OpenContainer();
            if (container == null)
            {
                return;
            }
            using (container)
            {
                using (StreamWriter writer = new StreamWriter(container.CreateFile(fileName)))
                {
                    for (int i = 0; i < Leaderboard.Count; i++)
                    {
                        writer.WriteLine(Leaderboard[i].Name + "\t" + Leaderboard[i].Score.ToString(CultureInfo.InvariantCulture)
                            + "\t" + Leaderboard[i].Uploaded);
                    }
                }
            }
        }

        /// <summary>
        /// Marks every score to be shared again.
        /// </summary>
        public static void MyLeaderboardResetUpload()
        {
            for (int i = 0; i < Leaderboard.Count; i++)
            {
                Leaderboard[i].Uploaded = false;
            }
        }

        /// <summary>
        /// Keeps a gamer's better score; a gamer with no score yet gets no line.
        /// </summary>
        public static void SetLeaderboardScore(string name, int score)
        {
            for (int i = 0; i < Leaderboard.Count; i++)
            {
                if (Leaderboard[i].Name == name)
                {
                    if (score > Leaderboard[i].Score)
                    {
                        Leaderboard[i].Score = score;
                        Leaderboard[i].Uploaded = false;
                    }
                    return;
                }
            }
            if (score > 0)
            {
                LeaderboardEntry entry = new LeaderboardEntry();
                entry.Name = name;
                entry.Score = score;
                Leaderboard.Add(entry);
            }
        }
    }
}
