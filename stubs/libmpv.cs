// Stand-in for the mpv wrapper library: it decodes and renders nothing. Loading raises MediaStarted
// and the media ends five seconds later with EndFile, so the page's code runs from start to end.
// The collection and the extensions are small working replacements of the library's helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace libmpv.Player
{
    public enum TrackType { Video, Audio, Subtitle }

    /// <summary>Black video surface with an idle logo text.</summary>
    public class VideoView : Border
    {
        internal readonly TextBlock Logo = new TextBlock
        {
            Text = "mpv", FontSize = 48, Foreground = Brushes.DimGray,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
        };

        public VideoView()
        {
            Background = Brushes.Black;
            Child = Logo;
        }

        public void HideCursor() => Cursor = Cursors.None;

        public void ShowCursor() => Cursor = Cursors.Arrow;
    }

    public class Player
    {
        private readonly VideoView _view;
        private CancellationTokenSource _playing;

        public Player(VideoView view) => _view = view;

        public event EventHandler MediaStarted;
        public event EventHandler EndFile;

        public Dictionary<TrackType, List<KeyValuePair<int, string>>> TrackList { get; } = new Dictionary<TrackType, List<KeyValuePair<int, string>>>();
        public int VideoTrack { get; set; }
        public int AudioTrack { get; set; }
        public int SubtitleTrack { get; set; }
        public string MediaTitle { get; private set; }
        public string CurrentUrl { get; private set; }

        public void HideLogo() => _view.Logo.Visibility = Visibility.Collapsed;

        /// <summary>Adds the subtitle file as a new track and selects it.</summary>
        public void AddSubtitle(string path)
        {
            if (!TrackList.TryGetValue(TrackType.Subtitle, out var subs))
                TrackList[TrackType.Subtitle] = subs = new List<KeyValuePair<int, string>>();
            SubtitleTrack = subs.Count + 1;
            subs.Add(new KeyValuePair<int, string>(SubtitleTrack, System.IO.Path.GetFileName(path)));
        }

        /// <summary>Raises MediaStarted and, five seconds later, EndFile, both off the UI thread.</summary>
        public Task LoadAsync(string url)
        {
            Stop();
            TrackList.Clear();
            CurrentUrl = url;
            MediaTitle = url.Substring(url.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            var playing = _playing = new CancellationTokenSource();
            return Task.Run(() =>
            {
                MediaStarted?.Invoke(this, EventArgs.Empty);
                Task.Delay(5000, playing.Token).ContinueWith(t => EndFile?.Invoke(this, EventArgs.Empty), TaskContinuationOptions.OnlyOnRanToCompletion);
            });
        }

        /// <summary>Stops the media, so that no EndFile follows, and shows the logo again.</summary>
        public void Stop()
        {
            _playing?.Cancel();
            _view.Logo.Visibility = Visibility.Visible;
        }
    }
}

namespace libmpv.Collections
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>Replaces the item, raising a Replace change that list views see.</summary>
        public void ReplaceAt(int index, T item) => SetItem(index, item);
    }
}

namespace libmpv.Extensions
{
    public static class Extensions
    {
        public static bool AboutEquals(this double value, double other) => Math.Abs(value - other) < 1e-6;

        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
