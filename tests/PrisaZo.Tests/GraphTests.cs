/*
 * Tests GraphGrid, the canvas that shows one graph, together with the Launcher singleton that
 * holds the graph being output and the graphs' hotkeys. They cover saving and reopening a graph,
 * links refused with a logged message, deleting active and inactive nodes, refusing a file that is
 * not a graph, and giving out hotkeys. The Launcher, the Logger and the media library are shared
 * by every test, so tests that set a hotkey, an output target or a log listener undo it before
 * they end. Updates the graph marshals onto the canvas thread only show after Pump has run the
 * message loop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PrisaZo.Controller.New;
using PrisaZo.Gui;
using PrisaZo.Logging;
using PrisaZo.Media;
using PrisaZo.Output;
using PrisaZo.Scenes;
using PrisaZo.Scenes.Effects;
using PrisaZo.Scenes.Effects.ColourFilters;
using PrisaZo.Scenes.Media;
using Xunit;

namespace PrisaZo.Tests
{
    /// <summary>
    /// Graphs on the canvas as MainForm joins them: a GraphGrid per graph.
    /// </summary>
    public class GraphTests : ProgramTest
    {
        /// <summary>
        /// A blank 80×40 picture saved as PNG under one fixed temporary path, which each call
        /// overwrites.
        /// </summary>
        private static string Picture()
        {
            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-node.png");
            using (Bitmap lBitmap = new Bitmap(80, 40))
                lBitmap.Save(lFile);
            return lFile;
        }

        /// <summary>
        /// Lets the canvas run the updates that the graph marshals onto its thread.
        /// </summary>
        private static void Pump()
        {
            // Five rounds of DoEvents with a 20 ms sleep give queued updates about 100 ms to run.
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        private static GraphGrid NewGrid()
        {
            GraphGrid lGrid = new GraphGrid();
            // The cast picks the string overload of SetGraph, so null is passed as a path; the
            // tests then build into lGrid.Graph.
            lGrid.SetGraph((string)null);
            return lGrid;
        }

        [Fact]
        public void SavedGraphOpensWithItsNodesLinksPositionsAndHotkey()
        {
            GraphGrid lGrid = NewGrid();
            DNegative lEffect = new DNegative { X = 220, Y = 80, DrawableName = "Inverted" };
            ADrawable lPicture = MediaManager.Singleton.InsertBackgroundImage(Picture()).CreateInstance();
            lPicture.X = 400;
            lPicture.Y = 150;
            lGrid.Graph.AddNode(lEffect);
            lGrid.Graph.AddNode(lPicture);
            // The links form root → negative effect → picture, and both the link from the effect
            // and the positions must survive the round trip.
            lEffect.Child.SetTarget(lPicture);
            lGrid.Graph.Root.SetTarget(lEffect);
            // Picking D3 in the grid's hotkey box is how the graph gets its preferred hotkey,
            // which the saved file must carry.
            Helpers.Field<ComboBox>(lGrid, "comboBox1").SelectedItem = Keys.D3;
            Pump();
            // The effect's node must show one pin with one outgoing link, the link to the picture,
            // before the graph is saved.
            Assert.Equal(1, lGrid.GetGraphicalNode(lEffect).Pins().Count(p => p.OutLinks.Count == 1));

            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-graph.ncg");
            lGrid.Serialise(lFile);
            // D3 is released so that the reopened graph can take it again from the shared
            // Launcher.
            Launcher.Singleton.SetHotkey(Keys.None, lGrid.Graph);

            GraphGrid lOpened = new GraphGrid();
            lOpened.SetGraph(lFile);
            Pump();
            Graph lGraph = lOpened.Graph;
            DNegative lEffectAgain = Assert.IsType<DNegative>(lGraph.Root.Target);
            Assert.Equal(new PointF(220, 80), new PointF(lEffectAgain.X, lEffectAgain.Y));
            Assert.Equal("Inverted", lEffectAgain.DrawableName);
            ImageTexture lPictureAgain = Assert.IsType<ImageTexture>(lEffectAgain.Child.Target);
            Assert.Equal(new PointF(400, 150), new PointF(lPictureAgain.X, lPictureAgain.Y));
            // The canvas node must sit at the picture's saved position, not only the picture
            // object itself.
            Assert.Equal(new PointF(400, 150), lOpened.GetGraphicalNode(lPictureAgain).Location);
            Assert.Equal(1, lOpened.GetGraphicalNode(lEffectAgain).Pins().Count(p => p.OutLinks.Count == 1));
            Assert.Equal(Keys.D3, Helpers.Field<ComboBox>(lOpened, "comboBox1").SelectedItem);
            Assert.Equal("D3", lGraph.PreferredHotkey);
            // D3 is freed again so that later tests find it available.
            Launcher.Singleton.SetHotkey(Keys.None, lGraph);
        }

        [Fact]
        public void LinksThatWouldBreakTheGraphAreRefusedWithAMessage()
        {
            List<string> lMessages = new List<string>();
            // Only the message text is collected; the listener is removed in finally so that later
            // tests' messages do not reach this list.
            Logger.LogEvent lListener = (t, m, s) => lMessages.Add(m);
            Logger.Singleton.NewEvent += lListener;
            try
            {
                GraphGrid lGrid = NewGrid();
                Wave lFirst = new Wave(), lSecond = new Wave();
                ZoomRotate lMedia = new ZoomRotate();
                lGrid.Graph.AddNode(lFirst);
                lGrid.Graph.AddNode(lSecond);
                lGrid.Graph.AddNode(lMedia);
                DrawableNode lFirstNode = lGrid.GetGraphicalNode(lFirst), lSecondNode = lGrid.GetGraphicalNode(lSecond);

                // The first link, first → second, is accepted; the second, second → first, would
                // close a cycle and must be refused, leaving second's child empty.
                lFirstNode.Pins().Single().InteractiveConnect(lSecondNode);
                lSecondNode.Pins().Single().InteractiveConnect(lFirstNode);
                Assert.Contains(lMessages, m => m.Contains("cycle"));
                Assert.Same(lSecond, lFirst.Child.Target);
                Assert.Null(lSecond.Child.Target);

                // A Wave is not accepted as the target of the ZoomRotate's pin.
                lGrid.GetGraphicalNode(lMedia).Pins().Single().InteractiveConnect(lFirstNode);
                Assert.Contains(lMessages, m => m.Contains("not a texture"));
                Assert.Null(lMedia.Child.Target);

                // A graph being output has active links: they take only ready targets.
                DNegative lFilter = new DNegative();
                lGrid.Graph.AddNode(lFilter);
                // The filter gets a ready red scene first, so the graph has a complete chain and
                // can be made the output.
                lFilter.Child.SetTarget(new Tests.SolidScene(Color.Red));
                lGrid.Graph.Root.SetTarget(lFilter);
                Launcher.Singleton.OutputPin.Target = lGrid.Graph;
                // Relinking the filter of the output graph to the ZoomRotate, which has no child,
                // is refused, and the red scene stays as the filter's child.
                lGrid.GetGraphicalNode(lFilter).Pins().Single().InteractiveConnect(lGrid.GetGraphicalNode(lMedia));
                Assert.Contains(lMessages, m => m.Contains("not ready"));
                Assert.IsType<Tests.SolidScene>(lFilter.Child.Target);
            }
            finally
            {
                Logger.Singleton.NewEvent -= lListener;
                // The output pin is cleared so that the next tests do not start with this graph
                // active.
                Launcher.Singleton.OutputPin.Clear();
            }
        }

        [Fact]
        public void DeletingRefusesAnActiveNodeAndTakesAnInactiveOneOffTheCanvas()
        {
            GraphGrid lGrid = NewGrid();
            DNegative lActive = new DNegative();
            Wave lLoose = new Wave();
            lGrid.Graph.AddNode(lActive);
            lGrid.Graph.AddNode(lLoose);
            lActive.Child.SetTarget(new Tests.SolidScene(Color.Red));
            lGrid.Graph.Root.SetTarget(lActive);
            // Nodes of the graph being output are active.
            Launcher.Singleton.OutputPin.Target = lGrid.Graph;
            try
            {
                Assert.Equal(Graph.eDeleteResult.NODE_IS_ACTIVE, lGrid.Graph.DeleteNode(lActive));
                Assert.NotNull(lGrid.GetGraphicalNode(lActive));
                // Any result other than NODE_IS_ACTIVE passes for the loose node; what counts is
                // that its canvas node is gone.
                Assert.NotEqual(Graph.eDeleteResult.NODE_IS_ACTIVE, lGrid.Graph.DeleteNode(lLoose));
                Assert.Null(lGrid.GetGraphicalNode(lLoose));
            }
            finally
            {
                Launcher.Singleton.OutputPin.Clear();
            }
        }

        [Fact]
        public void AFileThatIsNotAGraphIsRefused()
        {
            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-notes.ncg");
            // 150 lines of plain text, with the graph file extension, must make SetGraph throw an
            // IOException.
            File.WriteAllLines(lFile, Enumerable.Range(0, 150).Select(i => "line " + i));
            Assert.Throws<IOException>(() => new GraphGrid().SetGraph(lFile));
        }

        [Fact]
        public void EachGraphHoldsOneHotkeyAndAFreedKeyComesBack()
        {
            Graph lFirst = new Graph(), lSecond = new Graph();
            Launcher lLauncher = Launcher.Singleton;
            // D5 goes to the first graph, so the second graph is refused it and D5 leaves the
            // available keys.
            Assert.True(lLauncher.SetHotkey(Keys.D5, lFirst));
            Assert.False(lLauncher.SetHotkey(Keys.D5, lSecond));
            Assert.DoesNotContain(Keys.D5, lLauncher.AvailableHotkeys);

            // Moving the first graph to D6 hands D5 back, and a press of D5 then finds no graph.
            Assert.True(lLauncher.SetHotkey(Keys.D6, lFirst));
            Assert.Contains(Keys.D5, lLauncher.AvailableHotkeys);
            Assert.Same(lFirst, lLauncher.ProcessHotkeyPress(Keys.D6));
            Assert.Null(lLauncher.ProcessHotkeyPress(Keys.D5));

            // Setting Keys.None releases the first graph's key, D6.
            Assert.True(lLauncher.SetHotkey(Keys.None, lFirst));
            Assert.Contains(Keys.D6, lLauncher.AvailableHotkeys);
            // The second graph holds no key, yet F5 is refused; the test expects F5 not to be a
            // key the launcher gives out.
            Assert.False(lLauncher.SetHotkey(Keys.F5, lSecond));
        }
    }

    static class CanvasExtensions
    {
        /// <summary>The pins of a node on the canvas: its child nodes.</summary>
        public static List<DrawablePin> Pins(this DrawableNode iNode)
        {
            // A pin is a ScenePin on the same canvas as iNode whose PrisarelParent is that node;
            // the pins are then returned as DrawablePin.
            return iNode.AddFlow.Nodes.OfType<ScenePin>().Where(p => p.PrisarelParent == iNode).Cast<DrawablePin>().ToList();
        }
    }
}
