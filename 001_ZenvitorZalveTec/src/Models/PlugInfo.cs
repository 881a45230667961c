using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// One add-on module. The Plug_id to Plug_Localize fields come from the catalogue; the rest is
    /// worked out at run time and is not read from it.
    /// </summary>
    public class PlugInfo : ObservableObject
    {
        public int Plug_id { get; set; }

        /// <summary>
        /// Folder under AppSettings.PlugInDir the add-on is installed into.
        /// </summary>
        public string Plug_dirName { get; set; }

        /// <summary>
        /// The add-on's program inside Plug_dirName; its lower-cased name is also the installer's
        /// file name in PlugInDir (all but 535).
        /// </summary>
        public string Plug_execName { get; set; }

        /// <summary>
        /// Installer file name in PlugInDir for the add-on 535.
        /// </summary>
        public string Plug_installName { get; set; }

        /// <summary>
        /// The add-on's data folder under the parent of the user data folder.
        /// </summary>
        public string Plug_LogPath { get; set; }

        public string Plug_downloadUrl { get; set; }

        /// <summary>
        /// Newest version the catalogue offers; an installed add-on older than this needs an
        /// update.
        /// </summary>
        public string Plug_version { get; set; }

        public List<PlugLocalize> Plug_Localize { get; set; }

        [JsonIgnore]
        public string Plug_LaunchedPath { get; set; }

        private bool plug_Installed;

        [JsonIgnore]
        public bool Plug_Installed
        {
            get { return plug_Installed; }
            set { Set(ref plug_Installed, value); }
        }

        [JsonIgnore]
        public Version Version { get; set; }

        private bool plug_NeedUpdate;

        [JsonIgnore]
        public bool Plug_NeedUpdate
        {
            get { return plug_NeedUpdate; }
            set { Set(ref plug_NeedUpdate, value); }
        }

        [JsonIgnore]
        public string Plug_Describe { get; set; }

        [JsonIgnore]
        public string Plug_Tips { get; set; }

        private string plug_name;

        [JsonIgnore]
        public string Plug_name
        {
            get { return plug_name; }
            set { Set(ref plug_name, value); }
        }

        private bool plug_Downloading;

        [JsonIgnore]
        public bool Plug_Downloading
        {
            get { return plug_Downloading; }
            set { Set(ref plug_Downloading, value); }
        }

        private double currentPercent;

        [JsonIgnore]
        public double CurrentPercent
        {
            get { return currentPercent; }
            set { Set(ref currentPercent, value); }
        }
    }
}
