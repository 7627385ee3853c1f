using PrisaZo.Scenes;
using System.Text;

namespace PrisaZo.Utils
{
    /// <summary>
    /// Builds tab-separated logfile lines, so that lines keep a stable
    /// format as versions evolve
    /// </summary>
    public class LogLineBuilder
    {
        bool mEmpty = true;
        StringBuilder mBuilder = new StringBuilder();

        /// <summary>
        /// Order is R, G, B, A as integers 0 to 255; readers depend on this order.
        /// </summary>
        public void AppendSystemColour(System.Drawing.Color iColour)
        {
            AppendInt(iColour.R);
            AppendInt(iColour.G);
            AppendInt(iColour.B);
            AppendInt(iColour.A);
        }

        public void AppendColour(Colour iColour)
        {
            AppendFloat(iColour.Red);
            AppendFloat(iColour.Green);
            AppendFloat(iColour.Blue);
            AppendFloat(iColour.Alpha);
        }

        public void AppendBool(bool iBool)
        {
            Append(iBool);
        }

        public void AppendDouble(double iDouble)
        {
            Append(iDouble);
        }

        public void AppendFloat(double iFloat)
        {
            Append(iFloat);
        }

        public void AppendInt(int iValue)
        {
            Append(iValue);
        }

        public void AppendString(string iString)
        {
            Append(iString);
        }

        /// <summary>
        /// A null scene writes one field and a set one writes two, so readers must check the marker
        /// before reading a uid.
        /// </summary>
        public void AppendScene(ADrawable iDrawable)
        {
            if (iDrawable != null)
            {
                AppendString("SET");
                AppendInt(iDrawable.Uid);
            }
            else
            {
                AppendString("UNSET");
            }
        }

        /// <summary>
        /// Writes the element count first, e.g. {1.5, 2} becomes "2\t1.5\t2", so a reader knows how
        /// many fields follow.
        /// </summary>
        public void AppendFloatAry(float[] iFloatAry)
        {
            Append(iFloatAry.Length);
            for (int i = 0; i < iFloatAry.Length; ++i)
            {
                Append(iFloatAry[i]);
            }
        }

        /// <summary>
        /// The first item is written bare and every later one gets a leading tab; a null or empty
        /// item still adds an empty field, so a line can start or end with a separator.
        /// </summary>
        private void Append(object iItem)
        { 
            if(mEmpty)
            {
                mEmpty = false;
                mBuilder.Append(iItem);
            }
            else
            {
                mBuilder.Append("\t" + iItem);
            }
        }

        public override string ToString()
        {
            return mBuilder.ToString();
        }
    }
}
