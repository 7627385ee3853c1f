/*
 * Fills MainForm's property grid for a point morph, a colour filter and an image item through the
 * form's private PopulatePropertyGrid. It then drives the rows as a user's clicks and edits do.
 * Row, Edit and Set reach the grid's private VisibleRows, BeginEdit and Commit by reflection, so
 * each must keep the name and parameters used here. A last test checks ColorUtils.RgbToHsb on one
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PrisaZo.Controller.New;
using PrisaZo.Gui;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Scenes.Effects.ColourFilters;
using VisualHint.SmartPropertyGrid;
using PropertyGrid = VisualHint.SmartPropertyGrid.PropertyGrid;
using Xunit;

namespace PrisaZo.Tests
{
    /// <summary>
    /// The property grid as MainForm fills it for a selected object.
    /// </summary>
    public class PropertyGridTests : ProgramTest
    {
        /// <summary>
        /// These flags take public and non-public instance members, which covers the private grid
        /// and form members reached below.
        /// </summary>
        private const BindingFlags ALL = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        private static PropertyGrid Fill(MainForm iForm, object iObject, string iName)
        {
            PropertyGrid lGrid = Helpers.Field<PropertyGrid>(iForm, "mPropertyGrid");
            // The grid is cleared first, so rows left from the previous object do not mix with the
            // new ones.
            lGrid.Clear();
            typeof(MainForm).GetMethod("PopulatePropertyGrid", ALL, null, new[] { typeof(PropertyGrid), typeof(object), typeof(string) }, null)
                .Invoke(iForm, new[] { lGrid, iObject, iName });
            return lGrid;
        }

        /// <summary>The row of the grid with a label.</summary>
        private static Property Row(PropertyGrid iGrid, string iLabel)
        {
            List<Property> lRows = (List<Property>)typeof(PropertyGrid).GetMethod("VisibleRows", ALL).Invoke(iGrid, null);
            // Single fails when no row has that label, and also when two rows share it.
            return lRows.Single(r => (string)typeof(Property).GetField("mLabel", ALL).GetValue(r) == iLabel);
        }

        /// <summary>Starts editing a row as a click on its value does; gives the editor, or null.</summary>
        private static Control Edit(PropertyGrid iGrid, Property iRow)
        {
            // The rectangle is passed as the value cell's bounds. Rows such as check boxes get no
            // in-place control, so null comes back for them.
            typeof(PropertyGrid).GetMethod("BeginEdit", ALL).Invoke(iGrid, new object[] { iRow, new Rectangle(100, 0, 100, 20) });
            return iGrid.InPlaceControl;
        }

        /// <summary>Writes a value through the grid, as its editors do; says whether it was taken.</summary>
        private static bool Set(PropertyGrid iGrid, Property iRow, object iValue)
        {
            return (bool)typeof(PropertyGrid).GetMethod("Commit", ALL).Invoke(iGrid, new[] { iRow, iValue });
        }

        [Fact]
        public void SceneRowsGetTheirEditorsAndTheirLimitsAndReadOnlyHold()
        {
            // As the program's start does before the main window.
            PrisaZo.Controller.SceneManager.Singleton.LoadScenesFromAssembly(typeof(MainForm).Assembly);
            using (MainForm lForm = new MainForm())
            {
                lForm.Show();
                Application.DoEvents();
                PointMorph lMorph = new PointMorph();
                PropertyGrid lGrid = Fill(lForm, lMorph, "Point morph");

                Property lRainbow = Row(lGrid, "Rainbow");
                Assert.IsType<PropertyCheckboxLook>(lRainbow.Look);
                bool lWas = lMorph.Rainbow;
                // A check box row toggles its value on the edit click itself and opens no editor.
                Assert.Null(Edit(lGrid, lRainbow));
                Assert.Equal(!lWas, lMorph.Rainbow);

                Property lRotate = Row(lGrid, "Rotate factor");
                PropInPlaceTrackbar lTrack = Assert.IsType<PropInPlaceTrackbar>(Edit(lGrid, lRotate));
                Assert.True(lTrack.RealtimeChange);
                Assert.True(Set(lGrid, lRotate, 1.5f));
                Assert.Equal(1.5f, lMorph.RotateFactor);
                // 5 is above the maximum of 2 shown in the row's comment, so the commit is refused
                // and 1.5 stays.
                Assert.False(Set(lGrid, lRotate, 5f));
                Assert.Equal(1.5f, lMorph.RotateFactor);
                Assert.Contains("Max = 2", lRotate.Comment);

                Property lColour = Row(lGrid, "Colour");
                Assert.IsType<PropertyAlphaColorLook>(lColour.Look);
                PropInPlaceList lColourList = Assert.IsType<PropInPlaceList>(Edit(lGrid, lColour));
                Assert.True(lColourList.RealtimeChange);

                ColourFilter lFilter = new ColourFilter();
                lGrid = Fill(lForm, lFilter, "Colour filter");
                Property lPreset = Row(lGrid, "Preset");
                Assert.IsType<PropInPlaceList>(Edit(lGrid, lPreset));
                Assert.True(Set(lGrid, lPreset, ColourFilter.ePresets.Colour_Wheel));
                Assert.Equal(ColourFilter.ePresets.Colour_Wheel, lFilter.Preset);

                string lPicture = Path.Combine(Path.GetTempPath(), "prisazo-grid.png");
                using (Bitmap lBitmap = new Bitmap(8, 8))
                    lBitmap.Save(lPicture);
                ImageInfo lImage = MediaManager.Singleton.InsertBackgroundImage(lPicture);
                lGrid = Fill(lForm, lImage, "grid.png");
                Property lPath = Row(lGrid, "Path");
                // The path row is read-only in three ways: it is flagged, it gets no editor and it
                // refuses a commit.
                Assert.True(lPath.Value.ReadOnly);
                Assert.Null(Edit(lGrid, lPath));
                Assert.False(Set(lGrid, lPath, "/elsewhere.png"));
                Assert.Equal(lPicture, lImage.Path);
                // The form is closed through Helpers before the using block disposes it.
                Helpers.CloseMainWindow(lForm);
            }
        }

        [Fact]
        public void RgbToHsbGivesHueInDegreesAndSaturationAndBrightness()
        {
            // With the usual HSB formulas on 30, 144, 255, brightness is 255/255 = 1 and
            // saturation is (255 - 30)/255 ≈ 0.882. Hue is 60 × (4 + (30 - 144)/225) ≈ 209.6. The
            // alpha of 200 plays no part in these values.
            Color lColour = Color.FromArgb(200, 30, 144, 255);
            double lHue, lSaturation, lBrightness;
            ColorUtils.RgbToHsb(lColour, out lHue, out lSaturation, out lBrightness);
            Assert.InRange(lHue, 209, 211);
            Assert.InRange(lSaturation, 0.88, 0.89);
            Assert.Equal(1.0, lBrightness);
        }
    }
}
