/*
 * Plain data carriers for UI messages: HeaderDetails holds a title, two subtitles and two buttons
 * with labels and states, and Driver holds a name, file size, version and status, all as strings.
 */
using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    public class HeaderDetails
    {
        public string PrimaryButtonLabel { get; set; }

        public string SecondaryButtonLabel { get; set; }

        public bool PrimaryButtonState { get; set; }

        public bool SecondaryButtonState { get; set; }

        public string Title { get; set; }

        public string SubTitle1 { get; set; }

        public string SubTitle2 { get; set; }
    }

    public class Driver
    {

        public string Name { get; set; }

        public string FileSize { get; set; }

        public string Version { get; set; }

        public string Status { get; set; }

    }
}
