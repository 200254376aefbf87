using System;
using System.Net;
using System.IO;

namespace MireNex {
	/// <summary>
	/// A ready made class for downloading a file.
	/// </summary>
	public class FileDownloader {
		// Cancel flag, set from another thread than the download's
		private volatile bool cancelled;
		// Error status
		private string errorStatus;

		/// <summary>
		/// Contains the latest error message
		/// </summary>
		public string ErrorStatus { 
			get { return errorStatus; } 
		}

		/// <summary>
		/// Clears the error status.
		/// </summary>
		public void ClearErrorStatus() {
			errorStatus = "";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileDownloader"/> class.
		/// </summary>
		public FileDownloader() {
			// We have no reason to cancel the downloading
			cancelled = false;
			errorStatus = "";
		}

        #region Download main methods
        
		/// <summary>
		/// Date coming in bytes
		/// </summary>
		/// <param name="remoteFilename">remote file name / url</param>
		/// <param name="localFilename">local file name / destination</param>
		/// <returns>Downloaded bytecount</returns>
		public int DownloadFile(string remoteFilename, string localFilename) {
			// Stays 0 when no response arrives, so callers can't tell a failed download from an
			// empty file except through ErrorStatus.
			int totalBytesDownloaded = 0;
			Stream webStream = null;
			Stream fileStream = null;
			WebResponse response = null;

			try {
				// Create a request for the specified remote file name
				WebRequest request = WebRequest.Create(remoteFilename);
				if (request != null) {
					((HttpWebRequest)request).UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US) AppleWebKit/525.13 (KHTML, like Gecko) Chrome/0.2.149.27 Safari/525.13.";
					// Nine seconds, applied to each of the up to three attempts below.
					request.Timeout = 9 * 1000;
					request.Proxy = WebRequest.GetSystemWebProxy(); // useful for proxy tunneling

					// Up to three GetResponse calls in total; the exception from the third one is
					// rethrown and ends in ErrorStatus.
					int numOfAttempts = 0;
					do {
						try {
							response = request.GetResponse();
						} catch (WebException ex) {
							// Earlier failures are swallowed so the loop can try again; response
							// is always null here because GetResponse threw.
							if (response == null && numOfAttempts == 2)
								throw ex;
							// A request that failed can't be sent again, so the next attempt takes
							// a new one with the same settings.
							WebRequest retry = WebRequest.Create(remoteFilename);
							((HttpWebRequest)retry).UserAgent = ((HttpWebRequest)request).UserAgent;
							retry.Timeout = request.Timeout;
							retry.Proxy = request.Proxy;
							request = retry;
						}
						numOfAttempts++;
					} while (response == null && numOfAttempts < 3);
					
					if (response != null) {
						// Once the WebRequest sent the query out and got the response
						// Get a readable stream for the response
						webStream = response.GetResponseStream();

						// Get the total bytes to download and fix it when it's below 0
						int totalBytesToDownload = (int)response.ContentLength;
						// ContentLength is -1 when the server sends no length; 0 is passed to the
						// progress handler instead, so listeners must treat 0 as unknown.
						if (totalBytesToDownload < 0) {
							totalBytesToDownload = 0;
						}

						// Create a local file for writing
						fileStream = File.Create(localFilename);
						// Allocate a 1k buffer
						byte[] buffer = new byte[1024];
						// A final Read of 0 bytes still goes through Write and the progress event
						// before the loop ends.
						int bytesSize; 

						// Simple do/while loop to read from stream until
						// no bytes are returned
						do {
							// Checking for cancel value...
							if (cancelled) {
								// Close everything
								if (response != null)
									response.Close();
                                // The finally block closes these again; Close on an already closed
                                // stream or response has no effect.
                                if (webStream != null)
                                    webStream.Close();
                                if (fileStream != null)
                                    fileStream.Close();

								// Exit gently; the cancel is used up, so a later download runs
								cancelled = false;
								return 0;
							}
							// Read data (up to 1k) from the stream
							bytesSize = webStream.Read(buffer, 0, buffer.Length);

							// Write the data to the local file
							fileStream.Write(buffer, 0, bytesSize);
                            
							// Increment total bytes processed
							totalBytesDownloaded += bytesSize;

							// Fire the progress callback (to update the progressbar on the form...)
							UpdateDownloadProgress(totalBytesDownloaded, totalBytesToDownload);
						} while (bytesSize > 0);
					}
				}
			} catch (Exception ex) {
                // Any failure, including a file that can't be created, is reported here and never
                // thrown to the caller.
                errorStatus = "Failed to download file.\n\n " + ex.Message;
			} finally {
                // Close all streams one by one
                if (response != null)
					response.Close();
				if (webStream != null)
					webStream.Close();
				if (fileStream != null)
					fileStream.Close();
			}
			// On failure this is the count written before the error, so a partial file can stay on
			// disk.
			return totalBytesDownloaded;
		}
		#endregion

		#region DownloadProgressUpdated methods & objects

		// The delegate is used to expose an event
		public delegate void DownloadProgressUpdated(int bytesDownloaded, int contentLength);
		//  The event expose the delegate
		public event DownloadProgressUpdated DownloadProgressFired;

		/// <summary>
		/// Updates the download progress.
		/// </summary>
		/// <param name="bytesDownloaded">The bytes downloaded.</param>
		/// <param name="contentLength">Length of the content.</param>
		private void UpdateDownloadProgress(int bytesDownloaded, int contentLength) {
			// Fire the event
			if (DownloadProgressFired != null)
				DownloadProgressFired(bytesDownloaded, contentLength);
		}
		#endregion

		/// <summary>
		/// Cancels this instance.
		/// </summary>
		public void Cancel() {
			// Checked only between 1 KB reads, so a blocked Read delays the cancel. The download it
			// stops resets the flag.
			cancelled = true;
		}

		/// <summary>
		/// For ClickOnce, this will get the remote file name via the last response from a server.
		/// </summary>
		/// <param name="uri">url</param>
		/// <returns>remote file name</returns>
		public static string GetRemoteFilename(string uri) {
			// This first response is closed once its header is read, before a second request is
			// made for the fallback name.
			WebRequest request = WebRequest.Create(uri);
			WebResponse response = request.GetResponse();
			string filename = response.Headers["Content-Disposition"];
			response.Close();
			if (filename == null) {
                WebRequest req = WebRequest.Create(uri);
                WebResponse res = req.GetResponse();
                // Fallback: the last path segment of the final URL after redirects, e.g.
                // "/sub/file.zip" gives "file.zip".
                filename = res.ResponseUri.LocalPath.Substring(res.ResponseUri.LocalPath.LastIndexOf('/') + 1);
                res.Close();
            }
			// Content-Disposition such as attachment; filename="a.srt" gives index 22, and the
			// text between the quotes becomes "a.srt". Unquoted, filename=a.srt gives the text up
			// to the next ';'.
			int index = filename.IndexOf('"') + 1;
			if (index > 0) {
				int lastindex = filename.IndexOf('"', index);
				filename = filename.Substring(index, lastindex - index);
			} else if ((index = filename.IndexOf("filename=")) > -1) {
				filename = filename.Substring(index + 9).Split(';')[0];
			}
			return filename;
		}
	} // end of class line
} // end of namespace line
