/*
 * Hosts a MediaElement with its own transport controls, and sets itself as its own DataContext so
 * that the properties here drive the description, the splash and error images, the icons, the
 * position slider and the time text. The play/pause toggle, the stop button and the media-failure
 * handler call the MediaElement directly and start or stop a DispatcherTimer. Each tick reads the
 * media's duration once, then pushes the current position into PlayedSeconds and TimeRemaining. A
 * drag flag, set by the position slider's mouse-down, keeps ticks from moving the thumb until
 * mouse-up seeks. The checkbox reports its new state to the callback given at construction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls
{
    public partial class VideoPlayer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Callback that receives the checkbox's new state on every click. It must be non-null,
        /// because CheckBox_Click invokes it unconditionally.
        /// </summary>
        private Action<bool> _checkAction;
        private Image _muteIcon1;
        private Image _muteIcon2;
        /// <summary>
        /// Kept so PlayPauseIcon can be swapped between them; the play image shows while the video
        /// is stopped, paused or failed.
        /// </summary>
        private Image _playIcon;
        private Image _pauseIcon;
        /// <summary>
        /// True between mouse-down and mouse-up on the position slider. While it is set, timer
        /// ticks leave PlayedSeconds alone, so the thumb stays where the user is dragging it.
        /// </summary>
        private bool _isDragging;
        private bool _isChecked;
        private Uri _splashScreen;
        private Uri _errorScreen;
        private String _timeRemaining;
        /// <summary>
        /// A value of -1 marks the duration as not yet read. The first tick that can read
        /// NaturalDuration replaces it, and the duration is not read again after that.
        /// </summary>
        private int _maximumSeconds;
        private int _playedSeconds;
        /// <summary>
        /// Started by PlayVideo and stopped on pause, stop, media failure and unload; its Interval
        /// is left at the default.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        private Visibility _splashScreenVisibility = Visibility.Collapsed;
        private Visibility _errorScreenVisibility = Visibility.Collapsed;

        public VideoPlayer(Uri videoSource, String description, String checkBoxText, bool checkBoxValue, Image playIcon, Image pauseIcon, Image stopIcon, Image muteIcon1, Image muteIcon2, Action<bool> checkAction)
        {
            // Set before InitializeComponent so that the XAML bindings, which name no explicit
            // source, resolve against this control's own properties from the start.
            DataContext = this;
            VideoSource = videoSource;
            DescriptionOfVideo = description;
            PlayPauseIcon = playIcon;
            _playIcon = playIcon;
            _pauseIcon = pauseIcon;
            StopIcon = stopIcon;
            MuteIcon = muteIcon1;
            _muteIcon1 = muteIcon1;
            _muteIcon2 = muteIcon2;
            IsChecked = checkBoxValue;
            CheckBoxText = checkBoxText;
            _checkAction = checkAction;

            InitializeComponent();
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
            MaximumSeconds = -1;
        }

        /// <summary>
        /// Shows the splash image at once and stores the error image, which stays hidden until
        /// VideoViewMediaFailed makes it visible; PlayVideo later collapses the splash.
        /// </summary>
        public void NewSplashScreen(Uri splashScreen, Uri errorScreen)
        {
            SplashScreen = splashScreen;
            SplashScreenVisibility = Visibility.Visible;
            ErrorScreen = errorScreen;
        }

        #region Binding properties

        public Uri SplashScreen
        {
            get { return _splashScreen; }
            set
            {
                if (value == _splashScreen)
                    return;

                _splashScreen = value;
                OnPropertyChanged("SplashScreen");
            }
        }

        public Visibility SplashScreenVisibility
        {
            get { return _splashScreenVisibility; }
            set
            {
                if (value == _splashScreenVisibility)
                    return;
                _splashScreenVisibility = value;
                OnPropertyChanged("SplashScreenVisibility");
            }
        }

        public Uri ErrorScreen
        {
            get { return _errorScreen; }
            set
            {
                if (value == _errorScreen)
                    return;
                _errorScreen = value;
                OnPropertyChanged("ErrorScreen");
            }
        }

        public Visibility ErrorScreenVisibility
        {
            get { return _errorScreenVisibility; }
            set
            {
                if (value == _errorScreenVisibility)
                    return;
                _errorScreenVisibility = value;
                OnPropertyChanged("ErrorScreenVisibility");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public String TimeRemaining
        {
            get { return _timeRemaining; }
            set
            {
                if (_timeRemaining != value)
                {
                    _timeRemaining = value;
                    OnPropertyChanged("TimeRemaining");
                }
            }
        }

        public int MaximumSeconds
        {
            get { return _maximumSeconds; }
            set
            {
                if (_maximumSeconds != value)
                {
                    _maximumSeconds = value;
                    OnPropertyChanged("MaximumSeconds");
                }
            }
        }

        /// <summary>
        /// Like the other binding properties, this setter raises PropertyChanged only on a real
        /// change. For example, positions 62.4 s and 62.9 s both truncate to 62, so only the first
        /// of those ticks updates the slider.
        /// </summary>
        public int PlayedSeconds
        {
            get { return _playedSeconds; }
            set
            {
                if (_playedSeconds != value)
                {
                    _playedSeconds = value;
                    OnPropertyChanged("PlayedSeconds");
                }
            }
        }

        #endregion Binding properties

        #region Dependency properties

        /// <summary>
        /// The icons and texts are dependency properties, which notify their bindings on their own,
        /// so they need no OnPropertyChanged call.
        /// </summary>
        public static readonly DependencyProperty PlayPauseIconProperty = DependencyProperty.Register("PlayPauseIcon", typeof(Image), typeof(VideoPlayer));

        public Image PlayPauseIcon
        {
            get { return (Image)GetValue(PlayPauseIconProperty); }
            set { SetValue(PlayPauseIconProperty, value); }
        }

        public static readonly DependencyProperty StopIconProperty = DependencyProperty.Register("StopIcon", typeof(Image), typeof(VideoPlayer));

        public Image StopIcon
        {
            get { return (Image)GetValue(StopIconProperty); }
            set { SetValue(StopIconProperty, value); }
        }

        public static readonly DependencyProperty MuteIconProperty = DependencyProperty.Register("MuteIcon", typeof(Image), typeof(VideoPlayer));

        public Image MuteIcon
        {
            get { return (Image)GetValue(MuteIconProperty); }
            set { SetValue(MuteIconProperty, value); }
        }

        public static readonly DependencyProperty VideoSourceProperty = DependencyProperty.Register("VideoSource", typeof(Uri), typeof(VideoPlayer));

        public Uri VideoSource
        {
            get { return (Uri)GetValue(VideoSourceProperty); }
            set { SetValue(VideoSourceProperty, value); }
        }

        public static readonly DependencyProperty DescriptionOfVideoProperty = DependencyProperty.Register("DescriptionOfVideo", typeof(String), typeof(VideoPlayer));

        public String DescriptionOfVideo
        {
            get { return (String)GetValue(DescriptionOfVideoProperty); }
            set { SetValue(DescriptionOfVideoProperty, value); }
        }

        public static readonly DependencyProperty CheckBoxTextProperty = DependencyProperty.Register("CheckBoxText", typeof(String), typeof(VideoPlayer));

        public String CheckBoxText
        {
            get { return (String)GetValue(CheckBoxTextProperty); }
            set { SetValue(CheckBoxTextProperty, value); }
        }

        #endregion Dependency properties

        #region OnMediaFailed

        /// <summary>
        /// Runs when the media cannot be opened or played: it shows the error image over the video,
        /// resets the icon to play, and halts both the timer and the player.
        /// </summary>
        private void VideoViewMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ErrorScreenVisibility = Visibility.Visible;
            PlayPauseIcon = _playIcon;
            PlayPauseToggle.IsChecked = false;
            _dispatcherTimer.Stop();
            VideoView.Stop();
        }

        #endregion OnMediaFailed

        #region Methods

        /// <summary>
        /// Play has an effect only because the MediaElement's LoadedBehavior is Manual. Any
        /// exception from Play or from starting the timer is discarded, after the icon has already
        /// switched to pause.
        /// </summary>
        private void PlayVideo()
        {
            PlayPauseIcon = _pauseIcon;
            SplashScreenVisibility = Visibility.Collapsed;
            try
            {
                VideoView.Play();
                _dispatcherTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        private void PauseVideo()
        {
            PlayPauseIcon = _playIcon;
            VideoView.Pause();
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// Unchecking the toggle keeps it in step, so the next click checks it and plays again.
        /// Setting IsChecked from code raises no Click, so PlayPauseToggle_Checked does not run
        /// here.
        /// </summary>
        private void StopVideo()
        {
            PlayPauseIcon = _playIcon;
            PlayPauseToggle.IsChecked = false;
            VideoView.Stop();
            _dispatcherTimer.Stop();
        }

        private void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Reading NaturalDuration.TimeSpan throws while the duration has no TimeSpan, as
            // before the media opens, so such ticks are skipped by the catch.
            try
            {
                if (MaximumSeconds == -1)
                {
                    MaximumSeconds = (int) VideoView.NaturalDuration.TimeSpan.TotalSeconds;
                }
                // Example: a 95.7 s video at position 62.4 s gives MaximumSeconds 95,
                // PlayedSeconds 62 and TimeRemaining "01:02/01:35". The format shows only the
                // minutes and seconds components.
                TimeRemaining = String.Format("{0}/{1}", VideoView.Position.ToString(@"mm\:ss"), VideoView.NaturalDuration.TimeSpan.ToString(@"mm\:ss"));
                if (!_isDragging)
                {
                    PlayedSeconds = (int) VideoView.Position.TotalSeconds;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Methods

        #region Events

        private void VolumeToggle_Checked(object sender, RoutedEventArgs e)
        {
            VideoView.IsMuted = !VideoView.IsMuted;
            MuteIcon = VideoView.IsMuted ? _muteIcon2 : _muteIcon1;
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            StopVideo();
        }

        /// <summary>
        /// Wired to Click. ToggleButton flips IsChecked before it raises Click, so a checked state
        /// here means the user has just asked to play.
        /// </summary>
        private void PlayPauseToggle_Checked(object sender, RoutedEventArgs e)
        {
            var control = e.Source as System.Windows.Controls.Primitives.ToggleButton;

            if (control == null)
                return;

            if (control.IsChecked != null && control.IsChecked.Value)
            {
                PlayVideo();
            }
            else
            {
                PauseVideo();
            }
        }

        /// <summary>
        /// Seeks to the slider value truncated to whole seconds (42.8 becomes 42 s), then lets
        /// ticks move the thumb again. Preview events are used because the slider's parts mark the
        /// bubbling mouse-button events handled.
        /// </summary>
        private void PositionSlider_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            VideoView.Position = new TimeSpan(0, 0, (Int32)PositionSlider.Value);
            _isDragging = false;
        }

        private void PositionSlider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _isDragging = true;
        }

        /// <summary>
        /// Stops the timer so it no longer ticks against a player that has left the visual tree;
        /// the MediaElement itself stops through its UnloadedBehavior.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _dispatcherTimer.Stop();
        }

        /// <summary>
        /// By the time Click is raised, the checkbox has toggled and its two-way binding has
        /// updated IsChecked, so the callback receives the new state.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _checkAction.Invoke(IsChecked);
        }

        #endregion Events

        #region INPC implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
