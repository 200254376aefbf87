using System;
using System.IO;
using System.Windows.Forms;

namespace MireNex.Forms
{
    /// <summary>
    /// Plays a trailer in MediaPlaybackControl. The WPF control is made only inside
    /// InitializePlayer, never kept in a field, so CheckMovie works where WPF is missing.
    /// </summary>
    public class MoviePreviewForm : Form
    {
        private static readonly string[] movieAtoms = { "ftyp", "moov", "mdat", "free", "wide", "skip", "pnot" };

        public MoviePreviewForm(string movieFile, string title, bool autoPlay)
        {
            Text = title.Replace("\n", " ");
            ClientSize = new System.Drawing.Size(640, 400);
            InitializePlayer(movieFile, autoPlay);
        }

        private void InitializePlayer(string movieFile, bool autoPlay)
        {
            MediaPlaybackControl player = new MediaPlaybackControl();
            System.Windows.Forms.Integration.ElementHost host = new System.Windows.Forms.Integration.ElementHost();
            host.Dock = DockStyle.Fill;
            host.Child = player;
            Controls.Add(host);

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
