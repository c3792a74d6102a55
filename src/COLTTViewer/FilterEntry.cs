using System;
using System.Windows.Forms;

# region Class comment
/// <summary>
/// Class built for filtering purposes which takes the checklistbox and
/// adds a vector of strings which is loaded alphabetically to populate
/// the checklistbox for each filter. These are also cross referenced 
/// with a status using the class tools where they can be enabled or 
/// disabled from being displayed on the Html as gray out items.
/// </summary>
#endregion

namespace COLTTViewer
{
    /// <summary>
    /// One filter label together with its check state. A new entry starts checked when it has a
    /// label and unchecked when it has none.
    /// </summary>
    public class FilterEntry: IDisposable
    {
        // Entry of strings and status of checkbox
        public bool myState;
        public string myLabel;
        public filterstate myEditState;


        public FilterEntry(string s)
        {
            myState = true;
            myEditState = filterstate.@checked;
            myLabel = s;
        }

        public FilterEntry()
        {
            myState = false;
            myEditState = filterstate.@unchecked;
            myLabel = null;
        }

        #region Dispose Code
        /// <summary>
        /// Member function for Disposal
        /// </summary>
        void Destructor()
        {
        }
        #endregion

        #region Equals method override
        public override bool Equals(object obj)
        {
            // Two entries are equal when they are the same exact type and their labels match
            // without regard to case. Equals throws when this entry's label is null.
            if (obj != null && GetType() == obj.GetType())
            {
                FilterEntry item = (FilterEntry)obj;
                // GetHashCode is not overridden, so hash-based collections will not honour this
                // equality.
                return myLabel.Equals(item.myLabel, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
        #endregion
        #region CLR Wrappers

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The standard dispose pattern: release resources, then skip finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
