/*
 * Wraps an image file as a texture whose underlying texture comes from the shared TextureLoader by
 * file name. The log item stores the name after the base fields, and reading it back runs
 * Initialise again, so a restored texture loads the file anew.
 */
using PrisaZo.OpenGl;
using PrisaZo.Utils;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Controller.New;
using Tao.OpenGl;

namespace PrisaZo.Media
{
    public class ImageTexture : ATexture
    {
        private string mFileName = null;

        public ImageTexture(string iFileName)
        {
            Initialise(iFileName);
        }

        public ImageTexture() { }

        private void Initialise(string iFileName)
        {
            mFileName = iFileName;
            UnderlyingTexture = TextureLoader.Singleton.GetImageTexture(mFileName);
        }

        public override void BuildLogItem(LogLineBuilder iBuilder)
        {
            base.BuildLogItem(iBuilder);
            iBuilder.AppendString(mFileName);
        }

        public override void FromLogItem(LogLine iLogItem)
        {
            base.FromLogItem(iLogItem);
            // The base fields are read before the name, in the same order BuildLogItem writes
            // them.
            Initialise(iLogItem.ReadString());
        }

        [ExposedProperty("File")]
        public string Path
        {
            get { return mFileName; }
        }
    }
}
