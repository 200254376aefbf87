/*
 * Shows a window that fetches a list of HD trailers, resumes or creates a saved download state for
 * each one, and lists them in an owner-drawn ListView with poster, progress, status and quality
 * columns. LoadTrailerList builds everything the handlers depend on: the title-to-index map read
 * from and written to index.tfi, the per-trailer HDTrailerStateInfo objects kept in each row's
 * Tag, and the completed-downloads list. A DispatcherTimer then ticks every 3 seconds, refreshes
 * the toolbar counters and starts one randomly picked stopped trailer while fewer than
 * maxSimulDownloads are running. Finished downloads are added to the completed list and announced
 * through DownloadEntryAdded, and progress text goes out through StatusUpdated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Windows.Threading;
using MireNex.HDTrailers;
using MireNex.Properties;

namespace MireNex.Forms
{
	public class TrailerAutoDownloaderForm : Form
	{
		private IContainer components;
		private ListView listView1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem downloadTrailerToolStripMenuItem;
		private ToolStripMenuItem downloadQualityToolStripMenuItem;
		private ToolStripMenuItem showMovieToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStrip toolStrip1;
		private ToolStripButton toolStripButton1;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton toolStripButton2;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem removeTrailerToolStripMenuItem;
		private ToolStripLabel toolStripLabel1;
		private ToolStripLabel completedDownloadsToolStrip;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripLabel toolStripLabel2;
		private ToolStripLabel downloadingTrailersToolStrip;
		private ToolStripMenuItem previewTrailerInBufferedModeToolStripMenuItem;
		private ToolStripMenuItem pToolStripMenuItem;
		private ToolStripMenuItem pToolStripMenuItem1;
		private ToolStripMenuItem pToolStripMenuItem2;

		/// <summary>
		/// Quality given to trailers that have no entry in index.tfi yet; the parameterless
		/// constructor leaves it at the enum's default value.
		/// </summary>
		private DownloadQuality trailerDefaultDownloadQuality;
		/// <summary>
		/// Stays null until ActivateTrailerDownloadKickStarterTimer runs, which is why Shown and
		/// FormClosing test it before use.
		/// </summary>
		private DispatcherTimer kickStarterTimer;
		/// <summary>
		/// Both fonts are created in the Load handler and used by listView1_DrawSubItem for every
		/// cell except the poster.
		/// </summary>
		private Font verdana10;
		private Font verdana10Bold;
		/// <summary>
		/// Maps trailer titles to numeric file indices and records trashed indices; it is loaded
		/// from and saved back to index.tfi.
		/// </summary>
		private TrailerFileIndexCollection fileIndexCollection;
		/// <summary>
		/// Each entry is { movie source, title }, so index 1 is the title used for matching on
		/// removal; null until LoadTrailerList reaches its listing step.
		/// </summary>
		private List<string[]> completedDownloadsList;
		/// <summary>
		/// Last text passed to fireStatusUpdate; LoadTrailerList appends to it to build compound
		/// status lines.
		/// </summary>
		private string status;
		private bool loaded;
		private bool failedInit;
		private bool isClosing;
		private bool isLoading;
		/// <summary>
		/// Cap checked by ForceRandomTrailerDownloadKickStart; the constructor sets it to 3 and
		/// MaxSimulataneousDownloads can overwrite it.
		/// </summary>
		private int maxSimulDownloads;

		/// <summary>
		/// Fraction of the list view width for each column by display index; entry 2 is not used
		/// because the poster column has a fixed width. Example: a 732 pixel wide list gives column
		/// 1 (int)(0.30 * 732) = 219 pixels.
		/// </summary>
		private readonly float[] colWidths = new float[] { 0.04f, 0.30f, 0.20f, 0.15f, 0.15f, 0.15f };

		/// <summary>
		/// Disposes the designer container, which owns contextMenuStrip1 because the strip was
		/// created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Columns are added as header1, header2, header4, header3, header5, header6, so display
		/// index 2 is the cover image and index 3 is progress, matching the indices tested in
		/// listView1_DrawSubItem. Double-clicking a row runs the same handler as Preview Trailer,
		/// and the buffered-preview item gets its submenu and handlers only in
		/// contextMenuStrip1_Opening.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			var resources = new ComponentResourceManager(typeof(TrailerAutoDownloaderForm));
			this.listView1 = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.columnHeader2 = new ColumnHeader();
			this.columnHeader4 = new ColumnHeader();
			this.columnHeader3 = new ColumnHeader();
			this.columnHeader5 = new ColumnHeader();
			this.columnHeader6 = new ColumnHeader();
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.showMovieToolStripMenuItem = new ToolStripMenuItem();
			this.previewTrailerInBufferedModeToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.downloadTrailerToolStripMenuItem = new ToolStripMenuItem();
			this.downloadQualityToolStripMenuItem = new ToolStripMenuItem();
			this.pToolStripMenuItem = new ToolStripMenuItem();
			this.pToolStripMenuItem1 = new ToolStripMenuItem();
			this.pToolStripMenuItem2 = new ToolStripMenuItem();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.removeTrailerToolStripMenuItem = new ToolStripMenuItem();
			this.toolStrip1 = new ToolStrip();
			this.toolStripButton1 = new ToolStripButton();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.toolStripButton2 = new ToolStripButton();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.toolStripLabel1 = new ToolStripLabel();
			this.completedDownloadsToolStrip = new ToolStripLabel();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.toolStripLabel2 = new ToolStripLabel();
			this.downloadingTrailersToolStrip = new ToolStripLabel();
			this.contextMenuStrip1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Activation = ItemActivation.OneClick;
			this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listView1.BorderStyle = BorderStyle.FixedSingle;
			this.listView1.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader4, this.columnHeader3, this.columnHeader5, this.columnHeader6 });
			this.listView1.ContextMenuStrip = this.contextMenuStrip1;
			this.listView1.Font = new Font("Segoe UI", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.Location = new Point(0, 28);
			this.listView1.Name = "listView1";
			this.listView1.Size = new Size(732, 479);
			this.listView1.TabIndex = 1;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = View.Details;
			this.listView1.SizeChanged += listView1_SizeChanged;
			this.listView1.DoubleClick += showMovieToolStripMenuItem_Click;
			// 
			// column headers
			// 
			this.columnHeader1.Text = "#";
			this.columnHeader2.Text = "Trailer Title";
			this.columnHeader4.Text = "Movie Cover Image";
			this.columnHeader3.Text = "Progress";
			this.columnHeader5.Text = "Download Status";
			this.columnHeader6.Text = "Download Quality";
			this.columnHeader6.Width = 127;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.showMovieToolStripMenuItem, this.previewTrailerInBufferedModeToolStripMenuItem, this.toolStripSeparator1, this.downloadTrailerToolStripMenuItem, this.downloadQualityToolStripMenuItem, this.toolStripSeparator4, this.removeTrailerToolStripMenuItem });
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new Size(263, 238);
			this.contextMenuStrip1.Opening += contextMenuStrip1_Opening;
			// 
			// showMovieToolStripMenuItem
			// 
			this.showMovieToolStripMenuItem.Image = Resources.play;
			this.showMovieToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			this.showMovieToolStripMenuItem.Name = "showMovieToolStripMenuItem";
			this.showMovieToolStripMenuItem.Size = new Size(262, 40);
			this.showMovieToolStripMenuItem.Text = "Preview Trailer";
			this.showMovieToolStripMenuItem.Click += showMovieToolStripMenuItem_Click;
			// 
			// previewTrailerInBufferedModeToolStripMenuItem
			// 
			this.previewTrailerInBufferedModeToolStripMenuItem.Image = Resources.trailer_download_32;
			this.previewTrailerInBufferedModeToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			this.previewTrailerInBufferedModeToolStripMenuItem.Name = "previewTrailerInBufferedModeToolStripMenuItem";
			this.previewTrailerInBufferedModeToolStripMenuItem.Size = new Size(262, 40);
			this.previewTrailerInBufferedModeToolStripMenuItem.Text = "Preview Trailer in Buffered Mode";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(259, 6);
			// 
			// downloadTrailerToolStripMenuItem
			// 
			this.downloadTrailerToolStripMenuItem.CheckOnClick = true;
			this.downloadTrailerToolStripMenuItem.Image = Resources.resume;
			this.downloadTrailerToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			this.downloadTrailerToolStripMenuItem.Name = "downloadTrailerToolStripMenuItem";
			this.downloadTrailerToolStripMenuItem.Size = new Size(262, 40);
			this.downloadTrailerToolStripMenuItem.Text = "Resume/Pause Trailer";
			this.downloadTrailerToolStripMenuItem.Click += downloadTrailerToolStripMenuItem_Click;
			// 
			// downloadQualityToolStripMenuItem
			// 
			this.downloadQualityToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.pToolStripMenuItem, this.pToolStripMenuItem1, this.pToolStripMenuItem2 });
			this.downloadQualityToolStripMenuItem.Image = Resources.HD__x32;
			this.downloadQualityToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			this.downloadQualityToolStripMenuItem.Name = "downloadQualityToolStripMenuItem";
			this.downloadQualityToolStripMenuItem.Size = new Size(262, 40);
			this.downloadQualityToolStripMenuItem.Text = "Download Quality";
			this.downloadQualityToolStripMenuItem.DropDownOpening += downloadQualityToolStripMenuItem_DropDownOpening;
			// 
			// pToolStripMenuItem
			// 
			this.pToolStripMenuItem.Name = "pToolStripMenuItem";
			this.pToolStripMenuItem.Size = new Size(152, 22);
			this.pToolStripMenuItem.Text = "480p";
			this.pToolStripMenuItem.Click += pToolStripMenuItem_Click;
			// 
			// pToolStripMenuItem1
			// 
			this.pToolStripMenuItem1.Name = "pToolStripMenuItem1";
			this.pToolStripMenuItem1.Size = new Size(152, 22);
			this.pToolStripMenuItem1.Text = "720p";
			this.pToolStripMenuItem1.Click += pToolStripMenuItem_Click;
			// 
			// pToolStripMenuItem2
			// 
			this.pToolStripMenuItem2.Name = "pToolStripMenuItem2";
			this.pToolStripMenuItem2.Size = new Size(152, 22);
			this.pToolStripMenuItem2.Text = "1080p";
			this.pToolStripMenuItem2.Click += pToolStripMenuItem_Click;
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new Size(259, 6);
			// 
			// removeTrailerToolStripMenuItem
			// 
			this.removeTrailerToolStripMenuItem.Image = Resources.Remove_32;
			this.removeTrailerToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
			this.removeTrailerToolStripMenuItem.Name = "removeTrailerToolStripMenuItem";
			this.removeTrailerToolStripMenuItem.Size = new Size(262, 40);
			this.removeTrailerToolStripMenuItem.Text = "Remove Trailer";
			this.removeTrailerToolStripMenuItem.Click += removeTrailerToolStripMenuItem_Click;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.toolStripButton1, this.toolStripSeparator3, this.toolStripButton2, this.toolStripSeparator2, this.toolStripLabel1, this.completedDownloadsToolStrip, this.toolStripSeparator5, this.toolStripLabel2, this.downloadingTrailersToolStrip });
			this.toolStrip1.Location = new Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size(732, 25);
			this.toolStrip1.TabIndex = 2;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.BackColor = SystemColors.InactiveCaption;
			this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.toolStripButton1.Image = (Image)resources.GetObject("toolStripButton1.Image");
			this.toolStripButton1.ImageTransparentColor = Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Size = new Size(114, 22);
			this.toolStripButton1.Text = "Stop All Downloads";
			this.toolStripButton1.Click += toolStripButton1_Click;
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new Size(6, 25);
			// 
			// toolStripButton2
			// 
			this.toolStripButton2.BackColor = SystemColors.InactiveCaption;
			this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Text;
			this.toolStripButton2.Image = (Image)resources.GetObject("toolStripButton2.Image");
			this.toolStripButton2.ImageTransparentColor = Color.Magenta;
			this.toolStripButton2.Name = "toolStripButton2";
			this.toolStripButton2.Size = new Size(165, 22);
			this.toolStripButton2.Text = "Hide Trailer AutoDownloader";
			this.toolStripButton2.Click += toolStripButton2_Click;
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(6, 25);
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Font = new Font("Segoe UI", 9f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.toolStripLabel1.Name = "toolStripLabel1";
			this.toolStripLabel1.Size = new Size(138, 22);
			this.toolStripLabel1.Text = "Completed Downloads: ";
			// 
			// completedDownloadsToolStrip
			// 
			this.completedDownloadsToolStrip.Name = "completedDownloadsToolStrip";
			this.completedDownloadsToolStrip.Size = new Size(12, 22);
			this.completedDownloadsToolStrip.Text = "-";
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new Size(6, 25);
			// 
			// toolStripLabel2
			// 
			this.toolStripLabel2.Font = new Font("Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
			this.toolStripLabel2.Name = "toolStripLabel2";
			this.toolStripLabel2.Size = new Size(131, 22);
			this.toolStripLabel2.Text = "Trailers Downloading: ";
			// 
			// downloadingTrailersToolStrip
			// 
			this.downloadingTrailersToolStrip.Name = "downloadingTrailersToolStrip";
			this.downloadingTrailersToolStrip.Size = new Size(12, 22);
			this.downloadingTrailersToolStrip.Text = "-";
			// 
			// TrailerAutoDownloaderForm
			// 
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(732, 507);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.listView1);
			this.Name = "TrailerAutoDownloaderForm";
			this.Text = "Trailer Auto Downloader";
			this.FormClosing += TrailerAutoDownloaderForm_FormClosing;
			this.Load += TrailerAutoDownloaderForm_Load;
			this.Shown += TrailerAutoDownloaderForm_Shown;
			this.SizeChanged += TrailerAutoDownloaderForm_SizeChanged;
			this.contextMenuStrip1.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The simultaneous download cap is set after the controls exist; the quality constructor
		/// chains here first.
		/// </summary>
		public TrailerAutoDownloaderForm()
		{
			InitializeComponent();

			// Setup maximum simultaneous downloads. Can be set to any value less than total number of trailers found.
			maxSimulDownloads = 3;
		}

		/// <summary>
		/// Runs the parameterless constructor first, so the controls and the cap of 3 are in place
		/// before the quality is stored.
		/// </summary>
		public TrailerAutoDownloaderForm(DownloadQuality trailerDefaultDownloadQuality) :
			this()
		{
			this.trailerDefaultDownloadQuality = trailerDefaultDownloadQuality;
		}

		/// <summary>
		/// Returns list of download done. A list containing 
		/// movie source and title is a set representing a single movie.
		/// </summary>
		public List<string[]> CompletedDownloadsList
		{
			// Hands out the live list rather than a copy, so callers see later additions and
			// removals.
			get { return completedDownloadsList; }
		}

		public int MaxSimulataneousDownloads
		{
			set { maxSimulDownloads = value; }
		}

		/// <summary>
		/// Returns an available trailer download file name index
		/// </summary>
		/// <returns>Trailer file name index</returns>
		public static int GetNextTrailerIndex(DownloadQuality quality)
		{
			// Walks indices upward from 0, checking the trlmov file for the three DownloadQuality
			// values 0 to 2, and returns the first index where one pass finds none of the files.
			// Because ctr grows inside the quality loop, later qualities in the same pass are
			// checked against the already advanced index.
			int ctr = 0;
			while (true)
			{
				bool fileExists = false;
				for (int q = 0; q < 3; q++)
					if (File.Exists(GetTrailerMovieNameByIndex(ctr, (DownloadQuality)q)))
					{
						ctr++;
						fileExists = true;
					}

				if (!fileExists)
					break;
			}
			return ctr;
		}

		public static string GetTrailerMovieNameByIndex(int index, DownloadQuality quality)
		{
			// Builds a path relative to the working directory from the enum member's name.
			// Example: index 4 with DownloadQuality.Q720p gives trailers\trlmov4_Q720p.ssm.
			return "trailers\\trlmov" + index + "_" + quality + ".ssm";
		}

		#region Status Update Events

		public delegate void StatusUpdateEventHandler(string status);

		public event StatusUpdateEventHandler StatusUpdated;

		/// <summary>
		/// The status is stored before handlers run, so the next call can build on it even when
		/// nobody has subscribed.
		/// </summary>
		private void fireStatusUpdate(string status)
		{
			this.status = status;

			if (StatusUpdated != null)
				StatusUpdated(status);
		}

		public bool HasLoaded
		{
			get { return loaded; }
			set { loaded = value; }
		}

		public bool IsLoading
		{
			get { return isLoading; }
		}

		#endregion

		public int CompletedDownloadsCount
		{
			// Callers such as kickStarterTimer_Tick and the FormClosing handler check
			// completedDownloadsList for null before reading this.
			get { return completedDownloadsList.Count; }
		}

		/// <summary>
		/// Wraps each title at about every 25 characters by turning the space nearest each multiple
		/// of 25 into a newline, which listView1_DrawSubItem then renders as a second line. Title
		/// length never changes, because each insert is followed by removing the space that moved
		/// one place right.
		/// </summary>
		private void InjectNewLineCharsInTitles(HDTrailerListSource trailerList)
		{
			foreach (HDTrailerItem item in trailerList.TrailerList)
				for (int j = 25; j < item.Title.Length; j += 25)
				{
					// LastIndexOf searches backward from j, including j itself, and IndexOf
					// searches forward, giving the closest space on each side.
					int rindex = item.Title.LastIndexOf(' ', j);
					int index = item.Title.IndexOf(' ', j);
					if (rindex < 0 && index < 0)
						break;
					// The earlier space wins only when it is strictly closer or there is no later
					// space; ties go to the later one. Example: a 40-character title with spaces
					// at 22 and 30 has j = 25 and distances 3 and 5, so position 22 becomes the
					// newline.
					if ((rindex > -1 && index > -1 && (j - rindex) < (index - j)) || index < 0)
					{
						item.Title = item.Title.Insert(rindex, "\n");
						item.Title = item.Title.Remove(rindex + 1, 1);
					}
					else
					{
						item.Title = item.Title.Insert(index, "\n");
						item.Title = item.Title.Remove(index + 1, 1);
					}
				}
		}

		/// <summary>
		/// Returns false with failedInit set when no list can be fetched or a saved state file
		/// cannot be read, and true after every trailer is listed and index.tfi is written.
		/// isLoading is true for the whole run so the Load handler does not start a second load.
		/// </summary>
		public bool LoadTrailerList()
		{
			isLoading = true;
			loaded = false;
			fireStatusUpdate("Initializing...");

			if (!Directory.Exists("trailers"))
				Directory.CreateDirectory("trailers");

			// Owner drawing is turned on only here, so the list shows its default drawing until a
			// load has run.
			listView1.OwnerDraw = true;
			listView1.DrawItem += listView1_DrawItem;
			listView1.DrawSubItem += listView1_DrawSubItem;
			listView1.DrawColumnHeader += listView1_DrawColumnHeader;
			// Applies the proportional column widths at once instead of waiting for a resize.
			listView1_SizeChanged(null, null);

			// A small image list sets the row height, so 193 pixel images give every row room for
			// a poster while the 1 pixel width adds almost no horizontal space.
			var imgList = new ImageList();
			imgList.ImageSize = new Size(1, 193);
			listView1.SmallImageList = imgList;

			// Appends to the text set just above, giving "Initializing...[Acquiring Download
			// List]".
			fireStatusUpdate(status + "[Acquiring Download List]");

			HDTrailerListSource trailerList;

			// Check if RSSFeed valid
			try
			{
				// The RSS feed is tried first, and an empty result is thrown as an error so that
				// the blog reader is tried next.
				trailerList = new HDTrailerRSSFeedReader();
				trailerList.AcquireTrailerDownloadList();

				if (trailerList.TrailerList.Count == 0)
					throw new Exception();
			}
			catch
			{
				// Check if blog valid
				try
				{
					// The blog reader's list is accepted even if empty; only an exception here
					// ends the load.
					trailerList = new HDTrailerBlogReader();
					trailerList.AcquireTrailerDownloadList();
				}
				catch
				{
					fireStatusUpdate("Initialization Failed. Try again later.");
					failedInit = true;
					isLoading = false;
					return false;
				}
			}

			failedInit = false;

			// Inject new-line characters in titiles so that titles don't exceed the listview.
			InjectNewLineCharsInTitles(trailerList);

			// Check for '.tfi' file existence
			try
			{
				// A missing or unreadable index.tfi gives an empty collection, so every trailer is
				// then treated as new.
				fileIndexCollection = SerializableObject<TrailerFileIndexCollection>.FromFile("index.tfi");
			}
			catch
			{
				fileIndexCollection = new TrailerFileIndexCollection();
			}

			// Add trailer list to the ui
			completedDownloadsList = new List<string[]>();
			// Collects the file paths returned by ResumeDownload for the current trailers; the
			// cleanup after the loop keeps these files.
			var presentFileDownloadResuming = new List<string>();
			foreach (HDTrailerItem item in trailerList.TrailerList)
			{
				// The status shows the title with any newline inserted by
				// InjectNewLineCharsInTitles.
				fireStatusUpdate("Initializing...(" + item.Title + ")");

				// Note: Trailer index acquired based on movie title.
				var lvi = new ListViewItem(new string[] { listView1.Items.Count.ToString(), item.Title, item.ImageSrc, "0", "n/a", "" });

				// Only the first two strings of the row are shown as text; columns 2 to 5 are
				// painted from the row's HDTrailerStateInfo in listView1_DrawSubItem.
				bool trashed = false;
				HDTrailerStateInfo info = null;
				string resumeFile = null;

				int index;
				// A known title reuses its stored index and reads its state from
				// trailers\tinfo<index>.tfi.
				if ((index = fileIndexCollection.Contains(item.Title)) != -1)
				{
					try
					{
						info = SerializableObject<HDTrailerStateInfo>.FromFile("trailers\\tinfo" + index + ".tfi");

						// Trashed trailers are loaded and subscribed but never tagged or added to
						// the list.
						if (!fileIndexCollection.IsTrashed(index))
						{
							lvi.Tag = info;
							// Resuming gives the path of this trailer's movie file, and the
							// download is stopped again right after, so downloads only start later
							// through ForceRandomTrailerDownloadKickStart.
							resumeFile = info.ResumeDownload(index);

							if (info.Poster == null)
								info.ForcePosterDownload();

							info.StopDownload();
						}
						else
							trashed = true;
					}
					catch
					{
						// delete index.tfi to force recreation of all 'tfi' files.
						try
						{
							// remove 'tfi' and 'ttf' files from trailers folder
							File.Delete("index.tfi");
							RemoveDirectoryAndItsContents("trailers\\");
							fireStatusUpdate("Incorrect file indexing detected. Please try again.");
							isLoading = false;
							failedInit = true;
							return false;
						}
						catch
						{
						}
					}
				}
				else
				{
					// A title not in the index gets a new state with the default quality; Add
					// registers the title and its returned Index names the files for this trailer.
					info = new HDTrailerStateInfo(item, trailerDefaultDownloadQuality);
					lvi.Tag = info;

					resumeFile = info.ResumeDownload(fileIndexCollection.Add(info.Trailer.Title).Index);
					info.StopDownload();

					// The new state is written right away so that a later load finds a tinfo file
					// for the index just added to the collection.
					info.Serialize();
				}

				// Subscribe to events
				info.DownloadProgressChanged += info_DownloadProgressChanged;
				info.DownloadCompleted += info_DownloadCompleted;

				// Display to ui
				if (!trashed)
					listView1.Items.Add(lvi);

				if (resumeFile != null)
					presentFileDownloadResuming.Add(resumeFile);
			}

			// serialize index file
			fileIndexCollection.Serialize("index.tfi");

			// ERASE ILLEGAL TRAILERS
			string[] previews = Directory.GetFiles("trailers", "*.ssm");
			// Deletes .ssm files in the trailers folder that no current trailer resumed and that
			// were created more than 5 days ago.
			foreach (string preview in previews)
				if (!presentFileDownloadResuming.Contains(preview))
					if (DateTime.Now.Subtract(new FileInfo(preview).CreationTime).TotalDays > 5)
						File.Delete(preview);

			fireStatusUpdate("Done. (Running)");
			isLoading = false;
			loaded = true;

			// When the window is minimized or maximized the first download waits for the next
			// timer tick; in the normal state a tick runs at once.
			if (WindowState == FormWindowState.Normal)
			{
				if (Visible)
					listView1.Invalidate();

				kickStarterTimer_Tick(null, null);
				Activate();
			}

			return true;
		}

		/// <summary>
		/// Invalidates only the row whose Tag equals the given state, so progress updates do not
		/// repaint the whole list; if no row matches, nothing happens.
		/// </summary>
		private void ReDrawTrailerRow(HDTrailerStateInfo trailer)
		{
			foreach (ListViewItem lvi in listView1.Items)
			{
				var trailerInfo = (lvi.Tag as HDTrailerStateInfo);
				if (trailerInfo.Equals(trailer))
				{
					listView1.Invalidate(lvi.GetBounds(ItemBoundsPortion.Entire));
					return;
				}
			}
		}

		private void info_DownloadProgressChanged(HDTrailerStateInfo trailer)
		{
			ReDrawTrailerRow(trailer);
		}

		/// <summary>
		/// Deletes files and then recurses into subfolders; the folders themselves stay, and the
		/// first error silently ends the work at that level.
		/// </summary>
		private void RemoveDirectoryAndItsContents(string dir)
		{
			try
			{
				string[] files = Directory.GetFiles(dir);
				foreach (string file in files)
					File.Delete(file);

				string[] dirs = Directory.GetDirectories(dir);
				foreach (string subdir in dirs)
					RemoveDirectoryAndItsContents(subdir);
			}
			catch
			{
				// silently resume operation
			}
		}

		/// <summary>
		/// Failed downloads are not recorded here; the row shows their error state through the draw
		/// handlers.
		/// </summary>
		private void info_DownloadCompleted(string movieSource, HDTrailerStateInfo trailer, bool errorFree)
		{
			// add to completed downloads list
			if (errorFree)
			{
				completedDownloadsList.Add(new[] { movieSource, trailer.Trailer.Title });
				fireDownloadEntryAdded(movieSource, trailer.Trailer.Title);

				// redraw poster and title
				ReDrawTrailerRow(trailer);
			}
		}

		#region Download Entry Added event

		/// <summary>
		/// DiscardTrailer also raises this with both arguments null after removing a completed
		/// entry, so handlers must accept nulls.
		/// </summary>
		public delegate void DownloadEntryAddedEventHandler(string movieSource, string movieTitle);

		public event DownloadEntryAddedEventHandler DownloadEntryAdded;

		private void fireDownloadEntryAdded(string movieSource, string movieTitle)
		{
			if (DownloadEntryAdded != null)
				DownloadEntryAdded(movieSource, movieTitle);
		}

		#endregion

		/// <summary>
		/// Each call creates a new timer and stores it in kickStarterTimer; the first tick comes 3
		/// seconds after Start.
		/// </summary>
		public void ActivateTrailerDownloadKickStarterTimer()
		{
			kickStarterTimer = new DispatcherTimer();
			kickStarterTimer.Interval = new TimeSpan(0, 0, 3);
			kickStarterTimer.Tick += kickStarterTimer_Tick;
			kickStarterTimer.Start();
		}

		/// <summary>
		/// Loads only if nothing is loaded, loading or closing, and starts the timer if this call
		/// or an earlier one loaded the list.
		/// </summary>
		private void TrailerAutoDownloaderForm_Load(object sender, EventArgs e)
		{
			bool success = false;

			// avoid reloading
			if (!loaded && !isLoading && !isClosing)
				success = LoadTrailerList();

			// start kick starter timer if loaded.
			if (success || loaded)
				ActivateTrailerDownloadKickStarterTimer();

			// set fonts
			verdana10 = new Font("Verdana", 10, FontStyle.Regular);
			verdana10Bold = new Font("Verdana", 10, FontStyle.Bold);

			// disable cross thread exceptions
			CheckForIllegalCrossThreadCalls = false;
		}

		/// <summary>
		/// Does nothing until LoadTrailerList has created the completed list. Otherwise it shows
		/// completed over listed rows, for example "2/10", and the number downloading, then
		/// attempts one start.
		/// </summary>
		private void kickStarterTimer_Tick(object sender, EventArgs e)
		{
			if (completedDownloadsList == null)
				return;

			completedDownloadsToolStrip.Text = CompletedDownloadsCount + "/" + listView1.Items.Count;
			downloadingTrailersToolStrip.Text = GetNumberOfTrailersDownloading().ToString();

			ForceRandomTrailerDownloadKickStart();
		}

		#region UI methods

		/// <summary>
		/// Selected rows get a light yellow fill with a 2 pixel dark green frame inset by 2; others
		/// only get their back colour set before the text is drawn.
		/// </summary>
		private void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
		{
			if ((e.State & ListViewItemStates.Selected) != 0)
			{
				e.DrawFocusRectangle();
				e.Graphics.FillRectangle(Brushes.LightGoldenrodYellow, e.Bounds);
				using (Pen pen = new Pen(Brushes.DarkGreen, 2))
					e.Graphics.DrawRectangle(pen, e.Bounds.Left + 2, e.Bounds.Top + 2, e.Bounds.Width - 5, e.Bounds.Height - 5);
			}
			else
				e.Item.BackColor = Color.AliceBlue;

			e.DrawText();
		}

		/// <summary>
		/// Column indices are display indices: 1 title, 2 poster, 3 progress, 4 status, 5 quality;
		/// column 0 is not painted here.
		/// </summary>
		private void listView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			if (e.ColumnIndex == 3)
			{
				// The progress box sits 8 pixels below and 6 right of the cell corner, 20 pixels
				// tall and 16 narrower than the cell.
				var top = e.Bounds.Top + 8;
				var left = e.Bounds.Left + 6;
				var width = e.Bounds.Width - 16;
				e.Graphics.DrawRectangle(Pens.Black, left, top, width, 20);

				// draw progress bar
				var trailer = e.Item.Tag as HDTrailerStateInfo;
				var progress = trailer.DownloadProgress;
				// Scales the percentage to the box width. Example: 50 percent of a 100 pixel box
				// is 50, filled as 49 pixels inside the 1 pixel border.
				var progressWidth = (int) (progress/100.0f*width);
				e.Graphics.FillRectangle(Brushes.PaleGoldenrod, left + 1, top + 1, progressWidth - 1, 19);

				// draw error
				if (!trailer.ErrorFree && !trailer.IsDownloading)
					e.Graphics.DrawString("Error Occured", verdana10, Brushes.Red, left, top + 24);
				else
					// draw percentage
					e.Graphics.DrawString(progress + "%", verdana10, Brushes.Black, left, top);
			}
			else if (e.ColumnIndex == 2)
			{
				// Shows the poster once it exists, "Loading Image..." while it is null, and an
				// error text when the download of the image failed.
				if (!(e.Item.Tag as HDTrailerStateInfo).ImageDownloadFailed)
				{
					// Display poster
					Image img = (e.Item.Tag as HDTrailerStateInfo).Poster;

					if (img != null)
						// selected
						if ((e.ItemState & ListViewItemStates.Selected) != 0)
						{
							// The image fills the cell less a 3 pixel margin at the sides and 5 at
							// the top; selected rows add a blue frame of the same size.
							e.Graphics.DrawImage(img, e.Bounds.Left + 3, e.Bounds.Top + 5, e.Bounds.Width - 6, e.Bounds.Height - 11);
							using (Pen pen = new Pen(Brushes.Blue, 2))
								e.Graphics.DrawRectangle(pen, e.Bounds.Left + 3, e.Bounds.Top + 5, e.Bounds.Width - 6, e.Bounds.Height - 11);
						}
						else
							e.Graphics.DrawImage(img, e.Bounds.Left + 3, e.Bounds.Top + 5, e.Bounds.Width - 6, e.Bounds.Height - 11);
					else
						e.Graphics.DrawString("Loading Image...", e.Item.Font, Brushes.Black, e.Bounds.Location);
				}
				else
					e.Graphics.DrawString("Error Loading Image", e.Item.Font, Brushes.Black, e.Bounds.Location);
			}
			else if (e.ColumnIndex == 5)
				e.Graphics.DrawString((e.Item.Tag as HDTrailerStateInfo).Quality.ToString(), verdana10, Brushes.Navy, new PointF(e.Bounds.Left + 10, e.Bounds.Top + e.Bounds.Height / 2f - 12));
			else if (e.ColumnIndex == 4)
			{
				// Downloading takes precedence, then a completed download shows Completed or, if
				// it ended with an error, the unavailable message; anything else is Stopped.
				var trailer = e.Item.Tag as HDTrailerStateInfo;
				var message = trailer.IsDownloading ? "Downloading"
					: trailer.DownloadComplete ? (trailer.ErrorFree ? "Completed" : "Movie File\nUnavailable") : "Stopped";
				e.Graphics.DrawString(message, verdana10, Brushes.Navy, new PointF(e.Bounds.Left + 10, e.Bounds.Top + e.Bounds.Height / 2f - 12));
			}
			else if (e.ColumnIndex != 0)
			{
				// selected
				if ((e.ItemState & ListViewItemStates.Selected) != 0)
					e.Graphics.DrawString(e.SubItem.Text, verdana10Bold, Brushes.Navy, new PointF(e.Bounds.Left + 10, e.Bounds.Top + e.Bounds.Height / 2f - 12));
				else
					e.Graphics.DrawString(e.SubItem.Text, verdana10, Brushes.Navy, new PointF(e.Bounds.Left + 10, e.Bounds.Top + e.Bounds.Height / 2f - 12));
			}
		}

		/// <summary>
		/// Setting DrawDefault to false and drawing nothing leaves the column headers unpainted.
		/// </summary>
		private void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawDefault = false;
		}

		/// <summary>
		/// Example: at width 732, column 3 gets (int)(0.15 * 732) = 109 pixels while the poster
		/// column stays at 134.
		/// </summary>
		private void listView1_SizeChanged(object sender, EventArgs e)
		{
			for (int i = 0; i < listView1.Columns.Count; i++)
				if (i != 2)
					listView1.Columns[i].Width = (int) (colWidths[i]*listView1.Width);
				else
					listView1.Columns[i].Width = 134;
		}

		/// <summary>
		/// Opens a preview of the selected trailer's movie file, followed by the completed
		/// downloads. A missing title leaves index at 0.
		/// </summary>
		private void showMovieToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count == 0)
				return;

			var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;
			int index;
			fileIndexCollection.IndexCollection.TryGetValue(trailer.Trailer.Title, out index);
			var movieFile = GetTrailerMovieNameByIndex(index, trailer.Quality);

			MoviePreviewForm preview;
			// A file still being written is not opened directly: the download is paused, its file
			// copied to the first free tmpN.ttf, and the download resumed before the copy is
			// previewed.
			if (trailer.IsDownloading)
			{
				if (!Directory.Exists("trailers\\temp"))
					Directory.CreateDirectory("trailers\\temp");

				// find a suitable temp file
				int tempCtr = 0;
				while (File.Exists("trailers\\temp\\tmp" + tempCtr + ".ttf"))
					tempCtr++;

				trailer.StopDownload();
				// Spins on the UI thread until the download reports it has stopped, so the file is
				// no longer being written when it is copied.
				do
				{
				} while (trailer.IsDownloading);

				// copy preview file to temp area
				File.Copy(movieFile, "trailers\\temp\\tmp" + tempCtr + ".ttf");

				trailer.ResumeDownload(index);

				// Show 'suited' preview
				preview = new MoviePreviewForm("trailers\\temp\\tmp" + tempCtr + ".ttf", trailer.Trailer.Title, true);
			}
			else
				preview = new MoviePreviewForm(movieFile, trailer.Trailer.Title, true);

			// The completed downloads play in turn after this one. The player rewrites the titles of
			// the entries it is given, so it gets copies: the list's titles are matched on removal.
			preview.PlayList = completedDownloadsList.ConvertAll(entry => (string[])entry.Clone());
			preview.Show();
		}

		#endregion

		#region Status properties

		public bool FailedInit
		{
			get { return failedInit; }
		}

		public bool IsClosing
		{
			get { return isClosing; }
			set { isClosing = value; }
		}

		/// <summary>
		/// Stops the timer before asking, so no download is started while the question is open.
		/// </summary>
		private void TrailerAutoDownloaderForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			isClosing = true;

			// stop kickstarter timer
			if (kickStarterTimer != null)
				kickStarterTimer.Stop();

			// The question is asked only when the list exists, some listed trailers are not in the
			// completed list, and the load did not fail.
			if (completedDownloadsList != null && CompletedDownloadsCount < listView1.Items.Count && !failedInit)
				if (MessageBox.Show("You are about to stop all the downloads. You can hide " +
									"Trailer AutoDownloader for downloads to complete in the background. " +
									"Do you really want to quit?", "Notice", MessageBoxButtons.YesNo,
									MessageBoxIcon.Asterisk) != DialogResult.Yes)
				{
					// Cancelling clears isClosing so the Load guard and later closes behave as
					// before.
					e.Cancel = true;
					isClosing = false;

					// Restart kickstarter timer, or start it as Shown would
					if (kickStarterTimer != null)
						kickStarterTimer.Start();
					else if (loaded)
						ActivateTrailerDownloadKickStarterTimer();

					return;
				}
			// On quitting, all downloads are stopped and waited for before the window closes.
			toolStripButton1_Click(null, null);
		}

		/// <summary>
		/// CheckOnClick has already flipped Checked when Click fires, so Checked is the new wanted
		/// state: unchecked pauses and checked resumes with the index stored for the title.
		/// </summary>
		private void downloadTrailerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count == 0)
				return;

			var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;

			if (!downloadTrailerToolStripMenuItem.Checked)
				trailer.StopDownload();
			else
			{
				int index;
				fileIndexCollection.IndexCollection.TryGetValue(trailer.Trailer.Title, out index);
				trailer.ResumeDownload(index);
			}
		}

		/// <summary>
		/// An empty selection cancels the menu, so the other handlers can read SelectedItems[0]
		/// without checking.
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
		{
			if (listView1.SelectedItems.Count == 0)
			{
				e.Cancel = true;
				return;
			}

			var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;

			// Completed trailers cannot be paused or resumed, and the check mark mirrors whether
			// the trailer is downloading now.
			downloadTrailerToolStripMenuItem.Enabled = !trailer.DownloadComplete;
			downloadTrailerToolStripMenuItem.Checked = trailer.IsDownloading;

			// 480p -> 1080p
			for (int i = 0; i < 3; i++)
				(downloadQualityToolStripMenuItem.DropDownItems[i] as ToolStripMenuItem).Enabled = false;

			// The buffered-preview submenu is rebuilt on every opening, so it lists only the
			// qualities with a valid URL for this trailer.
			previewTrailerInBufferedModeToolStripMenuItem.DropDownItems.Clear();

			// Activate valid options
			int itemCtr = 0;
			// itemCtr is the position of the item just added, since skipped qualities leave no
			// item; the order is always 480p, 720p, 1080p.
			if (trailer.Trailer.DownloadLocation480p != null && HDTrailerStateInfo.IsTrailerURLValid(trailer.Trailer.DownloadLocation480p))
			{
				(downloadQualityToolStripMenuItem.DropDownItems[0] as ToolStripMenuItem).Enabled = true;

				previewTrailerInBufferedModeToolStripMenuItem.DropDownItems.Add("480p");
				previewTrailerInBufferedModeToolStripMenuItem.DropDownItems[itemCtr++].Click += PreviewTrailerInBufferedModeClick;
			}

			if (trailer.Trailer.DownloadLocation720p != null && HDTrailerStateInfo.IsTrailerURLValid(trailer.Trailer.DownloadLocation720p))
			{
				(downloadQualityToolStripMenuItem.DropDownItems[1] as ToolStripMenuItem).Enabled = true;
				
				previewTrailerInBufferedModeToolStripMenuItem.DropDownItems.Add("720p");
				previewTrailerInBufferedModeToolStripMenuItem.DropDownItems[itemCtr++].Click += PreviewTrailerInBufferedModeClick;
			}

			if (trailer.Trailer.DownloadLocation1080p != null && HDTrailerStateInfo.IsTrailerURLValid(trailer.Trailer.DownloadLocation1080p))
			{
				(downloadQualityToolStripMenuItem.DropDownItems[2] as ToolStripMenuItem).Enabled = true;
				
				previewTrailerInBufferedModeToolStripMenuItem.DropDownItems.Add("1080p");
				previewTrailerInBufferedModeToolStripMenuItem.DropDownItems[itemCtr++].Click += PreviewTrailerInBufferedModeClick;
			}
		}

		/// <summary>
		/// The sender's text picks the quality: "720p" contains "72" and maps to 1, "1080p"
		/// contains "10" and maps to 2, and anything else maps to 0 for 480p. The preview streams
		/// from that URL instead of a local file.
		/// </summary>
		private void PreviewTrailerInBufferedModeClick(object sender, EventArgs e)
		{
			var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;
			var quality = sender.ToString();
			var qualityIndex = 0;
			if (quality.Contains("72"))
				qualityIndex = 1;
			else if (quality.Contains("10"))
				qualityIndex = 2;

			new MoviePreviewForm(trailer.Trailer.DownloadLocations[qualityIndex], trailer.Trailer.Title, true).Show();
		}

		private void pToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Goes ahead if the question may be asked and the answer is Yes, or if asking has been
			// turned off with the don't-ask-again box.
			if (QuestionDontAskAgainTickBoxForm.CanAsk("movieQualityAsk") &&
			    new QuestionDontAskAgainTickBoxForm(
				    "You are about to change movie quality. To do this you " +
				    "need to restart download. Are you sure you want to proceed?",
				    "movieQualityAsk").ShowDialog() == DialogResult.Yes ||
			    !QuestionDontAskAgainTickBoxForm.CanAsk("movieQualityAsk"))
			{
				var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;
				var changeQualityAllowed = true;

				// The sender's text selects the quality, and any text other than 480p or 720p is
				// treated as 1080p; picking the current quality changes nothing.
				switch (sender.ToString())
				{
					case "480p":
						if (trailer.Quality == DownloadQuality.Q480p)
							changeQualityAllowed = false;
						else
							trailer.Quality = DownloadQuality.Q480p;
						break;
					case "720p":
						if (trailer.Quality == DownloadQuality.Q720p)
							changeQualityAllowed = false;
						else
							trailer.Quality = DownloadQuality.Q720p;
						break;
					// 1080p
					default:
						if (trailer.Quality == DownloadQuality.Q1080p)
							changeQualityAllowed = false;
						else
							trailer.Quality = DownloadQuality.Q1080p;
						break;
				}

				// A new quality restarts the download, and the state is saved with the form's
				// handlers detached for the Serialize call only.
				if (changeQualityAllowed)
				{
					trailer.StopDownload();
					trailer.RestartDownload();

					// Unsubscribe listviewer notifications
					trailer.DownloadCompleted -= info_DownloadCompleted;
					trailer.DownloadProgressChanged -= info_DownloadProgressChanged;

					// serialize
					trailer.Serialize();

					// Resubscribe listviewer notifications
					trailer.DownloadCompleted += info_DownloadCompleted;
					trailer.DownloadProgressChanged += info_DownloadProgressChanged;
				}
			}
		}

		private void downloadQualityToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;

			// Clears all three checks, then checks the current quality; any value other than 480p
			// or 720p checks 1080p.
			for (int i = 0; i < 3; i++)
				(downloadQualityToolStripMenuItem.DropDownItems[i] as ToolStripMenuItem).Checked = false;
			switch (trailer.Quality)
			{
				case DownloadQuality.Q480p:
					(downloadQualityToolStripMenuItem.DropDownItems[0] as ToolStripMenuItem).Checked = true;
					break;
				case DownloadQuality.Q720p:
					(downloadQualityToolStripMenuItem.DropDownItems[1] as ToolStripMenuItem).Checked = true;
					break;
				default:
					(downloadQualityToolStripMenuItem.DropDownItems[2] as ToolStripMenuItem).Checked = true;
					break;
			}
		}

		/// <summary>
		/// Sends a stop to every row and then spins until none reports downloading; the FormClosing
		/// handler relies on this wait.
		/// </summary>
		private void toolStripButton1_Click(object sender, EventArgs e)
		{
			fireStatusUpdate("Stopping Downloads...");
			foreach (ListViewItem lvi in listView1.Items)
				(lvi.Tag as HDTrailerStateInfo).StopDownload();

			var complete = false;

			while (!complete)
			{
				complete = true;

				// Wait until download is complete
				foreach (ListViewItem lvi in listView1.Items)
					if ((lvi.Tag as HDTrailerStateInfo).IsDownloading)
					{
						complete = false;
						break;
					}
			}
			fireStatusUpdate("Stopped.");
		}

		private void toolStripButton2_Click(object sender, EventArgs e)
		{
			Hide();
		}

		/// <summary>
		/// Minimizing hides the window; downloads keep running.
		/// </summary>
		private void TrailerAutoDownloaderForm_SizeChanged(object sender, EventArgs e)
		{
			if (WindowState == FormWindowState.Minimized)
				Hide();
		}

		/// <summary>
		/// Stops the trailer and waits for it, then removes it from the list and index before
		/// deleting its files.
		/// </summary>
		private void removeTrailerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (listView1.SelectedItems.Count == 0)
				return;

			var trailer = listView1.SelectedItems[0].Tag as HDTrailerStateInfo;

			// Delete file
			trailer.StopDownload();

			do
			{
			} while (trailer.IsDownloading);

			DiscardTrailer(trailer.Trailer.Title);
			trailer.DeleteTrailer();

			MessageBox.Show(trailer.Trailer.Title + " has been removed.", "Notice",
							MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Acts on the first row with the given title. A completed trailer loses its completed
		/// entry and DownloadEntryAdded is raised with nulls; the index is trashed and saved so
		/// later loads skip the title.
		/// </summary>
		public void DiscardTrailer(string trailerTitle)
		{
			ListViewItem toDrop = null;
			foreach (ListViewItem lvi in listView1.Items)
			{
				var trailer = lvi.Tag as HDTrailerStateInfo;

				// Remove from completed downloads list
				if (trailer.Trailer.Title.Equals(trailerTitle))
				{
					if (trailer.DownloadComplete)
					{
						int resultIndex = 0;
						var contains = false;

						foreach (string[] data in completedDownloadsList)
						{
							if (data[1].Equals(trailer.Trailer.Title))
							{
								contains = true;
								break;
							}

							resultIndex++;
						}

						if (contains)
						{
							completedDownloadsList.RemoveAt(resultIndex);
							fireDownloadEntryAdded(null, null);
						}
					}

					fileIndexCollection.Trash(trailer.TrailerIndex);
					fileIndexCollection.Serialize("index.tfi");
					toDrop = lvi;
					break;
				}
			}

			// A final pass removes a completed entry with this title that is still in the list.
			listView1.Items.Remove(toDrop);

			// Remove from completed downloads list
			UpdateCompletedDownloadsList(trailerTitle);
		}

		/// <summary>
		/// Removes at most one entry, the first whose title matches.
		/// </summary>
		private void UpdateCompletedDownloadsList(string trailerTitle)
		{
			string[] toDrop = null;
			foreach (var arr in completedDownloadsList)
				if (arr[1].Equals(trailerTitle))
				{
					toDrop = arr;
					break;
				}
			if (toDrop != null)
				completedDownloadsList.Remove(toDrop);
		}

		/// <summary>
		/// Counts only listed rows, so trashed trailers are never counted.
		/// </summary>
		public int GetNumberOfTrailersDownloading()
		{
			var count = 0;
			foreach (ListViewItem lvi in listView1.Items)
			{
				var trailer = lvi.Tag as HDTrailerStateInfo;

				if (trailer.IsDownloading)
					count++;
			}

			return count;
		}

		/// <summary>
		/// Starts at most one trailer per call: a random row is picked, and if it is already
		/// running, complete or trashed nothing happens until the next call. Example: with a cap of
		/// 3 and 2 running, one start brings the count to 3 and later calls return early.
		/// </summary>
		public void ForceRandomTrailerDownloadKickStart()
		{
			if (GetNumberOfTrailersDownloading() >= maxSimulDownloads || listView1.Items.Count <= 0)
				return;

			// The seed is the current millisecond, 0 to 999.
			var rand = new Random(DateTime.Now.Millisecond);
			var trailer = listView1.Items[rand.Next(listView1.Items.Count)].Tag as HDTrailerStateInfo;

			if (!trailer.IsDownloading && !trailer.DownloadComplete && !fileIndexCollection.IsTrashed(trailer.TrailerIndex))
				trailer.ResumeDownload(trailer.TrailerIndex);
		}

		/// <summary>
		/// Runs a tick at once so the counters and a download start without waiting 3 seconds, and
		/// creates the timer if the Load handler did not.
		/// </summary>
		private void TrailerAutoDownloaderForm_Shown(object sender, EventArgs e)
		{
			// Start kick starter timer if loaded
			if (kickStarterTimer != null)
			{
				kickStarterTimer_Tick(null, null);

				if (!kickStarterTimer.IsEnabled)
					kickStarterTimer.Start();
			}
			else if (loaded)
				ActivateTrailerDownloadKickStarterTimer();
		}

		#endregion
	}
}
