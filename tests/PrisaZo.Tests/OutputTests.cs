/*
 * Drives the output window the way a user does and reads back what it draws. SolidScene gives a
 * known colour, GraphOf wraps a drawable in a graph, and Launch configures the Launcher singleton
 * and opens the window. ReadFrame and CentreColour read pixels on the render thread. Key finds the
 * named window with xdotool, retrying for about ten seconds, then raises it, moves the pointer
 * into it and sends the key. Launcher, RenderManager and its trial overlay are shared between
 * tests, so the tests undo hotkeys, trial changes and open windows in finally blocks.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PrisaZo.OpenGl;
using PrisaZo.Output;
using PrisaZo.Scenes;
using Tao.OpenGl;
using Xunit;

namespace PrisaZo.Tests
{
    /// <summary>
    /// A scene whose drawing is known: it fills the output with one colour.
    /// </summary>
    public class SolidScene : ADrawable
    {
        private readonly Color mColour;

        public SolidScene(Color iColour) { mColour = iColour; }

        protected override void glDrawScene(int iFrameIndex, float iElapsedTime)
        {
            // Channels of 0 to 255 are scaled to GL's 0 to 1. The clear colour is then reset to
            // transparent black, so later clears elsewhere are not tinted by this scene.
            Gl.glClearColor(mColour.R / 255f, mColour.G / 255f, mColour.B / 255f, 1f);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
            Gl.glClearColor(0, 0, 0, 0);
        }
    }

    public class OutputTests : ProgramTest
    {
        /// <summary>
        /// Waits up to iSeconds for a condition.
        /// </summary>
        public static bool WaitFor(Func<bool> iCondition, double iSeconds = 10)
        {
            // The condition is tried before the deadline is checked, so one that is already true
            // returns at once. Otherwise it is polled every 50 ms, and false comes back at the
            // deadline rather than an exception.
            DateTime lEnd = DateTime.Now.AddSeconds(iSeconds);
            while (!iCondition())
            {
                if (DateTime.Now > lEnd)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// The pixels of the frame just drawn, read on the render thread after the frame.
        /// </summary>
        public static byte[] ReadFrame(out int oWidth, out int oHeight)
        {
            byte[] lPixels = null;
            int lWidth = 0, lHeight = 0;
            ManualResetEvent lDone = new ManualResetEvent(false);
            // The work runs on the render thread, where the GL context is current; the locals it
            // fills are read only after the event is set.
            RenderManager.Singleton.ScheduleWorkInGlThread(new Action(() =>
            {
                int[] lViewport = new int[4];
                Gl.glGetIntegerv(Gl.GL_VIEWPORT, lViewport);
                // The viewport holds x, y, width and height, so entries 2 and 3 give the frame's
                // size; at 640 by 480 the buffer takes 1,228,800 bytes, four per pixel.
                lWidth = lViewport[2];
                lHeight = lViewport[3];
                lPixels = new byte[lWidth * lHeight * 4];
                // Rows come back from the bottom of the frame upward, so index 0 is the
                // bottom-left pixel.
                Gl.glReadPixels(0, 0, lWidth, lHeight, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, lPixels);
                lDone.Set();
            }), null);
            Assert.True(lDone.WaitOne(10000), "no frame was drawn");
            oWidth = lWidth;
            oHeight = lHeight;
            return lPixels;
        }

        public static Color CentreColour()
        {
            int lWidth, lHeight;
            byte[] lPixels = ReadFrame(out lWidth, out lHeight);
            // The index is row h/2, column w/2, at four bytes each: at 640 by 480 that is (240 *
            // 640 + 320) * 4 = 615,680. Alpha is dropped, so the colour is opaque.
            int i = ((lHeight / 2) * lWidth + lWidth / 2) * 4;
            return Color.FromArgb(lPixels[i], lPixels[i + 1], lPixels[i + 2]);
        }

        /// <summary>
        /// Whether a colour is within iTolerance of another in each channel.
        /// </summary>
        public static bool Near(Color iColour, Color iExpected, int iTolerance)
        {
            // The comparison is strictly less than: with tolerance 40, a channel 40 off fails and
            // one 39 off passes.
            return Math.Abs(iColour.R - iExpected.R) < iTolerance && Math.Abs(iColour.G - iExpected.G) < iTolerance &&
                   Math.Abs(iColour.B - iExpected.B) < iTolerance;
        }

        /// <summary>
        /// Waits until the centre of the output shows what is wanted.
        /// </summary>
        public static void WaitForCentre(Func<Color, bool> iWanted, string iWhat, double iSeconds)
        {
            Color lSeen = Color.Empty;
            // Arguments are evaluated in order, so the message is built after WaitFor returns and
            // names the last colour that was read.
            Assert.True(WaitFor(() => iWanted(lSeen = CentreColour()), iSeconds), iWhat + ", saw " + lSeen);
        }

        /// <summary>
        /// Presses a key in the output window, or the window named, as a user does.
        /// </summary>
        private static void Key(string iKey, string iWindow = "Noisecradle Output")
        {
            // The key goes through the X server to the window under the pointer.
            Helpers.Shell("for i in $(seq 100); do w=$(xdotool search --onlyvisible --name '" + iWindow + "' | tail -1); [ -n \"$w\" ] && break; sleep 0.1; done; " +
                          "xdotool windowraise $w mousemove --window $w 50 50 key " + iKey);
        }

        public static Graph GraphOf(ADrawable iRoot)
        {
            Graph lGraph = new Graph();
            // The graph's root pin points at the drawable, which makes it what the output draws.
            lGraph.Root.SetTarget(iRoot);
            return lGraph;
        }

        /// <summary>
        /// Opens the output window (GLFW unless told) as the Launch button does, on the primary screen.
        /// </summary>
        public static void Launch(Graph iGraph, Launcher.eWindowType iType = Launcher.eWindowType.GLFW)
        {
            // Every launch setting is written here, because the Launcher singleton keeps whatever
            // an earlier test left.
            Launcher lLauncher = Launcher.Singleton;
            lLauncher.WindowType = iType;
            lLauncher.SelectedScreen = ScreenInfo.PrimaryScreen;
            lLauncher.SelectedResolution = ScreenInfo.PrimaryScreen.Default;
            lLauncher.LaunchFullscreen = false;
            lLauncher.OutputPin.Target = iGraph;
            Assert.Equal(AWindowLauncher.eLaunchResult.SUCCESS, lLauncher.OpenWindow());
        }

        public static void Close()
        {
            Launcher.Singleton.CloseWindow();
            // CloseWindow is not waited on by itself; the window's visibility is polled for up to
            // the default ten seconds.
            Assert.True(WaitFor(() => !Launcher.Singleton.WindowVisible), "the window stays open");
        }

        [Fact]
        public void LaunchedGraphIsDrawnAndTheWindowKeysToggleSwitchAndClose()
        {
            Graph lRed = GraphOf(new SolidScene(Color.Red));
            Graph lBlue = GraphOf(new SolidScene(Color.Blue));
            Launch(lRed);
            try
            {
                Assert.Equal(Color.FromArgb(255, 0, 0), CentreColour());

                // Binding 2 to the blue graph must succeed. The binding outlives the window, which
                // is why it is removed in finally.
                Assert.True(Launcher.Singleton.SetHotkey(Keys.D2, lBlue));
                Key("2");
                Assert.True(WaitFor(() => Launcher.Singleton.OutputPin.Target == lBlue), "the hotkey did not switch");
                Assert.Equal(Color.FromArgb(0, 0, 255), CentreColour());

                // An unbound key changes nothing: after half a second the blue graph is still the
                // output and the window is still open.
                Key("q");
                Thread.Sleep(500);
                Assert.Same(lBlue, Launcher.Singleton.OutputPin.Target);
                Assert.True(Launcher.Singleton.WindowVisible);

                Key("F1");
                Assert.True(WaitFor(() => GlfwWindowLauncher.Singleton.Fullscreen), "F1 did not go full screen");
                Assert.True(Launcher.Singleton.WindowVisible);
                int lWidth, lHeight;
                // Full screen counts as reached once a frame read back is as wide as the primary
                // screen's default resolution.
                Assert.True(WaitFor(() => { ReadFrame(out lWidth, out lHeight); return lWidth == ScreenInfo.PrimaryScreen.Default.Width; }));
                Key("F1");
                Assert.True(WaitFor(() => !GlfwWindowLauncher.Singleton.Fullscreen), "F1 did not come back");

                Key("Escape");
                Assert.True(WaitFor(() => !Launcher.Singleton.WindowVisible), "Escape did not close");
                Assert.Null(Launcher.Singleton.OutputPin.Target);
            }
            finally
            {
                // Keys.None takes the hotkey off the blue graph, and Close runs even when Escape
                // has already closed the window.
                Launcher.Singleton.SetHotkey(Keys.None, lBlue);
                Close();
            }
        }

        [Fact]
        public void OpenTkWindowDrawsTogglesAndClosesAtOnceWhileTheEditorStaysUsable()
        {
            // As the program's start does before the main window.
            PrisaZo.Controller.SceneManager.Singleton.LoadScenesFromAssembly(typeof(PrisaZo.Gui.MainForm).Assembly);
            using (PrisaZo.Gui.MainForm lForm = new PrisaZo.Gui.MainForm())
            {
                lForm.Show();
                Application.DoEvents();
                // The editor's multi-monitor box is set to its second entry before the launch.
                Helpers.Field<ToolStripComboBox>(lForm, "mMultiMonComboBox").SelectedIndex = 1;
                Graph lBlue = GraphOf(new SolidScene(Color.Blue));
                Launch(GraphOf(new SolidScene(Color.Red)), Launcher.eWindowType.OPENTK);
                try
                {
                    // The window is taken from the launcher's private field so that its Fullscreen
                    // state can be read after each key.
                    OpenTkWindow lWindow = Helpers.Field<OpenTkWindow>(OpenTKWindowLauncher.Singleton, "mLaunchedWindow");
                    Assert.Equal(Color.FromArgb(255, 0, 0), CentreColour());
                    // Keys arrive while the editor's message loop runs, as they do for a user.
                    Func<string, string, Func<bool>, bool> lPress = (iKey, iWindow, iDone) =>
                    {
                        // The key is sent on a worker task while this thread keeps pumping
                        // messages. The first wait ends when the send command finishes, and the
                        // second gives the outcome two seconds.
                        System.Threading.Tasks.Task lKey = System.Threading.Tasks.Task.Run(() => Key(iKey, iWindow));
                        return WaitFor(() => { Application.DoEvents(); return lKey.IsCompleted; }) &&
                               WaitFor(() => { Application.DoEvents(); return iDone(); }, 2);
                    };
                    Assert.True(Launcher.Singleton.SetHotkey(Keys.D2, lBlue));
                    // Here 2 is pressed in the editor window rather than the output, and the
                    // output must still switch to the blue graph.
                    Assert.True(lPress("2", "Torberel Editor", () => Launcher.Singleton.OutputPin.Target == lBlue), "the editor took no hotkey");
                    Assert.True(lForm.Enabled, "the editor is disabled");
                    Assert.Equal(Color.FromArgb(0, 0, 255), CentreColour());

                    Assert.True(lPress("F1", "Noisecradle Output", () => lWindow.Fullscreen), "F1 did not go full screen at once");
                    Assert.True(lPress("F1", "Noisecradle Output", () => !lWindow.Fullscreen), "F1 did not come back at once");
                    Assert.True(lPress("Escape", "Noisecradle Output", () => !Launcher.Singleton.WindowVisible), "Escape did not close at once");
                }
                finally
                {
                    Launcher.Singleton.SetHotkey(Keys.None, lBlue);
                    Close();
                    // The editor is closed last, once its hotkey and the output window are gone.
                    Helpers.CloseMainWindow(lForm);
                }
            }
        }

        [Fact]
        public void ClosingTheEditorClosesTheOutputBeforeItsCanvasesGo()
        {
            PrisaZo.Controller.SceneManager.Singleton.LoadScenesFromAssembly(typeof(PrisaZo.Gui.MainForm).Assembly);
            PrisaZo.Gui.MainForm lForm = new PrisaZo.Gui.MainForm();
            lForm.Show();
            Application.DoEvents();
            TabControl lGraphs = Helpers.Field<TabControl>(lForm, "mGraphTabControl");
            // The output is launched on the graph shown in the editor's first tab.
            Launch(((PrisaZo.Gui.GraphGrid)lGraphs.TabPages[0].Controls[0]).Graph);
            // The output clears the Demo graph as it closes, which restyles the graph's canvas.
            Helpers.CloseMainWindow(lForm);
            // Closing the editor must also have closed the output, with no separate Close call.
            Assert.False(Launcher.Singleton.WindowVisible);
        }

        /// <summary>
        /// Puts the trial overlay's logo back in its first hidden time of 120 s, iHidden seconds
        /// into it, on the render thread between frames.
        /// </summary>
        private static void HideTrialLogo(double iHidden)
        {
            System.Reflection.BindingFlags lPrivate = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
            // mTrial is a static field of RenderManager, so GetValue takes null; the flags include
            // Static for that reason.
            object lTrial = typeof(RenderManager).GetField("mTrial", lPrivate).GetValue(null);
            ManualResetEvent lDone = new ManualResetEvent(false);
            RenderManager.Singleton.ScheduleWorkInGlThread(new Action(() =>
            {
                // The fields are set on the render thread, so no frame sees a half-changed state.
                // SetValue needs values of each field's own type, so mElapsedTime must be a double
                // and mSegmentTime a float. Out is parsed by name into the state's enum.
                System.Reflection.FieldInfo lState = lTrial.GetType().GetField("mState", lPrivate);
                lState.SetValue(lTrial, Enum.Parse(lState.FieldType, "Out"));
                lTrial.GetType().GetField("mElapsedTime", lPrivate).SetValue(lTrial, iHidden);
                lTrial.GetType().GetField("mSegmentTime", lPrivate).SetValue(lTrial, 120f);
                Helpers.Field<PrisaZo.Scenes.Overlays.PictureInPicture>(lTrial, "mLogoOverlay").Alpha = 0;
                lDone.Set();
            }), null);
            Assert.True(lDone.WaitOne(10000), "no frame was drawn");
        }

        [Fact]
        public void TrialLogoShowsOverAnyGraphOnceItsHiddenTimeIsUp()
        {
            Launch(GraphOf(new SolidScene(Color.Red)));
            try
            {
                // Time passes: the hidden time is up.
                HideTrialLogo(120);
                // An elapsed time of 120 equals the hidden time of 120, so the logo must show
                // white at the centre within five seconds.
                WaitForCentre(c => c == Color.FromArgb(255, 255, 255), "the trial logo did not show", 5);

                Launcher.Singleton.OutputPin.Target = GraphOf(new SolidScene(Color.Blue));
                int lWidth, lHeight;
                // Byte 2 is the blue channel of the bottom-left pixel, so the new blue graph is
                // drawn at the corner while the centre stays white under the logo.
                Assert.True(WaitFor(() => ReadFrame(out lWidth, out lHeight)[2] == 255), "the new graph is not drawn");
                Assert.Equal(Color.FromArgb(255, 255, 255), CentreColour());
            }
            finally
            {
                // Hidden again as at the start, so that the next tests see their scenes.
                HideTrialLogo(0);
                Close();
            }
        }
    }
}
