/*
 * Exception that carries an integer error code next to its message, so handlers can branch on the
 * kind of failure without parsing text; the code is set once at construction and is only read
 * afterwards.
 */
using System;

namespace PrisaZo
{
    public class AvException : Exception
    {
        /*
         * Exception codes
         */
        public const int FILE_NOT_FOUND = 1;
        public const int DEVICE_NOT_FOUND = 2;
        public const int DEVICE_LOST = 3;
        public const int UNRECOGNISED_FORMAT = 4;
        public const int NO_AVAILABLE_OBJECT = 5;
        public const int UNKNOWN = 6;
        private int mErrorCode;

        public AvException(string iMessage, int iErrorCode)
            : base(iMessage)
        {
            mErrorCode = iErrorCode;
        }

        public int ErrorCode
        {
            get {
                return mErrorCode;
            }
        }
    }
}
