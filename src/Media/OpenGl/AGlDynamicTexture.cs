/*
 * Texture whose image comes from a shared video stream, looked up by key in TextureLoader.
 * Construction takes a usage count on the stream and disposal releases it. Binding copies the
 * stream's current frame into the texture only when the stream's frame index has changed or
 * nothing has been uploaded yet.
 */
using System;

namespace PrisaZo.Media.OpenGl
{
    abstract class AGlDynamicTexture : AGlTexture
    {
        protected string mChild;
        protected Boolean mHaventLoadedFirstFrameYet = true;
        protected int mLastFrameIndex = -1;

        internal AGlDynamicTexture(string iName, string iDsDeviceKey) : base(iName, iName)
        {
            TextureLoader.Singleton.IncrementStreamUsage(iDsDeviceKey);
            mChild = iDsDeviceKey;
        }

        public virtual float Duration
        {
            // Size and duration are read from the stream on every access.
            get { return TextureLoader.Singleton.GetDsStream(mChild).Duration; }
        }

        public override int Width
        {
            get { return TextureLoader.Singleton.GetDsStream(mChild).Width; }
        }

        public override int Height
        {
            get { return TextureLoader.Singleton.GetDsStream(mChild).Height; }
        }

        public override float WidthHeightRatio
        {
            get { return (float)TextureLoader.Singleton.GetDsStream(mChild).Width / TextureLoader.Singleton.GetDsStream(mChild).Height; }
        }

        public abstract void Start();

        public abstract void Pause();

        public abstract void Stop();

        public void glBindWithoutUpdating()
        {
            // Before the first upload this goes through the updating bind, so a frame still gets
            // uploaded.
            if (mHaventLoadedFirstFrameYet)
                glBindTexture();
            else
                base.glBindTexture();
        }

        public override void glBindTexture()
        {
            base.glBindTexture();
            int currentFrameIndex = TextureLoader.Singleton.GetDsStream(mChild).FrameIndex;
            if (mHaventLoadedFirstFrameYet || currentFrameIndex != mLastFrameIndex)
            {
                mLastFrameIndex = currentFrameIndex;
                TextureLoader.Singleton.GetDsStream(mChild).glCopyToTexture();
                mHaventLoadedFirstFrameYet = false;
            }
        }

        public override void glDestroyActions()
        {
            if (mInitialised)
            {
                base.glDestroyActions();
                // Resetting the flag makes the next bind upload the current frame again.
                mHaventLoadedFirstFrameYet = true;
            }
        }

        protected override void DisposeActions(bool iDisposing)
        {
            base.DisposeActions(iDisposing);
            // Releases the usage count taken in the constructor.
            TextureLoader.Singleton.DecrementStreamUsage(mChild);
        }
    }
}
