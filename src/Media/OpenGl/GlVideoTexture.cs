/*
 * Video-backed dynamic texture. Each playback control looks up the stream registered under mChild
 * in the texture loader singleton on every call and forwards the request to it.
 */
using Tao.OpenGl;

using OpenTK.Graphics;

using PrisaZo.Utils;
using PrisaZo.Scenes;

namespace PrisaZo.Media.OpenGl
{
    internal class GlVideoTexture : AGlDynamicTexture
    {
        /// <summary>
        /// The base gets only the file-name part of iName, so a path ending in clip.avi passes
        /// clip.avi.
        /// </summary>
        internal GlVideoTexture(string iName, string iStream) : base(new System.IO.FileInfo(iName).Name, iStream)
        {
            
        }

        public override void Pause() { TextureLoader.Singleton.GetDsStream(mChild).Pause(); }
        public override void Start() { TextureLoader.Singleton.GetDsStream(mChild).Start(); }
        public override void Stop() { TextureLoader.Singleton.GetDsStream(mChild).Stop(); }

        public void SetPlaybackSpeed(float iSpeed)
        {
            // Negative speeds are dropped without error; zero is passed through.
            if (iSpeed >= 0.0f)
            {
                TextureLoader.Singleton.GetDsStream(mChild).SetPlaybackSpeed(iSpeed);
            }
        }

        public float GetPlaybackSpeed()
        {
            return TextureLoader.Singleton.GetDsStream(mChild).GetPlaybackSpeed();
        }

        public void SetPosition(float iPosition)
        {
            // Positions outside 0 to Duration inclusive are dropped without error. Duration is
            // read again on each call.
            if (iPosition >= 0 && iPosition <= TextureLoader.Singleton.GetDsStream(mChild).Duration)
            {
                TextureLoader.Singleton.GetDsStream(mChild).SetPosition(iPosition);
            }
        }

        public float GetPosition()
        {
            return TextureLoader.Singleton.GetDsStream(mChild).GetPosition();
        }

        public float VideoLength { get { return TextureLoader.Singleton.GetDsStream(mChild).Duration; } }
    
    }
}
