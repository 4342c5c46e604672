/*
 * Compile-time constants describing the app. The setup form uses the name in titles and the
 * executable file name, along with the description, version and web address.
 */
using System;
using System.Windows.Forms;

namespace LanviRio
{
    internal static class AppInfo
    {
        public const string Name = "LumaDusk";
        public const string Desc = "Warm, dim your screen for comfortable night viewing";
        public const string Version = "1.1.6";
        public const string Url = "https://apps.example/";
        public const string Extra = "";

        public const string Accent = "E87830";

        public const string Background = "1";
    }
}
