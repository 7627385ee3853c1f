/*
 * Plays a video file as a dynamic texture and exposes its file name, elapsed percentage and
 * playback speed as scene properties. One construction path takes a file name and fetches the
 * texture through TextureLoader. The other creates an empty texture and gets its file name from
 * FromLogItem, which reads the string BuildLogItem appended after the base fields.
 */
using PrisaZo.Scenes;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Media.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Media
{
    public class VideoTexture : ADynamicTexture
    {
        private string mFileName;
        private GlVideoTexture mTexture;

        internal VideoTexture(string iFileName)
            : base(TextureLoader.Singleton.GetControllableVideoTexture(iFileName))
        {
            Initialise(iFileName);
        }

        public VideoTexture()
        {
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mFileName);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            Initialise(iLogItem.ReadString());
        }
        
        private void Initialise(string iFileName)
        {
            mFileName = iFileName;
            mTexture = TextureLoader.Singleton.GetControllableVideoTexture(iFileName);
            UnderlyingTexture = mTexture;
        }

        [ExposedProperty("File name")]
        public string Path
        {
            get { return mFileName; }
        }

        public float Duration
        {
            get { return mTexture.Duration; }
        }

        [ExposedProperty("% Elapsed")]
        [IntLimits(Min=0, Max=100)]
        [Trackbar(1)]
        public int Position
        {
            // Converts seconds to a whole percentage of Duration. For example, 30 s into a 120 s
            // video reads 25, and setting 50 seeks to 60 s.
            get { return (int)(mTexture.GetPosition() * 100 / Duration); }
            set { mTexture.SetPosition((value * Duration) / 100); }
        }

        [ExposedProperty("Playback speed", "Has no effect for wma files")]
        [FloatLimits(Min = 0.01f)]
        public float PlaybackSpeed
        {
            get { return mTexture.GetPlaybackSpeed(); }
            set { mTexture.SetPlaybackSpeed(value); }
        }
    }
}
