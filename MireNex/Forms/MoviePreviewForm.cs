using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MireNex.Forms
{
    /// <summary>
    /// Plays a trailer in MediaPlaybackControl. The WPF control is made only inside
    /// InitializePlayer and kept only as an object, so CheckMovie works where WPF is missing.
    /// </summary>
    public class MoviePreviewForm : Form
    {
        private static readonly string[] movieAtoms = { "ftyp", "moov", "mdat", "free", "wide", "skip", "pnot" };

        private object player;

        public MoviePreviewForm(string movieFile, string title, bool autoPlay)
        {
            Text = title.Replace("\n", " ");
            ClientSize = new System.Drawing.Size(640, 400);
            InitializePlayer(movieFile, autoPlay);
        }

        /// <summary>
        /// The trailers played in turn after this one: {trailer file, title} entries, passed on to the player.
        /// </summary>
        public List<string[]> PlayList
        {
            set { ((MediaPlaybackControl)player).PlayList = value; }
        }

        private void InitializePlayer(string movieFile, bool autoPlay)
        {
            MediaPlaybackControl player = new MediaPlaybackControl();
            this.player = player;
            System.Windows.Forms.Integration.ElementHost host = new System.Windows.Forms.Integration.ElementHost();
            host.Dock = DockStyle.Fill;
            host.Child = player;
            Controls.Add(host);
            player.FullscreenChanged += player_FullscreenChanged;
            player.OptimalSizeClicked += player_OptimalSizeClicked;
            player.MovieEnded += player_MovieEnded;

            LoadMovie(movieFile, autoPlay);
        }

        private void LoadMovie(string movieFile, bool autoPlay)
        {
            MediaPlaybackControl player = (MediaPlaybackControl)this.player;
            string source = movieFile;
            if (!Uri.IsWellFormedUriString(movieFile, UriKind.Absolute))
            {
                // A downloaded .ssm trailer is played from its copy named .mov.
                if (movieFile.EndsWith(".ssm"))
                {
                    source = movieFile.Substring(0, movieFile.Length - 3) + "mov";
                    File.Copy(movieFile, source, true);
                }
                source = Path.GetFullPath(source);
            }

            player.LoadMovie(source);
            if (autoPlay)
                player.Play();
        }

        private void player_FullscreenChanged(bool fullscreen)
        {
            FormBorderStyle = fullscreen ? FormBorderStyle.None : FormBorderStyle.Sizable;
            WindowState = fullscreen ? FormWindowState.Maximized : FormWindowState.Normal;
        }

        private void player_OptimalSizeClicked(System.Drawing.Size dim)
        {
            // The player has left full screen, so the window does too before it takes the size.
            player_FullscreenChanged(false);
            ClientSize = dim;
        }

        private void player_MovieEnded(string nextMovieTrailerFilename, string nextMovieTitle)
        {
            // Null when the play list has no trailer left.
            if (nextMovieTrailerFilename == null)
                return;

            Text = nextMovieTitle;
            LoadMovie(nextMovieTrailerFilename, true);
        }

        /// <summary>
        /// True when the file exists and begins with a QuickTime/MPEG-4 atom, so an error page saved
        /// in place of a trailer is told apart.
        /// </summary>
        public static bool CheckMovie(string movieFile)
        {
            if (movieFile == null || !File.Exists(movieFile))
                return false;

            byte[] head = new byte[8];
            using (FileStream fs = File.OpenRead(movieFile))
                if (fs.Read(head, 0, 8) < 8)
                    return false;

            return Array.IndexOf(movieAtoms, System.Text.Encoding.ASCII.GetString(head, 4, 4)) > -1;
        }
    }
}
