/*
 * A mutable, serializable holder for two values; the parsers use it for (title, URL) pairs.
 */
using System;

namespace MireNex.MovieStructure
{
    [Serializable]
    public class Pair<T1, T2>
    {
        #region Members

        private T1 item1;
        private T2 item2;

        #endregion

        #region Properties

        public T1 Item1
        {
            get { return item1; }
            set { item1 = value; }
        }

        public T2 Item2
        {
            get { return item2; }
            set { item2 = value; }
        }

        #endregion

        #region Constructor

        public Pair(T1 t1, T2 t2)
        {
            this.item1 = t1;
            this.item2 = t2;
        }

        #endregion
    }
}
