/*
 * Gives each trailer title a unique integer index, and keeps a trashed flag for each index in a
 * second dictionary keyed the same way. Add fills both dictionaries and Remove clears both; the
 * Trash overloads and IsTrashed work on the flags.
 */
using System;
using System.Collections.Generic;

namespace MireNex.HDTrailers
{
    #region TrailerFileIndexCollection class

    [Serializable]
    public class TrailerFileIndexCollection : SerializableObject<TrailerFileIndexCollection>
    {
        #region Properties

        private Dictionary<String, int> list;
        public Dictionary<String, int> IndexCollection { get { return list; } }

        private Dictionary<int, bool> trashList;
        public Dictionary<int, bool> TrashCollection { get { return trashList; } }

        /// <summary>
        /// Only grows, so indexes are never reused: adding "a" gives 0, adding "b" gives 1, and
        /// after "a" is removed the next Add gives 2.
        /// </summary>
        private int indexCounter;
        #endregion


        #region Constructor

        public TrailerFileIndexCollection()
        {
            list = new Dictionary<String, int>();
            trashList = new Dictionary<int, bool>();
            indexCounter = 0;
        }

        #endregion


        #region Methods

        public TrailerFileIndex Add(String title)
        {
            // A duplicate title throws here, before the flag or the counter changes.
            list.Add(title, indexCounter);
            trashList.Add(indexCounter, false);
            return new TrailerFileIndex(indexCounter++, title);
        }

        public bool Remove(String title)
        {
            // An unknown title throws here, before either dictionary is touched.
            trashList.Remove(list[title]);
            return list.Remove(title);
        }

        public int Contains(String title)
        {
            int indexKey;
            if (list.TryGetValue(title, out indexKey))
            {
                return indexKey;
            }
            else
            {
                return -1;
            }
        }

        public void Trash(int index)
        {
            // An index with no entry is added as trashed rather than rejected.
            trashList[index] = true;
        }

        public void Trash(String title)
        {
            trashList[list[title]] = true;
        }

        public bool IsTrashed(int index)
        {
            return trashList[index];
        }
        #endregion
    }

    #endregion

}
