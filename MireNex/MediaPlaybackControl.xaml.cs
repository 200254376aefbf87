/*
 * A media playback control that wraps a MediaElement with play/pause, seek, skip, volume,
 * fullscreen and optimal-size buttons, and raises events so the host window can react. A 100 ms
 * position timer drives the seek slider, the progress bar and the position text, and decides when
 * the "Up Next" banner fades in or out. Fade-in, fade-out and a one-second counter timer animate
 * label5 and update the shared upNextState. The playlist setter records which entries have played,
 * and the first unplayed one becomes the banner title and the MovieEnded arguments when a movie
 * ends or fails to load. Volume is read from and written to the current user's registry key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MireNex.MovieStructure;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Microsoft.Win32;
namespace MireNex
{
    public partial class MediaPlaybackControl : UserControl
    {
        /// <summary>
        /// Seconds the banner has been fully visible, counted by fullyVisibleDelayTimer and reset
        /// each time a fade-in completes.
        /// </summary>
        private int fullyVisibleSecondsPassed;

        /// <summary>
        /// Up-next banner (label5) lifecycle. Hidden is the only state in which positionTimer_Tick
        /// may show the banner again. AnimationEnded blocks it until a seek below 70% or a new
        /// LoadMovie.
        /// </summary>
        private enum UpNextState { Hidden, FadingIn, FullyVisible, FadingOut, AnimationEnded }
        private UpNextState upNextState;

        /// <summary>
        /// One pair per playlist entry: Item1[0] is the source path, Item1[1] the title, and Item2
        /// is true once that entry has been loaded. Stays null until PlayList is set, which
        /// disables the banner and makes MovieEnded pass nulls.
        /// </summary>
        private List<Pair<string[], bool>> playListPlaybackStates;

        /// <summary>
        /// Seconds the banner may stay fully visible, set when the fade-in ends as 80% of the
        /// slider distance still left.
        /// </summary>
        private int calculatedUpNextVisiblityDelay;

        /// <summary>
        /// Starts true so that slider changes before the first positionTimer tick never seek.
        /// positionTimer_Tick sets it true only around its own write, so slider1_ValueChanged can
        /// tell a timer update from a user seek.
        /// </summary>
        private bool tickSliderChange = true;
        /// <summary>
        /// Length of the current media, set in the MediaOpened handler. The position text and the
        /// slider position are computed from it.
        /// </summary>
        private TimeSpan mediaDuration = new TimeSpan();

        BitmapImage playBmp;
        BitmapImage pauseBmp;
        /// <summary>
        /// Runs only while playing: Play starts it and Stop stops it.
        /// </summary>
        System.Windows.Forms.Timer positionTimer;
        System.Windows.Forms.Timer bufferingTimer;
        System.Windows.Forms.Timer fadeInTimer;
        System.Windows.Forms.Timer fadeOutTimer;

        public delegate void MoviePositionChangedEvent(string moviePosition);
        public event MoviePositionChangedEvent MoviePositionChanged;
        public delegate void MovieEndedEvent(string nextMovieTrailerFilename, string nextMovieTitle);
        public event MovieEndedEvent MovieEnded;
        bool isPlaying = false;
        /// <summary>
        /// True while the user holds the slider thumb, so timer ticks stop moving it and value
        /// changes don't seek until the drag ends.
        /// </summary>
        bool sliderStartDrag = false;
        public delegate void FullscreenChangedEvent(bool fullscreen);
        public event FullscreenChangedEvent FullscreenChanged;
        /// <summary>
        /// Requested fullscreen state. Each time it changes, or when the media element loads while
        /// it is true, it is passed to FullscreenChanged.
        /// </summary>
        bool fullscreen = false;
        public delegate void OptimalSizeClickedEvent(System.Drawing.Size dim);
        public event OptimalSizeClickedEvent OptimalSizeClicked;

        /// <summary>
        /// Created anew for each failed load and disposed after its single tick.
        /// </summary>
        System.Windows.Forms.Timer fadeOutDelayTimer;

        System.Windows.Forms.Timer fullyVisibleDelayTimer;
        public MediaPlaybackControl()
        {
            InitializeComponent();
            
            Visibility = System.Windows.Visibility.Visible;
            image1.Source = playBmp = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\play.png"));
            pauseBmp = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\pause.png"));
            image2.Source = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\fullscr.png"));
            image3.Source = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\default.png"));
            image4.Source = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\volume.png"));
            image5.Source = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\fastforward.png"));
            image6.Source = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "\\images\\icons\\skip.png"));
            errorLabel.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorLabel_MouseUp);
            mediaElement1.Loaded += new RoutedEventHandler(mediaElement1_Loaded);
            mediaElement1.ScrubbingEnabled = true;

            InitTimers();
        }
        private void InitTimers()
        {
            positionTimer = new System.Windows.Forms.Timer();
            positionTimer.Interval = 100;
            positionTimer.Tick += new EventHandler(positionTimer_Tick);

            fadeInTimer = new System.Windows.Forms.Timer();
            fadeInTimer.Interval = 50;
            fadeInTimer.Tick += new EventHandler(fadeInTimer_Tick);

            fadeOutTimer = new System.Windows.Forms.Timer();
            fadeOutTimer.Interval = 50;
            fadeOutTimer.Tick += new EventHandler(fadeOutTimer_Tick);

            fullyVisibleDelayTimer = new System.Windows.Forms.Timer();
            fullyVisibleDelayTimer.Interval = 1000;
            fullyVisibleDelayTimer.Tick += new EventHandler(fullyVisibleDelayTimer_Tick);
        }
        void fullyVisibleDelayTimer_Tick(object sender, EventArgs e)
        {
            fullyVisibleSecondsPassed++;
        }
        /// <summary>
        /// Write-only. Stores a new list each time, so entries already marked as played are reset.
        /// </summary>
        public List<string[]> PlayList
        {
            set
            {
                playListPlaybackStates = new List<Pair<string[], bool>>();
                // With media already loaded, the entry whose path, with backslashes turned into
                // slashes and "ssm" into "mov", ends the current source URI starts marked as
                // played. For example, entry "a\b.ssm" matches source ".../a/b.mov".
                if(mediaElement1.Source != null)
                {
                    foreach(string[] sa in value)
                    {
                        // Rewrites the caller's own array element, so titles stay on one line both
                        // in the banner and in MovieEnded.
                        sa[1] = sa[1].Replace("\n", " ");
                        if(mediaElement1.Source.ToString().EndsWith(sa[0].Replace("\\", "/").Replace("ssm", "mov")))
                        {
                            playListPlaybackStates.Add(new Pair<string[], bool>(sa, true));
                        }
                        else
                        {
                            playListPlaybackStates.Add(new Pair<string[], bool>(sa, false));
                        }
                    }
                }
                else
                {
                    foreach(string[] sa in value)
                        {
                            sa[1] = sa[1].Replace("\n", " ");
                            playListPlaybackStates.Add(new Pair<string[], bool>(sa, false));
                        }
                }
            }
        }
        
        /// <summary>
        /// Each 50 ms tick adds 0.02 opacity, so the fade takes about 50 ticks, roughly 2.5 s.
        /// Height grows one unit per tick and reaches its cap of 32 after 32 ticks.
        /// </summary>
        private void fadeInTimer_Tick(object sender, EventArgs e)
        {
            label5.Opacity += .02f;
            if (label5.Height < 32)
            {
                label5.Height++;
            }
            if (label5.Opacity >= 1)
            {
                fadeInTimer.Stop();

                upNextState = UpNextState.FullyVisible;
                fullyVisibleSecondsPassed = 0;

                // Slider units are taken as seconds. With Maximum 100 and Value 80 the banner may
                // stay for (100 − 80) × 0.8 = 16 counted seconds.
                calculatedUpNextVisiblityDelay = Convert.ToInt32((slider1.Maximum - slider1.Value) * .8f);

                fullyVisibleDelayTimer.Start();
            }
        }
        /// <summary>
        /// Height shrinks by 0.75 and opacity by 0.04 per 50 ms tick, clamped at zero. From 32 and
        /// 1 it takes about 43 ticks for height and 25 for opacity, and it stops only when both
        /// reach zero.
        /// </summary>
        private void fadeOutTimer_Tick(object sender, EventArgs e)
        {
            if (label5.Height > 0)
            {
                if (label5.Height > 0.75)
                {
                    label5.Height -= 0.75;
                }
                else
                {
                    label5.Height = 0;
                }
            }
            if (label5.Opacity > 0)
            {
                if (label5.Opacity > 0.04f)
                {
                    label5.Opacity -= 0.04f;
                }
                else
                {
                    label5.Opacity = 0;
                }
            }
            if (label5.Height <= 0 && label5.Opacity <= 0)
            {
                fadeOutTimer.Stop();
                label5.Height = label5.Opacity = 0;

                upNextState = UpNextState.AnimationEnded;
                // Set only by the media-failed handler, so a failed load raises MovieEnded once,
                // after the banner has faded out.
                if(fireMovieEndedEventAfterFailedLoadUpAndUpNextStateShown)
                {
                    fireMovieEndedEventAfterFailedLoadUpAndUpNextStateShown = false;
                    fireMovieEndedEvent();
                }
            }
        }
        /// <summary>
        /// Resets the banner, loads the source in manual mode with the saved volume, and marks the
        /// matching playlist entry as played. Playback waits for Play.
        /// </summary>
        public void LoadMovie(string source)
        {
            slider1.IsEnabled = true;
            upNextState = UpNextState.Hidden;

            errorLabel.Visibility = System.Windows.Visibility.Hidden;
            // Subscribed once, however many movies the control loads.
            mediaElement1.BufferingStarted -= new RoutedEventHandler(mediaElement1_BufferingStarted);
            mediaElement1.BufferingStarted += new RoutedEventHandler(mediaElement1_BufferingStarted);
            mediaElement1.Source = new Uri(source);
            // In Manual mode the element plays only when Play is called.
            mediaElement1.LoadedBehavior = MediaState.Manual;
            mediaElement1.Volume = GetMediaVolume();

            mediaElement1.Position = TimeSpan.FromDays(1);
            mediaElement1.Position = TimeSpan.FromSeconds(0);

            if(playListPlaybackStates != null)
            {
                for(int i = 0; i < playListPlaybackStates.Count; i++)
                {
                    // Only "ssm" is replaced here, so the match works when the source uses the
                    // same path separators as the playlist entry. Only the first match is marked.
                    if(source.EndsWith(playListPlaybackStates[i].Item1[0].Replace("ssm", "mov")))
                    {
                        playListPlaybackStates[i].Item2 = true;
                        break;
                    }
                }
            }
        }
        private void mediaElement1_Loaded(object sender, RoutedEventArgs e)
        {
            label3.Visibility = System.Windows.Visibility.Hidden;

            if(fullscreen)
            {
                fireFullscreenChange(true);
            }
        }
        /// <summary>
        /// Raised by the media element whenever it starts buffering. The shared timer then polls
        /// buffering progress once a second.
        /// </summary>
        private void mediaElement1_BufferingStarted(object sender, RoutedEventArgs e)
        {
            // One buffering timer serves every buffering start.
            if (bufferingTimer == null)
            {
                bufferingTimer = new System.Windows.Forms.Timer();
                bufferingTimer.Interval = 1000;
                bufferingTimer.Tick += new EventHandler(bufferingTimer_Tick);
            }
            bufferingTimer.Start();
        }
        private void bufferingTimer_Tick(object sender, EventArgs e)
        {
            // DownloadProgress runs from 0 to 1. While buffering, the next branch overwrites it
            // with a 0–100 percent value.
            progressBar1.Value = mediaElement1.DownloadProgress;
            if (mediaElement1.IsBuffering)
            {
                progressBar2.Visibility = label2.Visibility = System.Windows.Visibility.Visible;
                // The assignment sets the bar and the label text at once. A BufferingProgress of
                // 0.45 shows "Buffering: 45%".
                label2.Content = "Buffering: " + (progressBar2.Value = (mediaElement1.BufferingProgress * 100)) + "%";
                progressBar1.Value = (int)(mediaElement1.DownloadProgress * 100);
            }
            else
            {
                progressBar2.Visibility = label2.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void errorLabel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            errorLabel.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// image1's source doubles as the play/pause state that image1_MouseUp reads. label4 is the
        /// paused overlay.
        /// </summary>
        public void Play()
        {
            image1.Source = pauseBmp;
            mediaElement1.Play();
            positionTimer.Start();
            isPlaying = true;

            label4.Visibility = System.Windows.Visibility.Hidden;
        }
        public void Stop()
        {
            image1.Source = playBmp;
            // Pauses instead of stopping, so the position stays and Play resumes from it.
            mediaElement1.Pause();
            positionTimer.Stop();
            isPlaying = false;
            
            label4.Visibility = System.Windows.Visibility.Visible;
            
        }
        /// <summary>
        /// Runs every 100 ms while playing and is also called once when the media ends to show the
        /// final position.
        /// </summary>
        private void positionTimer_Tick(object sender, EventArgs e)
        {
            if (!sliderStartDrag)
            {
                tickSliderChange = true;
                // Maps position to slider units. At 30 s of 120 s with Maximum 100 the slider goes
                // to 25. The flag around this write keeps slider1_ValueChanged from treating it as
                // a seek.
                slider1.Value = (int)((mediaElement1.Position.TotalMilliseconds / mediaDuration.TotalMilliseconds) * (float)slider1.Maximum);
                tickSliderChange = false;
            }
            string s = String.Format("{0:0.00}", mediaElement1.Position.TotalSeconds) + " / " + String.Format("{0:0.00}", mediaDuration.TotalSeconds);

            // The progress bar holds percent played, and the banner thresholds below depend on it.
            progressBar1.Value = (slider1.Value / slider1.Maximum) * 100;

            fireMoviePositionChange(s);
            label1.Content = s;

            // The banner may appear only between 76% and 90% and only from Hidden. After a
            // fade-out the state is AnimationEnded, so it won't show again unless a seek below 70%
            // resets it.
            if ((progressBar1.Value > 76) && (progressBar1.Value < 90) && (upNextState == UpNextState.Hidden) && (playListPlaybackStates != null))
            {
                ShowNextMovieTrailerTitle();
            }
            else if(((upNextState == UpNextState.FullyVisible)&& (fullyVisibleSecondsPassed > calculatedUpNextVisiblityDelay))
                || ((upNextState == UpNextState.FadingIn || upNextState == UpNextState.FullyVisible) && progressBar1.Value > 90))
            {
                fullyVisibleDelayTimer.Stop();

                // If nothing is visible the state is left as is, so this branch is checked again
                // on the next tick.
                if (label5.Height > 0 || label5.Opacity > 0)
                {
                    upNextState = UpNextState.FadingOut;
                    fadeInTimer.Stop();
                    fadeOutTimer.Start();
                }
            }
        }
        /// <summary>
        /// Used on both the near-end path and the failed-load path. Callers make sure the playlist
        /// is set first.
        /// </summary>
        private void ShowNextMovieTrailerTitle()
        {
            label5.Height = 0;

            string nextMovieTitle = GetNextUnloadedSourceMovieTitle();
            if(nextMovieTitle == null)
            {
                // With every entry played there is nothing to announce, so the banner is blocked
                // for the rest of this movie.
                upNextState = UpNextState.AnimationEnded;
                return;
            }
            label5.Content = "Up Next... " + nextMovieTitle;
            upNextState = UpNextState.FadingIn;
            fadeInTimer.Start();
        }
        private void fireMoviePositionChange(string mp)
        {
            if (MoviePositionChanged != null)
            {
                MoviePositionChanged(mp);
            }
        }
        /// <summary>
        /// Passes the first unplayed entry's path and title, or two nulls when none is left or no
        /// playlist is set.
        /// </summary>
        private void fireMovieEndedEvent()
        {
            if (MovieEnded != null)
            {
                Pair<string, string> p = GetNextUnloadedSourceMovieDetails();
                if (p != null)
                {
                    MovieEnded(p.Item1, p.Item2);
                }
                else
                {
                    MovieEnded(null, null);
                }
            }
        }
        /// <summary>
        /// Toggles by comparing against the cached play bitmap, which is the same BitmapImage
        /// instance assigned in the constructor and in Stop.
        /// </summary>
        private void image1_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (image1.Source == playBmp)
            {
                Play();
            }
            else
            {
                Stop();
            }
        }
        /// <summary>
        /// Also called with null arguments when a drag ends. The arguments are never read.
        /// </summary>
        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!tickSliderChange)
            {
                if (!sliderStartDrag)
                {
                    Duration dur = mediaElement1.NaturalDuration;

                    if (dur.HasTimeSpan)
                    {
                        // Seeks to the same fraction of the natural duration as the slider. Value
                        // 50 of Maximum 100 on a 120 s movie gives 60 s.
                        mediaElement1.Position = new TimeSpan((long)((double)((float)slider1.Value / (float)slider1.Maximum) * mediaElement1.NaturalDuration.TimeSpan.Ticks));
                        // A seek back below 70% makes the banner eligible to show again when
                        // playback passes 76%.
                        if(((slider1.Value / slider1.Maximum) * 100) < 70)
                        {
                            upNextState = UpNextState.Hidden;
                        }
                    }
                }
            }
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            grid1.Width = e.NewSize.Width;
            grid1.Height = e.NewSize.Height;
        }
        private void slider1_GotMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            sliderStartDrag = true;
        }
        /// <summary>
        /// Releasing the thumb applies the position from the drag as a single seek.
        /// </summary>
        private void slider1_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            sliderStartDrag = false;
            slider1_ValueChanged(null, null);
        }
        private void fireFullscreenChange(bool fullscreen)
        {
            if (FullscreenChanged != null)
            {
                FullscreenChanged(fullscreen);
            }
        }
        private void image2_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            fireFullscreenChange(fullscreen = !fullscreen);
        }
        private void fireOptimalSizeClicked(System.Drawing.Size dim)
        {
            if (OptimalSizeClicked != null)
            {
                OptimalSizeClicked(dim);
            }
        }
        /// <summary>
        /// Clears the fullscreen flag and asks the host to size to the video's natural width and
        /// height.
        /// </summary>
        private void image3_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            fullscreen = false;
            fireOptimalSizeClicked(new System.Drawing.Size(mediaElement1.NaturalVideoWidth, mediaElement1.NaturalVideoHeight));
        }
        /// <summary>
        /// Fires once, 5.6 s after a failed load, and starts the banner fade-out. When the fade-out
        /// finishes, MovieEnded is raised.
        /// </summary>
        private void fadeOutDelayTimer_Tick(object sender, EventArgs e)
        {
            fadeInTimer.Stop();
            fadeOutDelayTimer.Stop();
            upNextState = UpNextState.FadingOut;
            fadeOutTimer.Start();
            fadeOutDelayTimer.Dispose();
        }
        /// <summary>
        /// Shows the error message. With a playlist set, it also announces the next entry and
        /// arranges for MovieEnded after the banner fades.
        /// </summary>
        private void mediaElement1_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            slider1.IsEnabled = true;
            label3.Visibility = System.Windows.Visibility.Hidden;
            errorLabel.Visibility = System.Windows.Visibility.Visible;
            errorLabel.Content = "Error loading media.\nReason: " + e.ErrorException.Message + "\n\nClick here to close message.";

            if (playListPlaybackStates != null)
            {
                fireMovieEndedEventAfterFailedLoadUpAndUpNextStateShown = true;
                ShowNextMovieTrailerTitle();
                
                fadeOutDelayTimer = new System.Windows.Forms.Timer();
                fadeOutDelayTimer.Interval = 5600;
                fadeOutDelayTimer.Tick += new EventHandler(fadeOutDelayTimer_Tick);
                fadeOutDelayTimer.Start();
            }
        }
        /// <summary>
        /// Toggles the volume slider and its backing rectangle, first syncing the slider to the
        /// current volume (0–1 shown as 0–100). Hiding it saves the volume through
        /// slider2_IsVisibleChanged.
        /// </summary>
        private void mediaElement1_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            slider2.Value = mediaElement1.Volume * 100;
            rectangle1.Visibility = slider2.Visibility = (slider2.Visibility == Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
        }
        private void slider2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            mediaElement1.Volume = (float)slider2.Value / 100f;
        }
        private void image4_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mediaElement1_MouseRightButtonUp(null, null);
        }
        private void slider2_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mediaElement1_MouseRightButtonUp(null, null);
        }
        /// <summary>
        /// These lookups return the first entry not yet loaded, in playlist order, or null.
        /// </summary>
        private string GetNextUnloadedSource()
        {
            foreach(Pair<string[], bool> p in playListPlaybackStates)
            {
                if(!p.Item2)
                {
                    return p.Item1[0];
                }
            }
            return null;
        }
        private string GetNextUnloadedSourceMovieTitle()
        {
            foreach(Pair<string[], bool> p in playListPlaybackStates)
            {
                if(!p.Item2)
                {
                    return p.Item1[1];
                }
            }
            return null;
        }
        private Pair<string, string> GetNextUnloadedSourceMovieDetails()
        {
            if (playListPlaybackStates == null)
            {
                return null;
            }
            foreach (Pair<string[], bool> p in playListPlaybackStates)
            {
                if (!p.Item2)
                {
                    return new Pair<string, string>(p.Item1[0], p.Item1[1]);
                }
            }
            return null;
        }
        bool fireMovieEndedEventAfterFailedLoadUpAndUpNextStateShown = false;
        /// <summary>
        /// The media element is stopped, the final position is shown, and playback is set to paused
        /// through the play button. The banner is reset and the next entry is reported.
        /// </summary>
        private void mediaElement1_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement1.Stop();
            positionTimer_Tick(null, null);
            // Playback was running, so this toggle runs Stop, which shows label4. The next line
            // hides that paused overlay again.
            image1_MouseUp(null, null);
            label4.Visibility = System.Windows.Visibility.Hidden;
            upNextState = UpNextState.Hidden;
            fireMovieEndedEvent();
        }

        /// <summary>
        /// Unless fullscreen, the host is first asked to fit the video's natural size.
        /// </summary>
        private void mediaElement1_MediaOpened_1(object sender, RoutedEventArgs e)
        {
            if(!fullscreen)
            {
                image3_MouseUp(null, null);
            }

            Duration dur2 = mediaElement1.NaturalDuration;

            if (dur2.HasTimeSpan)
            {
                // Without a known duration, mediaDuration keeps its previous value.
                mediaDuration = mediaElement1.NaturalDuration.TimeSpan;
            }
        }
        /// <summary>
        /// Returns the "wpfMediaVol" value from the per-version key under the current user, parsed
        /// as a float, or 0.75 when the value is absent.
        /// </summary>
        private float GetMediaVolume()
        {
            RegistryKey appKey = Registry.CurrentUser;
            appKey = appKey.OpenSubKey("Software\\MireNex\\MireNex\\" + MainForm.ApplicationProductVersion, false);
            object val = appKey.GetValue("wpfMediaVol");
            appKey.Close();
            if(val != null)
            {
                return float.Parse(val.ToString());
            }
            return 0.75F;
        }
        /// <summary>
        /// Showing the slider reloads the saved volume into the element and the slider. Hiding it
        /// writes the element's current volume back to the registry.
        /// </summary>
        private void slider2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (slider2.IsVisible)
            {
                slider2.Value = (mediaElement1.Volume = GetMediaVolume())* 100;
            }
            else
            {
                RegistryKey appKey = Registry.CurrentUser;
                appKey = appKey.OpenSubKey("Software\\MireNex\\MireNex\\" + MainForm.ApplicationProductVersion, true);
                appKey.SetValue("wpfMediaVol", mediaElement1.Volume);
                appKey.Close();
            }
        }
        /// <summary>
        /// A left click on the video toggles playback, using isPlaying and not the button image.
        /// </summary>
        private void mediaElement1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (!isPlaying)
                {
                    Play();
                }
                else
                {
                    Stop();
                }
            }
        }
        private void label4_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Play();
        }

        private void label5_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click dismisses the banner at once. AnimationEnded keeps positionTimer_Tick from
            // showing it again.
            if(upNextState != UpNextState.Hidden && upNextState != UpNextState.AnimationEnded)
            {
                upNextState = UpNextState.AnimationEnded;
                fadeInTimer.Stop();
                fadeOutTimer.Stop();

                label5.Height = label5.Opacity = 0;
            }
        }

        /// <summary>
        /// Skips 10 slider units. Closer than that to the end, it moves 40% of the remaining
        /// distance instead: Value 95 of 100 becomes 97. The value change then seeks through
        /// slider1_ValueChanged.
        /// </summary>
        private void image5_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (slider1.Value + 10 < slider1.Maximum)
            {
                slider1.Value += 10;
            }
            else
            {
                slider1.Value += (slider1.Maximum - slider1.Value) / 2.5;
            }
        }
        
        /// <summary>
        /// Jumping to Maximum seeks to the full natural duration through slider1_ValueChanged.
        /// </summary>
        private void image6_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            slider1.Value = slider1.Maximum;
        }
    }
}
