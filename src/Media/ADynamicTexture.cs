/*
 * Adds play control and beat-driven refresh to a texture whose underlying GL texture changes over
 * time. Becoming active starts the underlying texture and becoming inactive pauses it, by way of
 * the Playing setter. In RefreshOnBeat mode, binding takes the base path, which calls the wrapped
 * texture's glBindTexture, only on frames where the beat processor reports a new beat for the
 * renderer's current frame index. On every other frame the current image is bound through
 * glBindWithoutUpdating.
 */
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Media.OpenGl;

using Tao.OpenGl;

namespace PrisaZo.Media
{
    public abstract class ADynamicTexture : ATexture
    {
        public enum ePlayModes { Continuous, RefreshOnBeat }
        
        private bool mPlaying;
        private AGlDynamicTexture mTexture;
        private ePlayModes mPlayMode;

        internal ADynamicTexture(AGlDynamicTexture iWrapped)
            : base(iWrapped)
        {
            mTexture = iWrapped;
            ActiveStateChange += new StateChange(ADynamicTexture_ActiveStateChange);
        }

        internal ADynamicTexture()
        {
            ActiveStateChange += new StateChange(ADynamicTexture_ActiveStateChange);
        }

        private void ADynamicTexture_ActiveStateChange(ADrawable iSender, bool iValue)
        {
            if (iValue) Playing = true;
            else Playing = false;
        }

        public override void glBindTexture()
        {
            if (mPlayMode == ePlayModes.RefreshOnBeat && !mAudio.BeatProcessor.IsNewBeat(mRenderer.FrameIndex))
            {
                glBindWithoutUpdating();
                return;
            }

            base.glBindTexture();
        }

        public void glBindWithoutUpdating()
        {
            mTexture.glBindWithoutUpdating();
        }

        [ExposedProperty("Playing", "Whether the media item is currently playing")]
        public bool Playing
        {
            get { return mPlaying; }
            set
            {
                mPlaying = value;
                if (mPlaying) mTexture.Start();
                else mTexture.Pause();
            }
        }

        [ExposedProperty("Play mode", "Media item updates can be made continuous or on each new beat")]
        public ePlayModes PlayMode
        {
            get { return mPlayMode; }
            set { mPlayMode = value; }
        }

        internal override AGlTexture UnderlyingTexture
        {
            set
            {
                // Keeps the typed reference in step with the base's own reference. A texture that
                // is not an AGlDynamicTexture throws InvalidCastException here, before the base
                // reference is touched.
                mTexture = (AGlDynamicTexture)value;
                base.UnderlyingTexture = value;
            }
        }
    }
}
