using Tao.OpenGl;

using PrisaZo.OpenGl;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Utils;

namespace PrisaZo.Media
{
    /// <summary>
    /// A texture that supports video streams.
    /// </summary>
    public class LiveTexture : ADynamicTexture
    {
        // The device path of this texture.
        string mDevicePath;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="iDevicePath">Device path</param>
        public LiveTexture(string iDevicePath)
        {
            // The device path is stored and the controllable texture fetched straight away, so one
            // built this way is ready to draw.
            Initialise(iDevicePath);
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public LiveTexture()
        {

        }

        private void Initialise( string iDevicePath )
        {
            // Store the device path
            mDevicePath = iDevicePath;

            // Get a new controllable camera
            UnderlyingTexture = TextureLoader.Singleton.GetControllableLiveTexture(iDevicePath);

        }

        /// <summary>
        /// The parameterless constructor leaves the texture empty; reading the saved device path
        /// here is what attaches the live source.
        /// </summary>
        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            Initialise(iLogItem.ReadString());
        }

        /// <summary>
        /// The device path goes after the base fields, the same order FromLogItem reads them back
        /// in.
        /// </summary>
        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mDevicePath);
        }

        [ExposedProperty("Device path")]
        public string Path
        {
            get { return mDevicePath; }
        }
    }
}
