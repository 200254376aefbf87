/*
 * Pairs an integer index with a trailer title; both are set once in the constructor and exposed
 * only through read-only properties.
 */
using System;


namespace MireNex.HDTrailers
{
    [Serializable]
    public class TrailerFileIndex
    {
        private int index;
        private string trailerTitle;

        public int Index
        {
            get { return index; }
        }
        public string TrailerTitle
        {
            get { return trailerTitle; }
        }

        public TrailerFileIndex(int index, string trailerTitle)
        {
            this.index = index;
            this.trailerTitle = trailerTitle;
        }
    }
}
