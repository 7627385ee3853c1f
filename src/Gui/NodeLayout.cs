/*
 * Stores a node's name and its position as a PointF. The constructor sets both, and the properties
 * can read or replace them at any time, with no checks and no change notification.
 */
using System.Drawing;

namespace PrisaZo.Gui
{
    public class NodeLayout
    {
        #region Attributes
        private string mName;
        private PointF mPosition;
        #endregion
        #region Constructors
        public NodeLayout(string iName, PointF iPosition)
        {
            mName = iName;
            mPosition = iPosition;
        }
        #endregion
        #region Properties
        public PointF Location
        {
            get
            {
                return mPosition;
            }
            set
            {
                mPosition = value;
            }
        }
        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }
        #endregion
    }
}
