/*
 * Holds one trailer's title, image source and download links; the caller's array is kept as is,
 * not copied, and DownloadLocations hands back that same array.
 */
using System;

namespace MireNex.HDTrailers
{
    [Serializable]
    public class HDTrailerItem
    {
        private string title;
        private string imageSrc;
        private string[] downloadLocations;

        public string ImageSrc
        {
            get { return imageSrc; }
            set { imageSrc = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Fixed slots: index 0 is 480p, 1 is 720p, 2 is 1080p, so an array shorter than three
        /// makes the higher ones throw.
        /// </summary>
        public string DownloadLocation480p
        {
            get { return downloadLocations[0]; }
        }
        public string DownloadLocation720p
        {
            get { return downloadLocations[1]; }
        }
        public string DownloadLocation1080p
        {
            get { return downloadLocations[2]; }
        }
        public string[] DownloadLocations
        {
            get { return downloadLocations; }
        }

        public HDTrailerItem(string title, string imageSrc, string[] downloadLocations)
        {
            this.title = title;
            this.imageSrc = imageSrc;
            this.downloadLocations = downloadLocations;
        }
    }
}
