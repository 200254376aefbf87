/*
 * Tracks the download of one trailer video and its poster image. The constructor starts a
 * background poster fetch. ResumeDownload then picks a URL from the trailer's DownloadLocations,
 * using the quality's integer value as the index. It connects with an HTTP range request that
 * starts at the length of any local file, falls back to the other slots on 404s and timeouts, and
 * streams the body to trailers\trlmovN_quality.ssm on a worker thread. The caller and the worker
 * share isDownloading, ceaseDownload, downloadFinished, progress, quality and statusError, and
 * every event is raised on a worker thread; ResumeDownload has to run first, since it sets the
 * index and path that RestartDownload, Serialize and DeleteTrailer use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using MireNex.HDTrailers;
using System.Net;

namespace MireNex
{
    [Serializable()]
    public class HDTrailerStateInfo : SerializableObject<HDTrailerStateInfo>
    {
        /// <summary>
        /// Substrings that IsTrailerURLValid rejects anywhere in a URL; the match is ordinal and
        /// case sensitive.
        /// </summary>
        [NonSerialized()]
        private static string[] blackListed = { "megaupload", "rapidsearch" };

        /// <summary>
        /// Whether a thread of this process is downloading, so it is not saved with the state.
        /// </summary>
        [NonSerialized()]
        private bool isDownloading;
        public bool IsDownloading {
            get { return isDownloading; }
        }

        /// <summary>
        /// Starts true and is overwritten with the movie check's result each time DownloadCompleted
        /// is raised; ErrorFree also needs statusError to be empty.
        /// </summary>
        private bool errorFree = true;

        public static bool IsTrailerURLValid(string url)
        {
            bool valid = true;

            for (int i = 0; i < blackListed.Length; i++)
                if (url.Contains(blackListed[i]))
                {
                    valid = false;
                    break;
                }

            return valid;
            
        }

        /// <summary>
        /// Kept in a field so the worker's outer catch and finally block can close whatever file it
        /// opened; a FileStream cannot be serialized.
        /// </summary>
        [NonSerialized()]
        private FileStream fs;
        /// <summary>
        /// Set on a 416 answer, when the local file already covers the remote size, or when the
        /// copy loop ends without a stop request; while true, ResumeDownload returns null until
        /// RestartDownload clears it.
        /// </summary>
        private bool downloadFinished;
        /// <summary>
        /// Read by the worker after each chunk; StopDownload sets it and ResumeDownload clears it
        /// before starting a new thread.
        /// </summary>
        private bool ceaseDownload;
        private bool imageDownloadFailed;

        public bool ImageDownloadFailed
        {
            get { return imageDownloadFailed; }
        }

        private System.Drawing.Image poster;
        public System.Drawing.Image Poster
        {
            get { return poster; }
        }

        private HDTrailerItem trailer;
        /// <summary>
        /// The worker may replace this with the slot it actually connected to, so after a fallback
        /// it no longer holds the value passed to the constructor.
        /// </summary>
        private DownloadQuality quality;
        public DownloadQuality Quality {
            get { return quality; }
            set { quality = value; } 
        }

        /// <summary>
        /// Whole percent of the remote file that is on disk; reaching 100 makes ResumeDownload
        /// report completion without starting a thread.
        /// </summary>
        private int progress;
        public int DownloadProgress {
            get { return progress; }
        }

        public bool DownloadComplete {
            get { return progress >= 100; }
        }

        private string statusError;
        public string StatusError {
            get { return statusError; }
        }

        public HDTrailerItem Trailer {
            get { return trailer; }
        }

        /// <summary>
        /// Stays -1 until ResumeDownload is called; it names both the video file and the state
        /// file.
        /// </summary>
        int trailerIndex;
        public int TrailerIndex
        {
            get { return trailerIndex;  }
        }

        public delegate void ImageDownloadComplete(HDTrailerStateInfo info);
        public event ImageDownloadComplete ImageDownloadCompleted;

        void fireImageDownloadComplete(HDTrailerStateInfo info)
        {
            if (ImageDownloadCompleted != null)
                ImageDownloadCompleted(this);
        }

        /// <summary>
        /// Returns null only when a TimeoutException is caught; every other failure, including an
        /// unreadable image body, goes to the caller. The request gives up after 10 seconds. The
        /// image is read into memory, so the response is closed before it returns.
        /// </summary>
        public static System.Drawing.Image DownloadImage(string picUri)
        {
            WebRequest req = WebRequest.Create(picUri);
            req.Timeout = 10000;
            WebResponse resp = null;

            try {
                resp = req.GetResponse();
            } catch(System.TimeoutException) {
                return null;
            }

            using (resp)
            {
                // The memory stream is not disposed, because an Image built by FromStream needs
                // its stream for as long as the image is used.
                MemoryStream image = new MemoryStream();
                resp.GetResponseStream().CopyTo(image);
                return System.Drawing.Image.FromStream(image);
            }
        }

        /// <summary>
        /// The poster thread starts before the remaining fields are set and before the constructor
        /// returns; it reads only trailer, which is already assigned.
        /// </summary>
        public HDTrailerStateInfo(HDTrailerItem trailer, DownloadQuality downloadQuality)
        {
            this.trailer = trailer;
            this.quality = downloadQuality;

            ForcePosterDownload();
            
            progress = 0;
            this.isDownloading = this.downloadFinished = this.ceaseDownload = false;
            this.statusError = "";
            this.trailerIndex = -1;
        }

        /// <summary>
        /// Each call starts another thread, and a later success does not clear an
        /// ImageDownloadFailed left by an earlier failure.
        /// </summary>
        public void ForcePosterDownload()
        {
            // Runs in the background. Any failure only sets ImageDownloadFailed and leaves Poster
            // null. ImageDownloadCompleted is raised either way once the download has ended.
            new System.Threading.Thread(() =>
            {
                try { poster = DownloadImage(trailer.ImageSrc); }
                catch { imageDownloadFailed = true; }
                fireImageDownloadComplete(this);
            }).Start();
        }

        /// <summary>
        /// Only sets a flag: the worker sees it after its next 2048-byte read, closes the file and
        /// leaves downloadFinished false, so a later ResumeDownload continues from the file's
        /// length.
        /// </summary>
        public void StopDownload()
        {
            this.ceaseDownload = true;
        }

        /// <summary>
        /// The name is built from TrailerIndex, so index 3 gives trailers\tinfo3.tfi, and a state
        /// that was never resumed gives trailers\tinfo-1.tfi.
        /// </summary>
        public void Serialize()
        {
            base.Serialize(@"trailers\tinfo" + TrailerIndex + ".tfi");
        }
        
        public delegate void DownloadCompletedEventHandler(string movieSourceFile, HDTrailerStateInfo trailer, bool errorFree);
        public event DownloadCompletedEventHandler DownloadCompleted;

        /// <summary>
        /// The third argument comes from IsErrorFree, which checks the file at source and stores
        /// the result, even when movieSourceFile is null.
        /// </summary>
        void fireDownloadCompleted(string movieSourceFile)
        {
            if (DownloadCompleted != null)
                DownloadCompleted(movieSourceFile, this, IsErrorFree());
        }

        public delegate void DownloadProgressChangedEventHandler(HDTrailerStateInfo trailer);
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        void fireDownloadProgressChanged(HDTrailerStateInfo trailer)
        {
            if (DownloadProgressChanged != null)
                DownloadProgressChanged(this);
        }

        /// <summary>
        /// Does nothing before ResumeDownload has set an index. Clearing progress and
        /// downloadFinished lets ResumeDownload's guard pass, and the file is kept, so the new run
        /// still resumes from its length. isDownloading must already be false, or ResumeDownload
        /// returns null.
        /// </summary>
        public void RestartDownload()
        {
            if(trailerIndex < 0)
                return;

            progress = 0;
            downloadFinished = false;

            ResumeDownload(trailerIndex);
        }

        private bool IsErrorFree()
        {
            return errorFree = MireNex.Forms.MoviePreviewForm.CheckMovie(source);
        }

        public bool ErrorFree
        {
            get { return errorFree && statusError == ""; }            
        }

        /// <summary>
        /// Relative path of the video file, set by each ResumeDownload that gets past its guard;
        /// while it is null, DeleteTrailer does nothing.
        /// </summary>
        private string source;
        /// <summary>
        /// Returns the target path at once and downloads on a new thread. Returns null while a
        /// download runs, from this call on, or after one has finished. The file name holds the
        /// index and the quality's enum name, so index 3 gives trailers\trlmov3_&lt;quality
        /// name&gt;.ssm.
        /// </summary>
        public string ResumeDownload(int trailerIndex)
        {
            // Covers both a worker that is still running and a download already marked finished.
            if(isDownloading || downloadFinished)
                return null;

            this.trailerIndex = trailerIndex;

            // Relative to the current directory; a missing trailers folder shows up later in the
            // worker as an IOException and ends up in statusError.
            source = "trailers\\trlmov" + trailerIndex + "_" + quality.ToString() + ".ssm";

            // A progress of 100 ends here without a thread and raises DownloadCompleted with a
            // null file name.
            if(DownloadComplete)
            {
                downloadFinished = true;
                fireDownloadCompleted(null);
                return source;
            }

            System.IO.FileInfo file = new System.IO.FileInfo(source);

            long offset = 0;
            long contentLength = -1;

            // The local file's length is taken as the count of bytes already received and becomes
            // the start of the range.
            if(file.Exists)
                offset = file.Length;

            this.ceaseDownload = false;
            // Set before the thread starts, so a second call made while it connects returns null.
            isDownloading = true;

            new System.Threading.Thread(
                delegate()
                {
                    System.Net.HttpWebResponse response = null;
                    System.IO.Stream resStream = null;
                    bool retry = false;
                    
                    try
                    {
                        // The enum's integer value indexes DownloadLocations; the loops below use
                        // slots 0 to 2.
                        int qual = (int)quality;

                        // When the chosen slot is empty or blacklisted, the first other slot with
                        // an allowed URL becomes the quality. Setting retry makes the worker hand
                        // over to RestartDownload once a connection succeeds.
                        if (trailer.DownloadLocations[qual] == null || !IsTrailerURLValid(trailer.DownloadLocations[qual]))
                        {
                            retry = true;

                            for (int i = 0; i < 3; i++)
                            {
                                if (i != qual && trailer.DownloadLocations[i] != null && IsTrailerURLValid(trailer.DownloadLocations[i]))
                                {
                                    quality = (DownloadQuality)i;
                                    break;
                                }
                            }

                            if (trailer.DownloadLocations[(int)quality] == null)
                            {
                                statusError = "No such quality for specified movie found.";
                                isDownloading = false;
                                return;
                            }
                        }

                        // prev stays -1 while no fallback is under way; once a slot fails, prev
                        // holds the first failed slot and current walks through the others.
                        int prev = -1,
                            current = (int)quality;

                        #region Connect to URL

                        do
                        {
                            try
                            {
                                // An empty slot or an ftp address is treated like a 404, so the
                                // fallback moves on to the next slot.
                                if (trailer.DownloadLocations[current] == null || trailer.DownloadLocations[current].StartsWith("ftp://"))
                                    throw new System.Net.WebException("404");

                                string realLocation = trailer.DownloadLocations[current];

                                if (HDTrailers.AppleTrailerURLModifierFilter.IsTrailerURLAnAppleTrailerURL(realLocation))
                                    realLocation = HDTrailers.AppleTrailerURLModifierFilter.Modify(realLocation);

                                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(realLocation);
                                request.UserAgent = "QuickTime/7.6.2";
                                request.Timeout = 6000;
                                // Asks for the bytes from offset to the end, so an existing
                                // partial file is extended rather than fetched again.
                                request.AddRange((int)offset);

                                try
                                {
                                    response = (HttpWebResponse)request.GetResponse();
                                }
                                catch (WebException ex)
                                {
                                    // A 416 means the range start is at or past the end of the
                                    // remote file, so the same URL is asked again without a range.
                                    // With a 5000-byte local file and a 5000-byte remote one, the
                                    // plain request returns ContentLength 5000 and offset is not
                                    // reset, so the check after the loop marks the download
                                    // complete without reading the body.
                                    if (ex.Message.Contains("416"))
                                    {
                                        request = (HttpWebRequest)System.Net.WebRequest.Create(realLocation);
                                        request.UserAgent = "QuickTime/7.6.2";
                                        request.Timeout = 6000;
                                        response = (HttpWebResponse)request.GetResponse();
                                    }
                                    else
                                        throw ex;
                                }

                                // Check if response is empty
                                if (response.ContentLength == -1)
                                    throw new System.Net.WebException("404"); // Mimic a WebRequest HTTP error message


                                contentLength = response.ContentLength;

                                #region Further clarify the file size + Resume point
                                // Sometimes response.ContentLength gives back a lower number than the actual file size.
                                // Another check for the real file size
                                string fileSizeCheck = response.Headers.Get("Content-Range");

                                if (fileSizeCheck != null)
                                {
                                    // For "bytes 1000-4999/5000" this reads 5000, the whole file's
                                    // size. A 4000-byte range response reports ContentLength
                                    // 4000, so 5000 is kept.
                                    int lastDashIndex = fileSizeCheck.IndexOf("/") + 1; // (bytes x-X/X)
                                    long biggerChecked = int.Parse(fileSizeCheck.Substring(lastDashIndex));

                                    if (biggerChecked > contentLength) contentLength = biggerChecked;
                                }

                                // A local file longer than the remote one cannot be a prefix of
                                // it, and a server that ignores the range of a shorter one sends
                                // the whole file, so in both cases the offset restarts from zero.
                                if (offset > contentLength || (offset < contentLength && response.StatusCode != HttpStatusCode.PartialContent))
                                    offset = 0;
                                #endregion

                                // A successful connection ends the loop, and its slot becomes the
                                // quality that a restart downloads.
                                prev = -1;
                                quality = (DownloadQuality)current;
                            }
                            catch (System.Net.WebException ex)
                            {
                                retry = true;

                                // Each failing slot moves current to a slot not yet tried,
                                // skipping prev. Starting at 1, the order is 0, then 2 (since 0+1
                                // equals prev), then 3, which ends the loop. Starting at 2 it is
                                // 0, 1, 3, and starting at 0 it is 1, 2, 3.
                                if (ex.Message.Contains("404") || ex.Message.Contains("timed out"))
                                {
                                    if (prev == -1)
                                    {
                                        prev = (int)quality;
                                        current = prev == 0 ? 1 : 0;
                                    }
                                    else
                                        current = (prev == current + 1) ? current + 2 : current + 1;
                                }
                                else if (ex.Message.Contains("416"))
                                {
                                    // A 416 can only reach here from the plain request in the
                                    // catch above. contentLength is still -1 then, so the check
                                    // after the loop sets progress to 100, and response may or may
                                    // not be set, which is why that check tests it for null.
                                    downloadFinished = true;
                                    retry = false;
                                    break;
                                }
                                else
                                    throw new System.Net.WebException(ex.Message);
                            }

                        } while (prev != -1 && current < 3);

                        #endregion

                        // current reaches 3 only after all three slots have failed; ProtocolError
                        // becomes the statusError text.
                        if (current == 3)
                            throw new System.Net.WebException("File not found.", System.Net.WebExceptionStatus.ProtocolError);

                        if (retry)
                        {
                            // RestartDownload resets progress and runs ResumeDownload again on a
                            // new thread; this thread ends here and closes its connection.
                            response.Close();
                            isDownloading = false;
                            RestartDownload();
                            return;
                        }


                        // Nothing is left to fetch: either the local file already covers the
                        // remote size, or a 416 ended the loop with contentLength at -1.
                        if (offset >= contentLength)
                        {
                            this.progress = 100;
                            this.downloadFinished = true;
                            isDownloading = false;

                            if (response != null)
                                response.Close();

                            fireDownloadCompleted(source);

                            return;
                        }

                        resStream = response.GetResponseStream();
                    }
                    catch (System.Net.WebException ex)
                    {
                        // Records the status name, such as ProtocolError, and leaves
                        // downloadFinished false so the download can be resumed.
                        statusError = ex.Status.ToString();
                        
                        try { if(fs != null) fs.Close(); } catch {};

                        isDownloading = false;
                        return;
                    }

                    int bytesToRead = 2048;
                    byte[] readBytes = new byte[bytesToRead];
                    int count;

                    // Counts the bytes on disk, starting from the resume point. With contentLength
                    // 5000 and offset 1000, one 2048-byte chunk gives 3048 and a progress of
                    // ceil(60.96) = 61.
                    int offSetInt = (int)offset;

                    try
                    {
                        statusError = "";
                        System.IO.Stream readBufferStream = response.GetResponseStream();

                        count = readBufferStream.Read(readBytes, 0, bytesToRead);

                        // Append keeps the bytes counted in offset, since the server was asked to
                        // start after them. From offset zero the file is written anew.
                        if (offset > 0)
                            fs = file.Open(FileMode.Append, FileAccess.Write);
                        else
                            fs = file.Open(FileMode.Create);
                        
                        while (count != 0)
                        {
                            fs.Write(readBytes, 0, count);
                            // Flushing each chunk keeps the file's length equal to the bytes
                            // received, which the next resume uses as its range start.
                            fs.Flush();

                            offSetInt += count;

                            int previousProgress = this.progress;

                            progress = (int)Math.Ceiling(((double)offSetInt / contentLength) * 100);

                            // Raised only when the whole percentage changes, so a large file
                            // raises the event about once per percent rather than once per chunk.
                            if (previousProgress != this.progress)
                                fireDownloadProgressChanged(this);


                            if (progress > 100)
                            {
                                progress = 100;
                                break;
                            }

                            count = readBufferStream.Read(readBytes, 0, bytesToRead);

                            // Checked after the read, so one more chunk may be fetched but is not
                            // written.
                            if (ceaseDownload)
                                break;
                        }

                        fs.Close();
                        readBufferStream.Close();

                        // The assignment records whether the loop ended without a stop request; a
                        // stopped download stays unfinished so it can be resumed, and only a
                        // finished one raises DownloadCompleted, with the stream's file name.
                        if (downloadFinished = !ceaseDownload)
                            fireDownloadCompleted(fs.Name);
                    }
                    catch (System.Net.WebException ex)
                    {
                        // Errors during the copy are kept in statusError, which makes ErrorFree
                        // false; the partial file stays for a later resume.
                        this.statusError = ex.Message;
                    }
                    catch (System.IO.IOException ex)
                    {
                        this.statusError = ex.Message;
                    }
                    catch
                    {
                        this.statusError = "An unexpected error has occurred. Restart application to correct this error.";
                    }
                    finally
                    {
                        try { fs.Close(); }
                        catch { }
                    }

                    isDownloading = false;

                    resStream.Close();
                    response.Close();
                }
            ).Start();

            // Returned at once while the worker may still be connecting, so the path does not mean
            // the file exists yet.
            return source;
        }

        /// <summary>
        /// Removes only the video file at source and ignores any error from the delete.
        /// </summary>
        public void DeleteTrailer()
        {
            if (source != null)
            {
                try { File.Delete(source); }
                catch { }
            }
        }
    }
}
