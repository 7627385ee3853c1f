using System;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

using PrisaZo.Gui;
using PrisaZo.Controller;
using PrisaZo.Audio;

using Tao.OpenGl;
using Tao.OpenAl;
using Tao.FreeGlut;

namespace PrisaZo
{
    public class EntryPoint
    {
        private Thread mSplashThread;
        private Splash mSplash;
        private ManualResetEvent mSplashShown = new ManualResetEvent(false);

        private delegate void SplashAction();

        /// <summary>
        /// Main app execution
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // The splash must be started before loading, because loading blocks this thread until
            // the main window closes.
            EntryPoint m = new EntryPoint();

            // Open up the splash
            m.OpenSplash();

            // Load the app
            m.LoadMainApp();
        }

        /// <summary>
        /// Initiate the splash screen
        /// </summary>
        private void OpenSplash()
        {
            // The splash gets its own thread and its own modal loop, so it keeps painting while
            // GLUT, capture and scene loading run here.
            mSplashThread = new Thread(new ThreadStart(DoSplash));
            mSplashThread.Start();
            // Loading waits until the splash is up: Mono's drawing library is not safe for two
            // threads setting up their windows and fonts at once, and HideSplash needs the handle.
            mSplashShown.WaitOne();
        }

        /// <summary>
        /// Thread opens splash
        /// </summary>
        private void DoSplash()
        {
            mSplash = new Splash();
            mSplash.Shown += delegate { mSplashShown.Set(); };
            mSplash.ShowDialog();
        }

        /// <summary>
        /// Close the splash
        /// </summary>
        private void HideSplash()
        {
            // Setting DialogResult on a modal form closes it and ends ShowDialog, which finishes
            // the splash thread.
            mSplash.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Closes the splash once the GUI has been shown
        /// </summary>
        private void lGui_Shown(object sender, EventArgs e)
        {
            // Invoke marshals the close onto the splash thread, since the form can only be touched
            // from the thread that created it.
            mSplash.Invoke(new SplashAction(HideSplash));
        }

        /// <summary>
        /// Loads the app
        /// </summary>
        private void LoadMainApp()
        {
            // OpenTK 1.1 prefers SDL2 where it is installed; the output window's GLControl sits in a
            // Windows Forms window, which needs the platform's own backend.
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });

            // Initialise GLUT
            Glut.glutInit();

            // Capture audio from the default device
            OpenAlCapture.Singleton.StartCapture(
                OpenAlCapture.getDefaultDevice()
            );

            // Initialise scene manager 
            SceneManager.Singleton.LoadScenesFromAssembly(
                Assembly.GetEntryAssembly()
            );

            // Now display the GUI
            Application.EnableVisualStyles();

            var lGui = new MainForm();

            // Subscribed before Run so the first Shown event, which closes the splash, is never
            // missed.
            lGui.Shown += new EventHandler(
                this.lGui_Shown
            );

            // Blocks until the main form closes, and only after that is capture stopped.
            Application.Run(lGui);

            // Stop capturing audio
            OpenAlCapture.Singleton.StopCapture( );
        }


    }
}
