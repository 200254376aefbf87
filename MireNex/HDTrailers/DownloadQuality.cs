/*
 * Names three trailer download qualities, matching 480p, 720p and 1080p.
 */
using System;


namespace MireNex.HDTrailers
{
    [Serializable]
    public enum DownloadQuality
    {
        Q480p,
        Q720p,
        Q1080p
    }
}
