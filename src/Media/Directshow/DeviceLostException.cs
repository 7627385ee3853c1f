/*
 * Media exception that always carries the DEVICE_LOST error code.
 */
namespace PrisaZo.Media.Directshow
{
    class DeviceLostException : MediaException
    {
        public DeviceLostException(string iMessage)
            : base(iMessage, AvException.DEVICE_LOST)
        {
        }
    }
}
