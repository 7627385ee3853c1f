/*
 * Describes one image file as a drawable item. The constructor stores the path, takes the file's
 * own name from it, and sets the error code from whether the file exists. UpdateErrorCode
 * re-checks the file later. CreateInstance builds an ImageTexture from the path, sets the error
 * code to 0 when that succeeds, and on an AvException records that exception's code before
 * rethrowing it.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Scenes;
using PrisaZo.Media;
using PrisaZo.Controller;

namespace PrisaZo.Controller.New
{
    public class ImageInfo : DrawableInfo
    {
        public enum eType { Background, Foreground, Logo };
        private string mPath;

        public ImageInfo(MediaManager iParent, string iPath) : base(iParent)
        {            
            mPath = iPath;
            // FileInfo.Name is the last path component only, so "C:\pics\a.png" gives the name
            // "a.png".
            mName = new System.IO.FileInfo(iPath).Name;
            
            bool exists = System.IO.File.Exists(mPath);

            if (exists)
                mErrorCode = 0;
            else
                mErrorCode = AvException.FILE_NOT_FOUND;
        }

        public ImageInfo() { }

        public override void UpdateErrorCode()
        {
            bool exists = System.IO.File.Exists(mPath);

            // Only moves between 0 and FILE_NOT_FOUND; any other code, such as one recorded by a
            // failed CreateInstance, is left unchanged.
            if (ErrorCode == AvException.FILE_NOT_FOUND)
            {
                if (exists)
                    ErrorCode = 0;
            }
            else if (ErrorCode == 0)
            {
                if (!exists)
                    ErrorCode = AvException.FILE_NOT_FOUND;
            }
        }

        [ReadOnly]
        [ExposedProperty("Path")]
        public string Path
        {
            get { return mPath; }
            set { mPath = value; }
        }

        public override ADrawable CreateInstance()
        {
            try
            {
                ADrawable toReturn = new ImageTexture(mPath);
                ErrorCode = 0;
                return toReturn;
            }
            catch (AvException e)
            {
                ErrorCode = e.ErrorCode;
                throw e;
            }
        }
    }
}
