/*
 * Describes a video file by its path and creates a VideoTexture for it on demand, keeping
 * ErrorCode at FILE_NOT_FOUND while the file is missing.
 */
using PrisaZo.Scenes.Attributes;
using PrisaZo.Media;
using System.IO;

namespace PrisaZo.Controller.New
{
  public class VideoInfo : DrawableInfo
  {
    private string mPath;
    public VideoInfo(MediaManager iParent, string iPath) : base(iParent)
    {
      mPath = iPath;
      // Name is only the file-name part of the path, e.g. "clips/intro.avi" gives "intro.avi".
      Name = new FileInfo(iPath).Name;

      bool exists = System.IO.File.Exists(mPath);
      if (exists)
        mErrorCode = 0;
      else
        mErrorCode = AvException.FILE_NOT_FOUND;
    }

    public VideoInfo() { }

    #region IAvInfo Members
    public override Scenes.ADrawable CreateInstance()
    {
      try
      {
        Scenes.ADrawable vt = new VideoTexture(mPath);
        ErrorCode = 0;
        return vt;
      }
      catch (AvException ex)
      {
        ErrorCode = ex.ErrorCode;
        throw ex;
      }
    }
    #endregion

    #region Properties
    [ReadOnly]
    [ExposedProperty("Path")]
    public string Path
    {
      get { return mPath; }
      set { mPath = value; }
    }

    public override void UpdateErrorCode()
    {
      // Only switches between 0 and FILE_NOT_FOUND. Any other code set by a failed CreateInstance
      // is kept, even when the file exists.
      bool exists = System.IO.File.Exists(mPath);
      if (ErrorCode == AvException.FILE_NOT_FOUND && exists)
        ErrorCode = 0;
      else if (ErrorCode == 0 && !exists)
        ErrorCode = AvException.FILE_NOT_FOUND;
    }
    #endregion
  }
}
