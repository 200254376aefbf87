/*
 * Keeps a list of search gadgets and writes it to a fixed relative file after every add or remove,
 * through the Serialize(string) of the SerializableObject base. Enumeration walks the same live
 * list. SearchGadget equality looks only at the command tooltip, ignoring case, so list lookups
 * and removal match by tooltip rather than by instance. Each gadget takes its id from a static
 * counter shared by all gadgets.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace MireNex.SearchGadgetLib
{
    [Serializable]
    public class SearchGadgetCollection : SerializableObject<SearchGadgetCollection>, IEnumerable
    {

        #region Constructors and initialization


        public SearchGadgetCollection()
        {
            searchGadgets = new List<SearchGadget>();
        }


        #endregion


        #region Public properties


        /// <summary>
        /// Returns the live list, so edits made through it are not saved until Serialize is called.
        /// </summary>
        public List<SearchGadget> SearchGadgets
        {
            get
            {
                return searchGadgets;
            }
        }


        #endregion


        #region Public methods


        /// <summary>
        /// Duplicates by tooltip are not rejected; the list can hold several equal gadgets.
        /// </summary>
        public void AddGadget(SearchGadget sg)
        {
            searchGadgets.Add(sg);
            Serialize();
        }

        /// <summary>
        /// Removes the first gadget whose command tooltip matches ignoring case; if none matches,
        /// the list is unchanged but is still written out.
        /// </summary>
        public void RemoveGadget(SearchGadget sg)
        {
            searchGadgets.Remove(sg);
            Serialize();
        }

        public void Serialize()
        {
            // A relative path, so the file lands in the process's current directory.
            Serialize(SETTINGS_FILE_PATH);
        }


        #endregion


        #region IEnumerable Members


        /// <summary>
        /// Adding or removing a gadget while this enumerator is in use makes the List enumerator
        /// throw InvalidOperationException.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return searchGadgets.GetEnumerator();
        }


        #endregion


        #region Private members


        public const string SETTINGS_FILE_PATH = @"menuSearchGadgets.ssv";
        List<SearchGadget> searchGadgets;


        #endregion

    }


    [Serializable]
    public class SearchGadget
    {

        #region Constructors and initialization

        public SearchGadget(string actionCommand, string commandToolTip, string hoverToolTip)
        {
            this.actionCommand = actionCommand;
            this.commandToolTip = commandToolTip;
            this.hoverToolTip = hoverToolTip;
            clickedOnce = false;

            // The counter starts at -1, so the first gadget gets id 0 and the next gets 1.
            id = nextId = nextId + 1;
        }


        #endregion


        #region Public properties


        public string ActionCommand
        {
            get
            {
                return actionCommand;
            }
        }


        public string CommandToolTip
        {
            get
            {
                return commandToolTip;
            }
        }

        public string HoverToolTip
        {
            get
            {
                return hoverToolTip;
            }
        }

        public bool ClickedOnce
        {
            get
            {
                return clickedOnce;
            }
            set
            {
                clickedOnce = value;
            }
        }


        #endregion Public properties


        #region Public methods

        public override int GetHashCode()
        {
            // Equal gadgets, by the tooltip ignoring case, give equal hash codes.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(commandToolTip);
        }

        public override bool Equals(object obj)
        {
            return obj is SearchGadget && this == (SearchGadget)obj;
        }

        /// <summary>
        /// Only CommandToolTip is compared, ignoring case under the current culture. Action command
        /// and hover tooltip do not affect equality. Null equals only null.
        /// </summary>
        public static bool operator ==(SearchGadget sg1, SearchGadget sg2)
        {
            if ((object)sg1 == null || (object)sg2 == null)
                return (object)sg1 == (object)sg2;
            return sg1.CommandToolTip.Equals(sg2.CommandToolTip, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool operator !=(SearchGadget sg1, SearchGadget sg2)
        {
            return !(sg1 == sg2);
        }

        #endregion


        #region Private members

        /// <summary>
        /// Not used by equality or the hash code.
        /// </summary>
        private int id;

        private string actionCommand;
        private string commandToolTip;
        private string hoverToolTip;

        /// <summary>
        /// Skipped when serializing, so a restored gadget comes back with false.
        /// </summary>
        [NonSerialized]
        private bool clickedOnce;

        static private int nextId = -1;

        #endregion
    }
}
