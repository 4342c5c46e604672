using System;
using System.IO;

namespace LanviRio
{
    internal static class Paths
    {
        /// <summary>
        /// A per-user folder, so that installing needs no admin rights.
        /// </summary>
        public static string Dest()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", AppInfo.Name);
        }
    }
}
