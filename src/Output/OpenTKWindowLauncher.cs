using System;
using OpenTK;
using System.Windows.Forms;
using OpenTK.Graphics;

namespace PrisaZo.Output
{
    /// <summary>
    /// Runs the output window on its own "Renderer" thread. OpenWindow blocks until that window has
    /// loaded and checked its OpenGL version.
    /// </summary>
    class OpenTKWindowLauncher : AWindowLauncher
    {
        private KeyEventHandler mKeyPress;

        public override event KeyEventHandler KeyPress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { mKeyPress += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { mKeyPress -= value; }
        }

        private OpenTkWindow mLaunchedWindow = null;
        private ScreenInfo mScreen;
        private bool mFullscreen;
        private DisplayResolution mResolution;
        private System.Threading.Thread mRenderThread;
        private bool mOpenGlVersionOk = false;

        private static OpenTKWindowLauncher mSingleton = null;

        private OpenTKWindowLauncher()
        {

        }

        public static OpenTKWindowLauncher Singleton
        {
            get
            {
                // Created lazily without a lock, so the first access is expected to come from a
                // single thread.
                if (mSingleton == null)
                    mSingleton = new OpenTKWindowLauncher();

                return mSingleton;
            }
        }

        public override bool IsOpen()
        {
            return (mLaunchedWindow != null);
        }

        public override AWindowLauncher.eLaunchResult OpenWindow(ScreenInfo iScreen, bool iFullscreen, DisplayResolution iResolution)
        {
            mScreen = iScreen;
            mFullscreen = iFullscreen;
            mResolution = iResolution;
           
            mRenderThread = new System.Threading.Thread(MainLoop);
            mRenderThread.Name = "Renderer";

            // The lock is taken before Start so that Window_Load cannot Pulse before this thread
            // is inside Wait. A pulse sent with no waiter would be lost.
            lock (mRenderThread)
            {
                mRenderThread.Start();
                System.Threading.Monitor.Wait(mRenderThread);
            }

            // mOpenGlVersionOk is set by Window_Load on the render thread just before it pulses.
            if (!mOpenGlVersionOk)
                return eLaunchResult.BAD_OPENGL_VERSION;

            return eLaunchResult.SUCCESS;
        }

        private void MainLoop()
        {
            // The window is built on the render thread, so Application.Run runs its message loop
            // there; not being modal, it leaves the editor's windows enabled (under Mono a modal
            // loop disables the forms of every thread). Calls from other threads must go through
            // BeginInvoke.
            OpenTkWindow lWindow = new OpenTkWindow(mScreen, mFullscreen, mResolution);
            mLaunchedWindow = lWindow;
            mLaunchedWindow.KeyDown += new KeyEventHandler(RelayKeyEvent);
            mLaunchedWindow.Load += new EventHandler(Window_Load);
            Application.Run(lWindow);
            // Runs only after the window closes, so the output pin is cleared whenever the window
            // ends, including when the version check fails; a window opened since keeps both.
            if (mLaunchedWindow == lWindow)
            {
                Launcher.Singleton.OutputPin.Clear();
                mLaunchedWindow = null;
            }
        }

        public override void CloseWindow()
        {
            // BeginInvoke moves Close onto the render thread that owns the window.
            if(mLaunchedWindow != null)
                mLaunchedWindow.BeginInvoke(new SimpleDelegate(mLaunchedWindow.Close));
        }

        public override void ToggleFullscreen()
        {
            if (mLaunchedWindow != null)
                mLaunchedWindow.BeginInvoke(new SimpleDelegate(ToggleInternal));
        }

        private void ToggleInternal()
        {
            mLaunchedWindow.SetFullscreen(!mLaunchedWindow.Fullscreen);
        }

        public override ScreenInfo[] AvailableScreens
        {
            get { return ScreenInfo.AllScreens; }
        }

        private void RelayKeyEvent(object sender, KeyEventArgs e)
        {
            if (mKeyPress != null)
                mKeyPress(sender, e);
        }

        private void Window_Load(object sender, EventArgs e)
        {
            // A bad OpenGL version closes the window. MainLoop then clears and nulls the window
            // after Application.Run returns.
            mOpenGlVersionOk = mLaunchedWindow.OpenGlVersionOk;

            if(!mOpenGlVersionOk)
                mLaunchedWindow.Close();
            
            // The caller blocked in OpenWindow is woken on both the success path and the failure
            // path.
            lock (mRenderThread)
            {
                System.Threading.Monitor.PulseAll(mRenderThread);
            }
        }

        public delegate void SimpleDelegate();
    }
}
