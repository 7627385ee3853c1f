namespace PrisaZo.Media.Directshow
{
    /// <summary>
    /// Failure to load or play a media item; its code is one of AvException's.
    /// </summary>
    public class MediaException : AvException
    {
        public MediaException(string iMessage, int iErrorCode)
            : base(iMessage, iErrorCode)
        {
        }
    }
}
