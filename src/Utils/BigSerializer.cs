/*
 * Writes a text file of named sections, each opened with #BEGIN_ and a name and closed with #END,
 * starting with a header section that holds the format line. Lines from AddLine are flushed only
 * by the next EndSection or by Close, which releases the file.
 */
namespace PrisaZo.Utils
{
    public class BigSerializer
    {
        private System.IO.StreamWriter mWriter;

        public BigSerializer(string iFileName)
        {
            mWriter = new System.IO.StreamWriter(iFileName);
            BeginSection("TORBEREL_HEADER");
            mWriter.WriteLine("FileFormat = 1.0");
            EndSection();
        }

        public void BeginSection(string iName)
        {
            mWriter.WriteLine("#BEGIN_" + iName);
        }

        public void EndSection()
        {
            mWriter.WriteLine("#END");
            mWriter.Flush();
        }

        public void AddLine(LogLineBuilder iBuilder)
        {
            mWriter.WriteLine(iBuilder.ToString());
        }

        public void Close()
        {
            mWriter.Close();
        }
    }
}
