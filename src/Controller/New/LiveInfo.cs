/*
 * Describes a live capture device as a media source. It takes the path and name from a DirectShow
 * device and sets the error code by asking the texture loader whether a stream exists at that
 * path. A LiveTexture for the path is built on demand, and UpdateErrorCode repeats the existence
 * check so the code follows the device going away and coming back.
 */
using System;
using PrisaZo.Media;
using DirectShowLib;
using PrisaZo.Scenes.Attributes;

namespace PrisaZo.Controller.New
{
    public class LiveInfo : DrawableInfo
    {
        #region Members

        private string mPath;

        private string mFullName;

        #endregion

        #region Public methods

        public LiveInfo(MediaManager iParent, DsDevice iDevice)
            : base(iParent)
        {
            mPath = iDevice.DevicePath;
            mName = iDevice.Name;
            mFullName = iDevice.Name;
            
            bool lExists = TextureLoader.Singleton.DoesStreamExist(mPath);
            if (lExists)
            {
                mErrorCode = 0;
            }
            else
            {
                mErrorCode = AvException.DEVICE_NOT_FOUND;
            }
        }
        /// <summary>
        /// Leaves mPath and mFullName null.
        /// </summary>
        public LiveInfo()
        {
        }
        public override Scenes.ADrawable CreateInstance()
        {
            try
            {
                Scenes.ADrawable lDrawable = new LiveTexture(mPath);
                ErrorCode = 0;
                return lDrawable;
            }
            catch (AvException ex)
            {
                // A failed LiveTexture construction records the exception's own code before
                // passing the exception on to the caller.
                ErrorCode = ex.ErrorCode;
                throw ex;
            }
        }
        public override void UpdateErrorCode()
        {
            bool lExists = TextureLoader.Singleton.DoesStreamExist(mPath);
            // Only switches between 0 and DEVICE_NOT_FOUND; any other error code, such as one
            // recorded by CreateInstance, is kept even when the device is present.
            if (ErrorCode == AvException.DEVICE_NOT_FOUND && lExists)
            {
                ErrorCode = 0;
            }
            if (ErrorCode == 0 && !lExists)
            {
                ErrorCode = AvException.DEVICE_NOT_FOUND;
            }
        }

        #endregion

        #region Public properties

        [ReadOnly]
        [ExposedProperty("Path")]
        public string Path { get { return mPath; } set { mPath = value; } }

        [ReadOnly]
        [ExposedProperty("Source name")]
        public String FullName
        {
            get { return mFullName; }
            set { mFullName = value; }
        }

        #endregion
    }
}
