using System;
using System.IO;
using System.Xml.Serialization;

namespace AppSettings
{
    /// <summary>What happens when media ends.</summary>
    public enum RepeatEnum { None, One, All }

    /// <summary>Settings, read once from config.xml in the program's folder.</summary>
    public class ConfigMng
    {
        public static ConfigMng Instance { get; } = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml"));

        /// <summary>Whether a click on the video closes the open play list.</summary>
        public bool AutohidePlaylist { get; set; } = true;

        public RepeatEnum Repeat { get; set; }

        /// <summary>Reads the settings file; the defaults when it is missing.</summary>
        public static ConfigMng Load(string path)
        {
            if (!File.Exists(path))
                return new ConfigMng();
            using (var stream = File.OpenRead(path))
                return (ConfigMng)new XmlSerializer(typeof(ConfigMng)).Deserialize(stream);
        }
    }
}
