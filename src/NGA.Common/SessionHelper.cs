using System;
using System.IO;
using System.Linq;
using NGA.Manager.Common;

namespace NGA.Common
{
    /// <summary>
    /// Finds the user of a session, whose SID keys the per-user preferences and records.
    /// </summary>
    public static class SessionHelper
    {
        /// <summary>Authority of the SIDs that stand for Unix users (S-1-22-1-uid).</summary>
        private const string UnixUserSidPrefix = "S-1-22-1-";

        /// <summary>
        /// The SID of the user of a session; null when no user is in it. On Windows, the user
        /// logged on to the terminal session. On Linux, where a session is that of its processes
        /// (the session id of the leader), the real user of a process in it, as a Unix-user SID.
        /// </summary>
        public static string GetSidForSessionId(uint sessionId)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return SessionUtilities.GetSidForSessionId(sessionId);
            }

            foreach (string process in Directory.GetDirectories("/proc").Where(dir => Path.GetFileName(dir).All(char.IsDigit)))
            {
                try
                {
                    // "pid (comm) state ppid pgrp session ...": comm may hold spaces and parentheses.
                    string stat = File.ReadAllText(Path.Combine(process, "stat"));
                    string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    if (fields[3] == sessionId.ToString())
                    {
                        string uid = File.ReadAllLines(Path.Combine(process, "status")).First(line => line.StartsWith("Uid:")).Split('\t')[1];
                        return UnixUserSidPrefix + uid;
                    }
                }
                catch (IOException)
                {
                    // The process ended while being read.
                }
            }

            return null;
        }
    }
}
