/*
 * Plays a list of local files and addresses in a WPF page through an mpv-backed Player. The list
 * is built from the command line, and its first entry starts playing at once. Player events arrive
 * off the UI thread and are moved onto it. There, media start fills the track menus and enables
 * the media menus, and end of file repeats, advances or resets according to the repeat setting. A
 * 200 ms timer measures how long the mouse has been idle and fades the bars and hides the cursor
 * after two seconds, while a one-second timer drives the clock. Pasted clipboard text becomes a
 * new entry that plays immediately.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AppSettings;
using belreren.Helpers;
using belreren.M3U;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using libthemes.Shells;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// Player page.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Page" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private readonly Player _player;
        private readonly ObservableRangeCollection<M3UEntry> _liveCollectionEntry;
        /// <summary>
        /// Runs only while the controls may need fading or showing. The tick stops it once they are
        /// hidden, and mouse movement or leaving the video starts it again.
        /// </summary>
        private readonly DispatcherTimer _mouseMoveTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        /// <summary>
        /// Started in the constructor and never stopped on this page; each tick copies the local
        /// time into the clock.
        /// </summary>
        private readonly DispatcherTimer _clockTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Loaded from page resources in the constructor and cloned before each Begin, so the
        /// shared originals are never started directly.
        /// </summary>
        private readonly Storyboard _sbOpacityDown;
        private readonly Storyboard _sbOpacityUp;
        private readonly Storyboard _sbOpacityUpRightArrow;
        /// <summary>
        /// Length of the margin slide that moves BorderShowList off and back onto the right edge.
        /// </summary>
        private readonly Duration _thicknessDuration = new Duration(TimeSpan.FromMilliseconds(300));
        /// <summary>
        /// Pointer position relative to the page, compared with a tolerance to tell real movement
        /// from repeated move events.
        /// </summary>
        private Point _lastMousePosition;
        /// <summary>
        /// UTC time of the last real pointer movement; the idle tick hides the controls once 2000
        /// ms have passed since it.
        /// </summary>
        private DateTime _lastMouseMoveTime = DateTime.UtcNow;
        /// <summary>
        /// Kept separately from the window's state and flipped by ToggleFullscreen; dragging the
        /// window is allowed only when this is Normal.
        /// </summary>
        private ScreenState _screenState = ScreenState.Normal;
        // The programme notice that OnMediaStarted shows; nothing on this page sets it.
        private string _epgItemTemp = null;
        private readonly string _playbackFinishedString = "Playback finished";
        private readonly string _repeatOneString = "Repeat one";
        private readonly string _repeatAllString = "Repeat all";
        private readonly string _playerPlayingString = "Playing";
        private string _notificationMessage;
        private string _epgNotification;
        private Visibility _mediaLoadedVisibility = Visibility.Collapsed;
        /// <summary>
        /// Set by PlayAsync before loading, so OnMediaStarted and the repeat handlers act on the
        /// entry that is loading.
        /// </summary>
        private M3UEntry _currentEntry;

        /// <summary>
        /// Initializes the page and plays the first of the given files and addresses.
        /// </summary>
        /// <param name="paths">The command line's files and addresses.</param>
        public LocalPlayer(string[] paths)
        {
            InitializeComponent();
            DataContext = this;
            // FindResource throws if a key is absent, so all three storyboards must exist in the
            // page resources or construction fails.
            _sbOpacityDown = (Storyboard)FindResource("SbOpacityDown");
            _sbOpacityUp = (Storyboard)FindResource("SbOpacityUp");
            _sbOpacityUpRightArrow = (Storyboard)FindResource("SbOpacityUpRightArrow");

            // mpv raises its events off the UI thread.
            _player = new Player(Videoview);
            // OnMediaStarted runs before TrackInfoOpen, so the media menus are enabled before the
            // track menus are rebuilt.
            _player.MediaStarted += (o, e) => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                OnMediaStarted();
                TrackInfoOpen();
            });
            // At the end of each file, the repeat setting decides whether to replay, move on or
            // reset.
            _player.EndFile += (o, e) => DispatcherHelper.CheckBeginInvokeOnUI(OnEndFile);

            _mouseMoveTimer.Tick += OnMouseMoveTimerOnTick;
            _clockTimer.Tick += ClockTimerOnTick;
            _clockTimer.Start();

            // The same collection is the playlist panel's source, so entries added later by paste
            // appear there too.
            _liveCollectionEntry = new ObservableRangeCollection<M3UEntry>(M3UEntry.FromPaths(paths));
            RightPanel.ItemsSource = _liveCollectionEntry;
            // The page must hold keyboard focus for Ctrl+V to reach its Paste binding.
            Loaded += (o, e) => Focus();
            // With no paths, nothing plays and the page waits for a paste.
            if (_liveCollectionEntry.Count > 0)
                PlayAsync(_liveCollectionEntry[0]);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string NotificationMessage { get => _notificationMessage; set => SetProperty(ref _notificationMessage, value); }

        public string EpgNotification { get => _epgNotification; set => SetProperty(ref _epgNotification, value); }

        /// <summary>Collapsed until media starts.</summary>
        public Visibility MediaLoadedVisibility { get => _mediaLoadedVisibility; set => SetProperty(ref _mediaLoadedVisibility, value); }

        public M3UEntry CurrentEntry { get => _currentEntry; set => SetProperty(ref _currentEntry, value); }

        /// <summary>True while the play list is open.</summary>
        public bool TogglePlaylist { get; set; }

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; CallerMemberName
        /// supplies the property's name.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Update Window

        /// <summary>
        /// Mpv mouse down event.
        /// </summary>
        /// <param name="o">The sender.</param>
        /// <param name="args">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnVideoViewOnPreviewMouseDown(object o, MouseButtonEventArgs args)
        {
            try
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    // A double click toggles fullscreen and skips the drag, but the first click of
                    // the pair has already gone through the drag path below.
                    if (args.ClickCount == 2)
                    {
                        DispatcherHelper.CheckInvokeOnUI(ToggleFullscreen);
                        return;
                    }

                    // A single left click on the video closes an open playlist only when the
                    // autohide setting is on; the reset is queued rather than run inline.
                    if (TogglePlaylist)
                    {
                        if (ConfigMng.Instance.AutohidePlaylist)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(ResetPlaylists);
                        }
                    }

                    // Outside fullscreen the click starts a window drag; storing the click point
                    // makes the next move event measure movement from here.
                    if (_screenState != ScreenState.Fullscreen)
                    {
                        _lastMousePosition = args.GetPosition(this);
                        SysCommands.WindowDragMove(Main.HWnd);
                    }
                }
            }
            catch
            {
            }
        }

        private void OnVideoViewOnPreviewMouseMove(object o, MouseEventArgs args)
        {
            try
            {
                var uiPos = args.GetPosition(this);
                // Only a change beyond AboutEquals' tolerance counts as movement, so repeated
                // events at the same spot don't keep the controls visible.
                if (!_lastMousePosition.X.AboutEquals(uiPos.X)
                    || !_lastMousePosition.Y.AboutEquals(uiPos.Y))
                    _lastMouseMoveTime = DateTime.UtcNow;
                _lastMousePosition = uiPos;
                // Starting the timer only when it is stopped leaves a running 200 ms cycle
                // untouched.
                if (_mouseMoveTimer.IsEnabled) return;
                _mouseMoveTimer.Start();
            }
            catch
            {
            }
        }

        private void OnVideoViewOnMouseLeave(object c, MouseEventArgs e)
        {
            try
            {
                // Back-dating by ten seconds makes the next tick see at least 2000 ms of idleness,
                // so the controls hide on the first tick after the pointer leaves.
                _lastMouseMoveTime = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(10));
            }
            catch
            {
            }
            // Sits outside the try so the timer starts even if back-dating throws.
            _mouseMoveTimer.Start();
        }

        private void OnMouseMoveTimerOnTick(object c, EventArgs e)
        {
            try
            {
                var elapsedTime = DateTime.UtcNow.Subtract(_lastMouseMoveTime);
                // Hiding needs two idle seconds and no pointer over the playlist, bars or arrow
                // border, with the context menu closed; otherwise the else branch may show them.
                if (elapsedTime.TotalMilliseconds >= 2000
                    && !RightPanel.IsMouseOver && !BottomBar.IsMouseOver
                    && !TopBar.IsMouseOver && !LocalPlayerMenu.IsOpen
                    && !BorderShowList.IsMouseOver)
                {
                    // If the bars are still visible they fade out; if they are already
                    // transparent, only the cursor is hidden.
                    if (!BottomBar.Opacity.AboutEquals(0))
                    {
                        //hide taskbar and control
                        var sb = _sbOpacityDown.Clone();
                        // The arrow border and cursor are hidden only once the fade ends, so they
                        // vanish with the bars rather than before them.
                        sb.Completed += (o, args) =>
                        {
                            BorderShowList.Visibility = Visibility.Hidden;
                            Cursor = Cursors.None;
                            Videoview.HideCursor();
                        };
                        sb.Begin(TopBar);
                        sb.Begin(BottomBar);
                        sb.Begin(BorderShowList);
                        // A right margin of -40 slides the arrow border off the right edge over
                        // 300 ms; the else branch below animates it back to 0.
                        var offset = -40;
                        var thicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, offset, 0), _thicknessDuration);
                        BorderShowList.BeginAnimation(MarginProperty, thicknessAnimation);
                        // Stopping the timer here means only new movement or leaving the video
                        // restarts the idle check.
                        _mouseMoveTimer.Stop();
                    }
                    else
                    {
                        Videoview.HideCursor();
                        Cursor = Cursors.None;
                        _mouseMoveTimer.Stop();
                    }

                }
                else if (!BottomBar.Opacity.AboutEquals(1))
                {
                    // Reached when the pointer was active or is over a control and the bars are
                    // not fully opaque. The timer keeps running, so the idle check continues.
                    Cursor = Cursors.Arrow;

                    Videoview.ShowCursor();
                    var bShow = _sbOpacityUp.Clone();
                    bShow.Begin(TopBar);
                    bShow.Begin(BottomBar);
                    // The arrow border returns only while the playlist panel is closed, because it
                    // opens the panel.
                    if (RightPanel.Visibility != Visibility.Visible)
                    {
                        var sb = _sbOpacityUpRightArrow.Clone();
                        BorderShowList.Visibility = Visibility.Visible;
                        sb.Begin(BorderShowList);
                        var thicknessAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
                        BorderShowList.BeginAnimation(MarginProperty, thicknessAnimation);
                    }
                }
            }
            catch
            {
            }
        }

        private void ClockTimerOnTick(object c, EventArgs e)
        {
            // Local time, not UTC, since this is shown to the user.
            var dt = DateTime.Now;
            DigClock.Hours = dt.Hour;
            DigClock.Minutes = dt.Minute;
            DigClock.Seconds = dt.Second;
        }

        #endregion //Update Window

        #region Player Events

        private void TrackInfoOpen()
        {
            // Clearing first keeps menus from holding a previous file's tracks, and leaves them
            // disabled when this file has none.
            TrackInfoClear();
            var trackList = _player.TrackList;
            if (trackList == null || trackList.Count <= 0) return;
            // A menu is filled and enabled only with more than one track of its kind. Each radio
            // button's Tag holds the track key that OnVideoTrackChecked casts to int, and the
            // button for the current track starts checked.
            if (trackList.TryGetValue(TrackType.Video, out var v) && v != null && v.Count > 1)
            {
                var videoTrack = _player.VideoTrack;
                v.ForEach(i =>
                {
                    var trackButton = new RadioButton
                    {
                        GroupName = ResourceDecoder.DecodeString(-62982620),
                        Content = i.Value,
                        Margin = new Thickness(20, 0, 0, 0),
                        Background = Brushes.Transparent,
                        Foreground = Brushes.WhiteSmoke,
                        Tag = i.Key
                    };
                    if (videoTrack == i.Key)
                        trackButton.IsChecked = true;
                    VideoTrackMenu.Items.Add(trackButton);
                });
                VideoTrackMenu.IsEnabled = true;
            }

            // Same pattern as the video tracks; the keys are read back by OnAudioTrackChecked.
            if (trackList.TryGetValue(TrackType.Audio, out var a) && a != null && a.Count > 1)
            {
                var audioTrack = _player.AudioTrack;
                a.ForEach(i =>
                {
                    var trackButton = new RadioButton
                    {
                        GroupName = ResourceDecoder.DecodeString(-62982623),
                        Content = i.Value,
                        Margin = new Thickness(20, 0, 0, 0),
                        Background = Brushes.Transparent,
                        Foreground = Brushes.WhiteSmoke,
                        Tag = i.Key
                    };
                    if (audioTrack == i.Key)
                        trackButton.IsChecked = true;
                    AudioTrackMenu.Items.Add(trackButton);
                });
                AudioTrackMenu.IsEnabled = true;
            }

            // Same pattern again; the keys are read back by OnSubTrackChecked.
            if (trackList.TryGetValue(TrackType.Subtitle, out var s) && s != null && s.Count > 1)
            {
                var subtitleTrack = _player.SubtitleTrack;
                s.ForEach(i =>
                {
                    var trackButton = new RadioButton
                    {
                        GroupName = ResourceDecoder.DecodeString(-62982617),
                        Content = i.Value,
                        Margin = new Thickness(20, 0, 0, 0),
                        Background = Brushes.Transparent,
                        Foreground = Brushes.WhiteSmoke,
                        Tag = i.Key
                    };
                    if (subtitleTrack == i.Key)
                        trackButton.IsChecked = true;
                    SubTrackMenu.Items.Add(trackButton);
                });
                SubTrackMenu.IsEnabled = true;
            }
        }

        #endregion

        private void OnPlaybackFinished()
        {
            // Clears the title, shows the finished notice and logs before ResetPlayer stops mpv
            // and disables the media controls.
            FullChannelName.Text = String.Empty;
            NotificationMessage = _playbackFinishedString;
            Log.Write(ResourceDecoder.DecodeString(-615444377));

            ResetPlayer();
        }

        /// <summary>
        /// Called when the media ends with repeat one set.
        /// </summary>
        private void OnRepeatOne()
        {
            // Replays the same entry; CurrentEntry is reassigned to itself, so the playlist
            // position doesn't change.
            PlayAsync(CurrentEntry);
            NotificationMessage = _repeatOneString;
        }

        /// <summary>
        /// Called when the media ends with repeat all set.
        /// </summary>
        private void OnRepeatAll()
        {
            // Stays disabled until OnMediaStarted re-enables it for the next file;
            // MoveCurrent(true) wraps from the last entry to the first.
            ItemSubDownload.IsEnabled = false;
            MoveCurrent(true);
            NotificationMessage = _repeatAllString;
        }


        /// <summary>
        /// Called when the media has started.
        /// </summary>
        private void OnMediaStarted()
        {
            // Enables the menus that ResetPlayer disabled and makes the media-only parts of the
            // view visible.
            _player.HideLogo();
            ItemSubDownload.IsEnabled = true;
            MenuRecording.IsEnabled = true;
            AspectMenu.IsEnabled = true;
            CropMenu.IsEnabled = true;
            MediaLoadedVisibility = Visibility.Visible;

            // EpgNotification is replaced only when a notice is pending; otherwise it keeps its
            // value.
            if (_epgItemTemp != null)
                EpgNotification = _epgItemTemp;

            if (CurrentEntry != null)
            {
                // Clipboard entries start titled with the raw pasted text, so mpv's media title
                // replaces it. The list slot at the one-based Index minus one gets a clone: an
                // entry pasted third has Index 3 and replaces position 2.
                if (CurrentEntry.UrlType == UrlTypeEnum.Clipboard)
                {
                    CurrentEntry.Title = _player.MediaTitle;
                    FullChannelName.Text = _player.MediaTitle;
                    _liveCollectionEntry.ReplaceAt(CurrentEntry.Index - 1, CurrentEntry.Clone());
                }

                // An entry's external subtitle file is added only after the media has started.
                if (!CurrentEntry.SubtitlePath.IsEmpty())
                {
                    _player.AddSubtitle(CurrentEntry.SubtitlePath);
                }
            }


            // Joins the playing label, a decoded separator and mpv's title into the notice, then
            // logs the title and the URL mpv reports.
            NotificationMessage = _playerPlayingString + ResourceDecoder.DecodeString(-615433774) + _player.MediaTitle;
            Log.Write(ResourceDecoder.DecodeString(-615444312) + _player.MediaTitle + ResourceDecoder.DecodeString(-615444225) + _player.CurrentUrl + ResourceDecoder.DecodeString(-615432663));
        }

        /// <summary>Called when the media ends: repeats it, moves on or finishes, by the setting.</summary>
        private void OnEndFile()
        {
            // The setting is read at each end of file, so a change takes effect at the next one.
            switch (ConfigMng.Instance.Repeat)
            {
                case RepeatEnum.One:
                    OnRepeatOne();
                    break;
                case RepeatEnum.All:
                    OnRepeatAll();
                    break;
                default:
                    OnPlaybackFinished();
                    break;
            }
        }

        /// <summary>
        /// Callers cannot await this and continue as soon as LoadAsync begins. CurrentEntry and the
        /// title are set first, so OnMediaStarted finds the new entry.
        /// </summary>
        private async void PlayAsync(M3UEntry entry)
        {
            CurrentEntry = entry;
            FullChannelName.Text = entry.Title;
            await _player.LoadAsync(entry.Url);
        }

        /// <summary>Plays the next or previous entry, wrapping around.</summary>
        private void MoveCurrent(bool next)
        {
            // The one-based Index is used, not a search of the list, because a clipboard entry
            // stands in the list as a clone.
            var count = _liveCollectionEntry.Count;
            // Index is one-based, so Index % count is the zero-based next slot. With 5 entries,
            // Index 3 goes to slot 3 (the fourth entry) and Index 5 wraps to slot 0. Going back,
            // Index 1 gives (1 + 5 - 2) % 5 = 4, the last entry.
            var position = next ? CurrentEntry.Index % count : (CurrentEntry.Index + count - 2) % count;
            PlayAsync(_liveCollectionEntry[position]);
        }

        private void ResetPlayer()
        {
            // Returns the page to its no-media state: mpv stopped, track menus emptied and
            // disabled, media menus disabled, media-only view collapsed and the programme notice
            // cleared.
            _player.Stop();
            TrackInfoClear();
            ItemSubDownload.IsEnabled = MenuRecording.IsEnabled = AspectMenu.IsEnabled = CropMenu.IsEnabled = false;
            MediaLoadedVisibility = Visibility.Collapsed;
            EpgNotification = String.Empty;
        }

        private void TrackInfoClear()
        {
            // All three track menus are handled alike, emptied first and then disabled until
            // TrackInfoOpen finds more than one track of their kind.
            foreach (var menu in new[] { VideoTrackMenu, AudioTrackMenu, SubTrackMenu })
            {
                menu.Items.Clear();
                menu.IsEnabled = false;
            }
        }

        /// <summary>
        /// The radio button's Tag was set to the track key in TrackInfoOpen; checking it makes mpv
        /// switch to that video track.
        /// </summary>
        private void OnVideoTrackChecked(object o, RoutedEventArgs e) => _player.VideoTrack = (int)((FrameworkElement)e.OriginalSource).Tag;

        private void OnAudioTrackChecked(object o, RoutedEventArgs e) => _player.AudioTrack = (int)((FrameworkElement)e.OriginalSource).Tag;

        private void OnSubTrackChecked(object o, RoutedEventArgs e) => _player.SubtitleTrack = (int)((FrameworkElement)e.OriginalSource).Tag;

        private void ToggleFullscreen()
        {
            // The window is frameless, so maximized fills the screen.
            _screenState = _screenState == ScreenState.Fullscreen ? ScreenState.Normal : ScreenState.Fullscreen;
            // The window follows the new state: Maximized for fullscreen, Normal otherwise.
            Window.GetWindow(this).WindowState = _screenState == ScreenState.Fullscreen ? WindowState.Maximized : WindowState.Normal;
        }

        private void ResetPlaylists()
        {
            // Closes the playlist and brings back the arrow border that reopens it, keeping
            // TogglePlaylist in step for the click handler.
            RightPanel.Visibility = Visibility.Collapsed;
            BorderShowList.Visibility = Visibility.Visible;
            TogglePlaylist = false;
        }

        private void OnBorderShowListMouseDown(object o, MouseButtonEventArgs e)
        {
            // Opens the playlist and hides the arrow border; the idle tick leaves the border
            // hidden while the panel is visible.
            RightPanel.Visibility = Visibility.Visible;
            BorderShowList.Visibility = Visibility.Collapsed;
            TogglePlaylist = true;
        }

        /// <summary>Ctrl+V: plays the clipboard's text as a new entry.</summary>
        private void OnPaste(object o, ExecutedRoutedEventArgs e)
        {
            // Surrounding whitespace is trimmed, so text that is only whitespace is ignored.
            var text = Clipboard.GetText().Trim();
            if (text.IsEmpty()) return;
            // Index is Count + 1 so the one-based numbering stays continuous; MoveCurrent and
            // OnMediaStarted's ReplaceAt then find the entry at the list's end. Pasting the same
            // text twice adds two entries.
            var entry = new M3UEntry { Index = _liveCollectionEntry.Count + 1, Title = text, Url = text, UrlType = UrlTypeEnum.Clipboard };
            _liveCollectionEntry.Add(entry);
            PlayAsync(entry);
        }
    }
}
