/*
 * Launches metaballs, a textured tunnel, filters, transitions, blends and a scene controller into
 * the output window and compares the read-back pixels with what each should draw. Test pictures
 * are drawn with GDI+, saved to temporary files and inserted as background images, and private
 * pins are reached by reflection. The Colour ranges and the weighted scene choice are checked
 * without a window. The last test triangulates one meta-sphere in GL feedback mode and measures
 * each vertex against the sphere.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PrisaZo.Controller;
using PrisaZo.Controller.New;
using PrisaZo.Gui;
using PrisaZo.OpenGl;
using PrisaZo.Output;
using PrisaZo.Scenes;
using PrisaZo.Scenes.BaseComponents;
using PrisaZo.Scenes.Composition;
using PrisaZo.Scenes.Controllers;
using PrisaZo.Scenes.CoreScenes;
using PrisaZo.Scenes.Effects;
using PrisaZo.Scenes.Effects.ColourFilters;
using PrisaZo.Scenes.Transitions;
using PrisaZo.Utils;
using Tao.OpenGl;
using Xunit;

namespace PrisaZo.Tests
{
    /// <summary>
    /// Each family of scenes launched into the output window as the Launch button does, with the
    /// pixels read back on the render thread.
    /// </summary>
    public class SceneTests : ProgramTest
    {
        /// <summary>
        /// Runs once before the first test of the class: GLUT is initialised and the scenes
        /// registered, so lookups such as Circles in SceneManager's list find their entries.
        /// </summary>
        static SceneTests()
        {
            // As the program's start does.
            Tao.FreeGlut.Glut.glutInit();
            SceneManager.Singleton.LoadScenesFromAssembly(typeof(MainForm).Assembly);
        }

        private static void Show(ADrawable iRoot, Action iChecks)
        {
            // The window is closed even when a check throws, so the next launch starts from a
            // closed window.
            OutputTests.Launch(OutputTests.GraphOf(iRoot));
            try
            {
                iChecks();
            }
            finally
            {
                OutputTests.Close();
            }
        }

        /// <summary>
        /// A 32x32 picture drawn by iDraw, in a temporary file.
        /// </summary>
        private static string Picture(string iName, Action<Graphics> iDraw)
        {
            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-" + iName + ".png");
            using (Bitmap lBitmap = new Bitmap(32, 32))
            {
                // The Graphics is disposed before Save, so all drawing is in the bitmap when it is
                // written.
                using (Graphics g = Graphics.FromImage(lBitmap))
                    iDraw(g);
                lBitmap.Save(lFile);
            }
            return lFile;
        }

        [Fact]
        public void MetaballsDrawTheirSurface()
        {
            Show(new MetaBallsSingle(), () =>
            {
                int lWidth, lHeight;
                Assert.True(OutputTests.WaitFor(() =>
                {
                    byte[] lPixels = OutputTests.ReadFrame(out lWidth, out lHeight);
                    int lLit = 0;
                    // A pixel counts as lit when R + G + B is above 60. More than one pixel in 50
                    // must be lit, for example over 6,144 of a 640 by 480 frame.
                    for (int i = 0; i < lPixels.Length; i += 4)
                        if (lPixels[i] + lPixels[i + 1] + lPixels[i + 2] > 60)
                            lLit++;
                    return lLit > lWidth * lHeight / 50;
                }, 5), "the metaballs drew nothing");
            });
        }

        [Fact]
        public void LaserWrapsItsWholePictureAlongTheTunnel()
        {
            // White but for a black band across the middle row.
            string lPicture = Picture("band", g => { g.Clear(Color.White); g.FillRectangle(Brushes.Black, 0, 12, 32, 8); });
            Laser lLaser = new Laser();
            Helpers.Field<SceneRef>(lLaser, "mBase").SetTarget(MediaManager.Singleton.InsertBackgroundImage(lPicture).CreateInstance());
            Show(lLaser, () =>
            {
                int lWidth = 0, lHeight = 0, lLit = 0;
                Assert.True(OutputTests.WaitFor(() =>
                {
                    byte[] lPixels = OutputTests.ReadFrame(out lWidth, out lHeight);
                    // Only the red channel is read; the picture is black and white, so above 100
                    // means a white part. More than one pixel in 20 must be lit, which is over
                    // 15,360 at 640 by 480.
                    lLit = Enumerable.Range(0, lPixels.Length / 4).Count(i => lPixels[i * 4] > 100);
                    return lLit > lWidth * lHeight / 20;
                }, 5), "the tunnel shows only the middle row, " + lLit + " lit pixels");
            });
        }

        [Fact]
        public void NegativeFilterInvertsItsPicture()
        {
            string lPicture = Picture("orange", g => g.Clear(Color.FromArgb(255, 160, 0)));
            DNegative lFilter = new DNegative();
            ADrawable lImage = MediaManager.Singleton.InsertBackgroundImage(lPicture).CreateInstance();
            lFilter.Child.SetTarget(lImage);
            Show(lFilter, () =>
            {
                // Inverting each channel of the orange picture gives 255 - 255 = 0, 255 - 160 = 95
                // and 255 - 0 = 255.
                OutputTests.WaitForCentre(c => OutputTests.Near(c, Color.FromArgb(0, 95, 255), 40), "the inverted picture", 5);
                // Set again to the scene it holds, the pin keeps that scene alive.
                lFilter.Child.SetTargetDisposeOfOld(lImage);
                // After a second in which a disposed scene would have stopped drawing, the
                // inverted picture must still be shown.
                Thread.Sleep(1000);
                OutputTests.WaitForCentre(c => OutputTests.Near(c, Color.FromArgb(0, 95, 255), 40), "the inverted picture after", 1);
            });
        }

        /// <summary>
        /// The transition set to take iSeconds from a red scene to a blue one.
        /// </summary>
        private static T RedToBlue<T>(T iTransition, float iSeconds) where T : ATimedTransition
        {
            iTransition.TransitionTime = iSeconds;
            iTransition.OldScene.SetTarget(new SolidScene(Color.Red));
            iTransition.NewScene.SetTarget(new SolidScene(Color.Blue));
            return iTransition;
        }

        [Fact]
        public void FadeShowsBothScenesHalfWayThenTheNewOne()
        {
            FadeTransition lFade = RedToBlue(new FadeTransition(), 3);
            Show(lFade, () =>
            {
                // Half way, a 50% mix is near 128, 0, 128, so red and blue above 100 with green
                // under 40 pass; the three-second fade leaves time to catch that moment.
                OutputTests.WaitForCentre(c => c.R > 100 && c.B > 100 && c.G < 40, "red and blue at about half each", 5);
                OutputTests.WaitForCentre(c => OutputTests.Near(c, Color.FromArgb(0, 0, 255), 40), "the new scene alone", 5);
            });
        }

        [Fact]
        public void StripsFinishWhenTheirNumberIsLoweredToTheStripsDone()
        {
            StripsH lStrips = RedToBlue(new StripsH(), 2);
            Show(lStrips, () =>
            {
                // Once the private strip counter reaches 2, the number of strips is set to 1,
                // below that counter, and the transition must still finish.
                Assert.True(OutputTests.WaitFor(() => Helpers.Field<int>(lStrips, "mStrip") >= 2, 5), "the strips did not move");
                lStrips.NumberOfStrips = 1;
                Assert.True(OutputTests.WaitFor(() => lStrips.Finished, 5), "the strips never finished");
            });
        }

        [Fact]
        public void EdgeDetectorKeepsOnlyThePictureOutline()
        {
            // White on its left quarter, black elsewhere: one edge, a quarter of the way across.
            string lPicture = Picture("edge", g => { g.Clear(Color.Black); g.FillRectangle(Brushes.White, 0, 0, 8, 32); });
            EdgeDetect lEdges = new EdgeDetect { Edge = 0.05f };
            lEdges.Child.SetTarget(MediaManager.Singleton.InsertBackgroundImage(lPicture).CreateInstance());
            Show(lEdges, () =>
            {
                int lWidth = 0, lHeight = 0, lLit = 0;
                Assert.True(OutputTests.WaitFor(() =>
                {
                    byte[] lPixels = OutputTests.ReadFrame(out lWidth, out lHeight);
                    // A pixel counts as lit when its red channel is above 200. At 640 by 480 more
                    // than 240 lit pixels are needed and at most 38,400, which is half the 76,800
                    // that the white quarter itself would light.
                    lLit = Enumerable.Range(0, lPixels.Length / 4).Count(i => lPixels[i * 4] > 200);
                    return lLit > lHeight / 2;
                }, 5), "no outline, " + lLit + " lit pixels");
                // The outline is a band, not the white quarter.
                Assert.InRange(lLit, lHeight / 2, lWidth * lHeight / 8);
            });
        }

        [Fact]
        public void ColourRefusesAHueSaturationOrLuminanceOutOfRangeAndTakesTheNextGoodOne()
        {
            Colour lColour = Colour.fromRgb(1, 0, 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => lColour.Hue = 400);
            Assert.Throws<ArgumentOutOfRangeException>(() => lColour.Saturation = 1.5f);
            Assert.Throws<ArgumentOutOfRangeException>(() => lColour.Luminance = -0.5f);
            // Hue 120, saturation 1 and luminance 0.5 give pure green, which reads 0, 1, 0 after
            // rounding to two places.
            lColour.Hue = 120;
            lColour.Saturation = 1;
            lColour.Luminance = 0.5f;
            Assert.Equal(new[] { 0f, 1f, 0f }, new[] { lColour.Red, lColour.Green, lColour.Blue }.Select(v => (float)Math.Round(v, 2)));
        }

        [Fact]
        public void AdditiveBlendAddsItsScenes()
        {
            AdditiveBlend lBlend = new AdditiveBlend();
            lBlend.Scene1.SetTarget(new SolidScene(Color.Red));
            lBlend.Scene2.SetTarget(new SolidScene(Color.Blue));
            // Red 255, 0, 0 added to blue 0, 0, 255 gives 255, 0, 255.
            Show(lBlend, () => OutputTests.WaitForCentre(c => OutputTests.Near(c, Color.FromArgb(255, 0, 255), 40), "red plus blue", 5));
        }

        [Fact]
        public void SceneControllerMovesOnThroughATransitionWhenItsTimeIsUp()
        {
            // Equal minimum and maximum times leave the controller no range in which to vary its
            // scene and transition lengths.
            SimpleController lController = new SimpleController();
            lController.MinSceneTime = 1;
            lController.MaxSceneTime = 1;
            lController.MaxTransitionTime = 1;
            lController.MinTransitionTime = 1;
            SceneRef lBase = Helpers.Field<SceneRef>(lController, "mBase");
            // The first scene is kept so that the new scene can be told apart from it once the
            // transition ends.
            ADrawable lFirst = lBase.Target;
            Show(lController, () =>
            {
                Assert.True(OutputTests.WaitFor(() => lBase.Target is ATransition, 8), "no transition began");
                Assert.True(OutputTests.WaitFor(() => !(lBase.Target is ATransition) && lBase.Target != lFirst, 8), "no new scene came");
            });
        }

        [Fact]
        public void WeightedChoiceNeverPicksAZeroWeightSceneWhileAnotherHasWeight()
        {
            List<SceneInfo> lScenes = SceneManager.Singleton.Scenes;
            // Weights are copied by position, so the finally block can put them back on the shared
            // scene list in the same order.
            float[] lWeights = lScenes.Select(s => s.Weight).ToArray();
            try
            {
                foreach (SceneInfo lInfo in lScenes)
                    lInfo.Weight = 0;
                SceneInfo lOnly = lScenes.First(s => s.TypeName == typeof(Circles).FullName);
                // With every other weight at 0, Circles at 0.1 must win all 200 draws.
                lOnly.Weight = 0.1f;
                for (int i = 0; i < 200; i++)
                    Assert.IsType<Circles>(SceneManager.Singleton.CreateWeightedScene());
            }
            finally
            {
                for (int i = 0; i < lScenes.Count; i++)
                    lScenes[i].Weight = lWeights[i];
            }
        }

        [Fact]
        public void OneSpheresSurfaceLiesAtItsRadius()
        {
            const float RADIUS = 0.5f;
            const int N = 24;
            MetaBallUtils.MetaSphere[] lSpheres = { new MetaBallUtils.MetaSphere(new float[] { 0.05f, -0.03f, 0.02f }, RADIUS) };
            // 24 points span -1 to 1 in 23 steps of 2/23 ≈ 0.087 each.
            float lStep = 2f / (N - 1);
            MetaBallUtils.GridPoint[,,] lGrid = new MetaBallUtils.GridPoint[N, N, N];
            for (int x = 0; x < N; x++)
                for (int y = 0; y < N; y++)
                    for (int z = 0; z < N; z++)
                    {
                        float[] lPoint = { -1 + x * lStep, -1 + y * lStep, -1 + z * lStep };
                        // Each grid point keeps its position together with the sphere's field
                        // value there.
                        lGrid[x, y, z] = new MetaBallUtils.GridPoint(lPoint, MetaBallUtils.EvaluateAll(lSpheres, lPoint));
                    }

            List<float[]> lVertices = new List<float[]>();
            // The launch provides a render thread with a current GL context for the work below.
            OutputTests.Launch(OutputTests.GraphOf(new SolidScene(Color.Black)));
            try
            {
                ManualResetEvent lDone = new ManualResetEvent(false);
                RenderManager.Singleton.ScheduleWorkInGlThread(new Action(() =>
                {
                    // GL's feedback mode gives back the vertices of the triangles emitted.
                    float[] lBuffer = new float[1 << 20];
                    // The buffer is pinned because GL writes to its address after the call that
                    // hands it over.
                    GCHandle lPinned = GCHandle.Alloc(lBuffer, GCHandleType.Pinned);
                    // A 1000-pixel viewport with identity matrices maps x from -1..1 to 0..1000,
                    // so x / 500 - 1 undoes it; depth lands in 0..1 and is undone by z * 2 - 1.
                    Gl.glViewport(0, 0, 1000, 1000);
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glLoadIdentity();
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glLoadIdentity();
                    Gl.glFeedbackBuffer(lBuffer.Length, Gl.GL_3D, lPinned.AddrOfPinnedObject());
                    Gl.glRenderMode(Gl.GL_FEEDBACK);
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    // Each cell lists the corners of its lower face and then those of its upper
                    // face, going round both faces in the same order.
                    for (int x = 0; x < N - 1; x++)
                        for (int y = 0; y < N - 1; y++)
                            for (int z = 0; z < N - 1; z++)
                                MetaBallUtils.glTriangulateCell(new MetaBallUtils.GridCell(new[] {
                                    lGrid[x, y, z], lGrid[x + 1, y, z], lGrid[x + 1, y, z + 1], lGrid[x, y, z + 1],
                                    lGrid[x, y + 1, z], lGrid[x + 1, y + 1, z], lGrid[x + 1, y + 1, z + 1], lGrid[x, y + 1, z + 1] }),
                                    lSpheres, 1.0f, false);
                    Gl.glEnd();
                    // Leaving feedback mode returns the number of floats that were written.
                    int lCount = Gl.glRenderMode(Gl.GL_RENDER);
                    for (int i = 0; i < lCount; )
                    {
                        // A polygon token is followed by its corner count and then three floats
                        // per corner, as GL_3D gives; anything else is stepped over one float at a
                        // time.
                        if ((int)lBuffer[i] == Gl.GL_POLYGON_TOKEN)
                        {
                            int lCorners = (int)lBuffer[i + 1];
                            for (int k = 0; k < lCorners; k++)
                            {
                                int j = i + 2 + 3 * k;
                                lVertices.Add(new[] { lBuffer[j] / 500f - 1, lBuffer[j + 1] / 500f - 1, lBuffer[j + 2] * 2 - 1 });
                            }
                            i += 2 + 3 * lCorners;
                        }
                        else
                            i += 1;
                    }
                    lPinned.Free();
                    lDone.Set();
                }), null);
                Assert.True(lDone.WaitOne(10000));
            }
            finally
            {
                OutputTests.Close();
            }

            // More than 100 vertices are needed; the message reports the triangle count at three
            // vertices per triangle.
            Assert.True(lVertices.Count > 100, "triangles " + lVertices.Count / 3);
            float[] lCentre = lSpheres[0].mCentre;
            foreach (float[] v in lVertices)
            {
                double lDistance = Math.Sqrt(Math.Pow(v[0] - lCentre[0], 2) + Math.Pow(v[1] - lCentre[1], 2) + Math.Pow(v[2] - lCentre[2], 2));
                // Every vertex must lie within 0.05 of the radius, a little over half a grid step.
                Assert.InRange(lDistance, RADIUS - 0.05, RADIUS + 0.05);
            }
        }
    }
}
