/*
 * Attribute that marks a property as editable in the GUI. It carries a display name, an optional
 * description and a sub-category.
 */
using System;

namespace PrisaZo.Scenes.Attributes
{
    /// <summary>
    /// This is attribute is attached to properties that can be changed via the GUI.
    /// </summary>
    public class ExposedPropertyAttribute : Attribute
    {
        private string mFriendlyName;
        private string mDescription;
        private string mSubcat;
        #region Constructors
        /// <summary>
        /// The one-argument form sets the description to an empty string rather than leaving it
        /// null. The sub-category stays null unless it is given as a named argument.
        /// </summary>
        public ExposedPropertyAttribute(string iFriendlyName)
        {
            mFriendlyName = iFriendlyName;
            mDescription = "";
        }
        public ExposedPropertyAttribute(string iFriendlyName, string iDescription)
        {
            mFriendlyName = iFriendlyName;
            mDescription = iDescription;
        }
        #endregion
        #region Properties
        public string FriendlyName
        {
            get
            {
                return mFriendlyName;
            }
        }
        public string Description
        {
            get
            {
                return mDescription;
            }
        }
        /// <summary>
        /// It has a public setter, so uses can write SubCategory="Timings" as a named attribute
        /// argument alongside either constructor.
        /// </summary>
        public string SubCategory
        {
            get
            {
                return mSubcat;
            }
            set
            {
                mSubcat = value;
            }
        }

        #endregion
    }
}
