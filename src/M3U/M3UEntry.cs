using System;
using System.Collections.Generic;
using System.IO;

namespace belreren.M3U
{
    /// <summary>Where an entry comes from.</summary>
    public enum UrlTypeEnum { File, Url, Clipboard }

    /// <summary>One entry of the play list.</summary>
    public class M3UEntry
    {
        /// <summary>One-based position in the play list.</summary>
        public int Index { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public UrlTypeEnum UrlType { get; set; }
        public string SubtitlePath { get; set; }

        /// <summary>Gives a separate copy.</summary>
        public M3UEntry Clone() => (M3UEntry)MemberwiseClone();

        /// <summary>
        /// Turns the command line into entries: local files, with a .srt of the same name as
        /// subtitle, and absolute addresses. Anything else is skipped.
        /// </summary>
        public static List<M3UEntry> FromPaths(IEnumerable<string> paths)
        {
            var entries = new List<M3UEntry>();
            foreach (var path in paths)
            {
                var entry = new M3UEntry { Index = entries.Count + 1, Title = path, Url = path, UrlType = UrlTypeEnum.Url };
                if (File.Exists(path))
                {
                    entry.Url = Path.GetFullPath(path);
                    entry.Title = Path.GetFileNameWithoutExtension(path);
                    entry.UrlType = UrlTypeEnum.File;
                    var subtitle = Path.ChangeExtension(entry.Url, ".srt");
                    if (File.Exists(subtitle))
                        entry.SubtitlePath = subtitle;
                }
                else if (!Uri.TryCreate(path, UriKind.Absolute, out _))
                    continue;
                entries.Add(entry);
            }
            return entries;
        }
    }
}
