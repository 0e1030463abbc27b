/*
 * Checks two rules in plain xUnit facts: M3UEntry.FromPaths numbers entries from one, gives local
 * files their full path, bare name and a same-named .srt, and keeps absolute addresses as typed.
 * ConfigMng.Load falls back to defaults when its file is missing and otherwise reads the XML
 * values.
 */
using System;
using System.IO;
using AppSettings;
using belreren.M3U;
using Xunit;

namespace belreren.Tests
{
    public class PlayerRulesTests
    {
        [Fact]
        public void CommandLineBecomesPlayList()
        {
            // A fresh temporary folder, so each File.Exists check sees only the files written
            // here.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var movie = Path.Combine(folder, "movie.mkv");
            var other = Path.Combine(folder, "other.mp4");
            File.WriteAllText(movie, String.Empty);
            // Path.ChangeExtension turns movie.mkv into movie.srt, so only the first entry gets a
            // subtitle.
            File.WriteAllText(Path.Combine(folder, "movie.srt"), String.Empty);
            File.WriteAllText(other, String.Empty);

            // The address is no file but parses as an absolute Uri, so it becomes entry 3 of type
            // Url.
            var entries = M3UEntry.FromPaths(new[] { movie, other, "http://localhost/live.m3u8" });

            Assert.Equal(new[] { 1, 2, 3 }, entries.ConvertAll(e => e.Index));
            Assert.Equal(UrlTypeEnum.File, entries[0].UrlType);
            Assert.Equal("movie", entries[0].Title);
            Assert.Equal(Path.Combine(folder, "movie.srt"), entries[0].SubtitlePath);
            Assert.Null(entries[1].SubtitlePath);
            Assert.Equal(UrlTypeEnum.Url, entries[2].UrlType);
            Assert.Equal("http://localhost/live.m3u8", entries[2].Title);

            var clone = entries[0].Clone();
            clone.Title = "changed";
            Assert.Equal("movie", entries[0].Title);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingsComeFromFileOrDefaults()
        {
            // A new Guid name makes sure the file is missing, so the defaults come back.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var defaults = ConfigMng.Load(path);
            Assert.True(defaults.AutohidePlaylist);
            Assert.Equal(RepeatEnum.None, defaults.Repeat);

            // Element names match the property names, and the enum is written by its name.
            File.WriteAllText(path, "<ConfigMng><AutohidePlaylist>false</AutohidePlaylist><Repeat>All</Repeat></ConfigMng>");
            var loaded = ConfigMng.Load(path);
            File.Delete(path);
            Assert.False(loaded.AutohidePlaylist);
            Assert.Equal(RepeatEnum.All, loaded.Repeat);
        }
    }
}
