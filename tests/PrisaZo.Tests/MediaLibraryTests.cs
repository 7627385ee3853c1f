/*
 * Checks the background-image library held by the MediaManager singleton. Small PNG files are
 * inserted, named and weighted, written to an XML file and read back, and then the weighted choice
 * is sampled. Items left by other tests stay in the shared library, so the test zeroes their
 * weights and finds its own items by path. A missing file keeps its error code and weight through
 * the round trip, yet it is never chosen.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using PrisaZo.Controller.New;
using PrisaZo.Media;
using Xunit;

namespace PrisaZo.Tests
{
    public class MediaLibraryTests : ProgramTest
    {
        private static string Picture(string iName)
        {
            // Each name gives one fixed file in the temporary folder, so a later run overwrites
            // the picture written by an earlier one.
            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-" + iName + ".png");
            using (Bitmap lBitmap = new Bitmap(8, 8))
                lBitmap.Save(lFile);
            return lFile;
        }

        [Fact]
        public void LibraryWrittenAndReadBackKeepsItsItemsAndTheWeightedChoiceSkipsMissingAndUnweightedOnes()
        {
            MediaManager lLibrary = MediaManager.Singleton;
            string lKept = Picture("kept"), lUnweighted = Picture("unweighted");
            ImageInfo lChosen = lLibrary.InsertBackgroundImage(lKept);
            lChosen.Name = "Chosen one";
            lChosen.Weight = 2;
            lLibrary.InsertBackgroundImage(lUnweighted).Weight = 0;
            ImageInfo lMissing = lLibrary.InsertBackgroundImage("/nowhere/missing.png");
            lMissing.Weight = 5;
            Assert.Equal(1, lMissing.ErrorCode);
            // Every other item, including any left by earlier tests, gets weight 0, so only the
            // chosen picture and the missing file still hold weight.
            foreach (DrawableInfo lOther in lLibrary.BackgroundImages.Where(i => i != lChosen && i != lMissing))
                lOther.Weight = 0;

            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-medialibrary.xml");
            lLibrary.Serialize(lFile);
            MediaManager.DeSerialize(lFile);

            ImageInfo lChosenAgain = lLibrary.BackgroundImages.Cast<ImageInfo>().Single(i => i.Path == lKept);
            Assert.Equal("Chosen one", lChosenAgain.Name);
            Assert.Equal(2, lChosenAgain.Weight);
            Assert.Equal(0, lLibrary.BackgroundImages.Cast<ImageInfo>().Single(i => i.Path == lUnweighted).Weight);
            ImageInfo lMissingAgain = lLibrary.BackgroundImages.Cast<ImageInfo>().Single(i => i.Path == "/nowhere/missing.png");
            Assert.Equal(1, lMissingAgain.ErrorCode);
            Assert.Equal(5, lMissingAgain.Weight);

            lChosenAgain.Weight = 3;
            // The last item's running total is 3, which is the chosen picture's weight alone: the
            // missing item's 5 and every zero weight add nothing to it.
            Assert.Equal(3, lLibrary.BackgroundImages.Last().AccumulatedWeight);
            for (int i = 0; i < 40; i++)
                Assert.Equal(lKept, ((ImageTexture)lLibrary.CreateWeightedBackground()).Path);

            // Deleting an item weighs its list again: the whole chance goes to the one left with a weight.
            string lWeighted = Picture("weighted");
            lLibrary.InsertBackgroundImage(lWeighted).Weight = 1;
            lChosenAgain.Delete();
            Assert.Equal(1, lLibrary.BackgroundImages.Last().AccumulatedWeight);
            for (int i = 0; i < 40; i++)
                Assert.Equal(lWeighted, ((ImageTexture)lLibrary.CreateWeightedBackground()).Path);
        }
    }
}
