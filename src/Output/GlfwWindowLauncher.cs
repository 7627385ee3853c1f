/*
 * Runs the output window through GLFW on its own rendering thread. OpenWindow stores the screen,
 * mode and resolution, starts MainLoop, and blocks on mOpeningLock until that thread has created
 * the window and checked the OpenGL version. MainLoop then draws the output pin's graph every
 * frame until CloseWindow, the window's close button or a fullscreen toggle ends the loop. A
 * toggle closes the window and reopens it in the other mode on the same thread. GLFW callbacks
 * resize the render target, stop the loop and turn key presses into WinForms Keys for the KeyPress
 * event.
 */
using System;
using System.Threading;

using Tao.Glfw;
using Tao.OpenGl;

using OpenTK;

using System.Windows.Forms;

using PrisaZo.OpenGl;
using PrisaZo.Utils;

namespace PrisaZo.Output
{
    public class GlfwWindowLauncher : AWindowLauncher
    {
        /// <summary>
        /// Handshake object. OpenWindow waits on it and MainLoop pulses it once the window exists,
        /// so the launch result is known before OpenWindow returns.
        /// </summary>
        private object mOpeningLock = new object();

        /// <summary>
        /// Written by InitWindow on the rendering thread and read by OpenWindow after it wakes.
        /// </summary>
        private bool mOpenGlVersionOk;
        private DisplayResolution mResolution;
        private ScreenInfo mScreen;

        /// <summary>
        /// Current mode. MainLoop flips it on each fullscreen toggle before it reopens the window.
        /// </summary>
        private bool mFullScreen;

        /// <summary>
        /// Set by ToggleFullscreen from other threads. The render loop checks it every frame, and
        /// MainLoop resets it before each open.
        /// </summary>
        private bool mToggleFullscreen;

        /// <summary>
        /// Cleared by CloseWindow, OnClose or a failed version check. The render loop runs only
        /// while it is true.
        /// </summary>
        private bool mRunning = false;

        /// <summary>
        /// The GLFW callbacks are kept in fields so the delegates handed to native code stay
        /// referenced and are not garbage-collected while the window can still call them.
        /// </summary>
        private Glfw.GLFWwindowsizefun ResizeCallback;
        private Glfw.GLFWwindowclosefun CloseCallback;
        private Glfw.GLFWkeyfun KeyCallback;

        internal delegate void KeyHandler(int iKey, int iState);

        internal delegate void WindowEventHandler(int iWidth, int iHeight);

        public override event KeyEventHandler KeyPress;

        /// <summary>
        /// Render target for the window. It starts at 0 by 0 and gets its real size from OnResize.
        /// </summary>
        private OutputWindowRenderTarget mTarget = new OutputWindowRenderTarget(0, 0);


        /// <summary>
        /// Non-null from the moment OpenWindow creates the thread until MainLoop finishes; IsOpen
        /// reports exactly this.
        /// </summary>
        Thread mRenderingThread;

        private static GlfwWindowLauncher mOutputWindow;


        private GlfwWindowLauncher()
        {

        }

        public override ScreenInfo[] AvailableScreens
        {
            get
            {
                // Only the primary screen is listed.
                return new ScreenInfo[] { ScreenInfo.PrimaryScreen };
            }
        }

        public static GlfwWindowLauncher Singleton
        {
            get
            {
                // The first access initialises GLFW once, before any window can be opened through
                // this instance.
                if (mOutputWindow == null)
                {
                    Glfw.glfwInit();
                    mOutputWindow = new GlfwWindowLauncher();
                }
                return mOutputWindow;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the rendering thread has opened the window and set
        /// mOpenGlVersionOk.
        /// </summary>
        public override eLaunchResult OpenWindow(ScreenInfo iScreen, bool iFullscreen, DisplayResolution iResolution)
        {
            eLaunchResult result;
            lock (mOpeningLock)
            {
                mFullScreen = iFullscreen;
                mScreen = iScreen;
                mResolution = iResolution;

                // The thread is stored before it starts, so IsOpen is already true while the
                // window is still being created.
                mRenderingThread = new Thread(MainLoop);
                mRenderingThread.Start();
                // Wait releases mOpeningLock while waiting. MainLoop needs that lock to call
                // InitWindow, and its PulseAll wakes this call.
                Monitor.Wait(mOpeningLock);

                // When the version is too old, the rendering thread has by this point already
                // cleared mRunning and is closing the window.
                if (mOpenGlVersionOk)
                {
                    result = eLaunchResult.SUCCESS;
                }
                else
                {
                    result = eLaunchResult.BAD_OPENGL_VERSION;
                }
            }
            return result;
        }

        /// <summary>
        /// Stays true while a fullscreen toggle closes and reopens the window, because the thread
        /// keeps running.
        /// </summary>
        public override bool IsOpen()
        {
            return mRenderingThread != null;
        }


        /// <summary>
        /// Runs on the rendering thread for the whole life of the window. Because lock(this) is
        /// held throughout, InitWindow's own lock(this) re-enters on this thread, and any second
        /// MainLoop thread blocks here until this one has finished.
        /// </summary>
        private void MainLoop()
        {
            lock (this)
            {
                do
                {
                    // Reset before each open so that one toggle request is handled only once.
                    mToggleFullscreen = false;

                    mRunning = true;

                    // InitWindow runs under mOpeningLock, so PulseAll comes only after
                    // mOpenGlVersionOk is set. After a toggle the same pulse is sent again.
                    lock (mOpeningLock)
                    {
                        InitWindow();
                        Monitor.PulseAll(mOpeningLock);
                    }
                    // A failed version check has already cleared mRunning, so the body is skipped
                    // and the window is closed straight away.
                    while (mRunning && !mToggleFullscreen)
                    {

                        // Draws whatever graph the output pin targets at this moment; Launcher's
                        // hotkeys change that target between frames.
                        RenderManager.Singleton.glDrawGraph(mTarget, Launcher.Singleton.OutputPin.Target);
                        // In GLFW 2 the swap also polls events, and this is where OnResize,
                        // OnClose and OnKeyPress run on this thread.
                        Glfw.glfwSwapBuffers();
                    }

                    // close; only a toggle reopens the window in the other mode
                    if (mToggleFullscreen)
                        mFullScreen = !mFullScreen;
                    // glClose runs while the window's context still exists, before glfwCloseWindow
                    // destroys it.
                    RenderManager.Singleton.glClose();
                    Glfw.glfwCloseWindow();
                }
                while (mToggleFullscreen);
                // After the final close, the output pin is cleared and the thread reference is
                // dropped, which makes IsOpen return false.
                Launcher.Singleton.OutputPin.Clear();
                mRenderingThread = null;
            }
        }

        /// <summary>
        /// Opens the window for the current mFullScreen value, registers the callbacks and checks
        /// the OpenGL version. The result is also kept in mOpenGlVersionOk, and that field is what
        /// OpenWindow reads.
        /// </summary>
        private bool InitWindow()
        {
            // Re-entrant, because MainLoop already holds this lock on the same thread.
            lock (this)
            {
                if (mFullScreen)
                {
                    // Each colour channel and alpha get a quarter of the screen's bits per pixel,
                    // so 32 gives 8 bits each. Depth is 16 bits and there is no stencil.
                    // Fullscreen uses the selected resolution, not the screen size.
                    Glfw.glfwOpenWindow(mResolution.Width, mResolution.Height, mScreen.Default.BitsPerPixel / 4, mScreen.Default.BitsPerPixel / 4, mScreen.Default.BitsPerPixel / 4, mScreen.Default.BitsPerPixel / 4, 16, 0, Glfw.GLFW_FULLSCREEN);
                }
                else
                {
                    // Windowed mode ignores mResolution and always opens at this fixed size.
                    const int width = 716;
                    const int height = 468;
                    
                    // The position is 20% of the screen's origin coordinates, not of its size. A
                    // screen at X 1920 puts the window at x 384, and a screen at the origin puts
                    // it at 0,0.
                    int x = (int)(mScreen.Bounds.X * 0.2f);
                    int y = (int)(mScreen.Bounds.Y * 0.2f);
                    Glfw.glfwOpenWindow(width, height, 
                        mScreen.Default.BitsPerPixel / 4, mScreen.Default.BitsPerPixel / 4, mScreen.Default.BitsPerPixel / 4, mScreen.Default.BitsPerPixel / 4, 
                        16, 0, Glfw.GLFW_WINDOW);
                    Glfw.glfwSetWindowPos(x, y);
                }
                Glfw.glfwSetWindowTitle("Noisecradle Output");
                // A swap interval of 1 ties each buffer swap to a display refresh, which paces the
                // render loop.
                Glfw.glfwSwapInterval(1);

                // Rebound on every open, including the reopen after a toggle.
                ResizeCallback = OnResize;
                CloseCallback = OnClose;
                KeyCallback = OnKeyPress;

                Glfw.glfwSetWindowSizeCallback(ResizeCallback);
                Glfw.glfwSetWindowCloseCallback(CloseCallback);
                Glfw.glfwSetKeyCallback(KeyCallback);

                string str = Gl.glGetString(Gl.GL_VERSION);
                // Only the first character of GL_VERSION is read. For example, "2.1.0" gives 2. A
                // major version of 10 or more would read as 1. Without a window or context there
                // is no version, which counts as too old.
                int versionNum = str == null ? 0 : int.Parse(str.Substring(0, 1));
                // Version 2 or later is required. Otherwise CloseWindow stops the loop before the
                // first frame is drawn.
                if (versionNum >= 2)
                {
                    mOpenGlVersionOk = true;
                }
                else
                {
                    mOpenGlVersionOk = false;
                    this.CloseWindow();
                }

                return mOpenGlVersionOk;
            }
        }

        /// <summary>
        /// Only clears mRunning. The window closes on the rendering thread after the current frame,
        /// so this returns before it has closed.
        /// </summary>
        public override void CloseWindow()
        {
            mRunning = false;
        }

        /// <summary>
        /// Only sets a flag. After the current frame MainLoop flips mFullScreen, closes the window
        /// and reopens it.
        /// </summary>
        public override void ToggleFullscreen()
        {
            mToggleFullscreen = true;
        }

        public bool Fullscreen
        {
            get { return mFullScreen; }
        }

        /// <summary>
        /// GLFW size callback, run on the rendering thread. On every resize it sets the GL state
        /// the renderer draws with, as well as the projection.
        /// </summary>
        private void OnResize(int iWidth, int iHeight)
        {
            // A zero height becomes 1, so 800 by 0 is handled as 800 by 1.
            if (iHeight == 0)
            {
                iHeight = 1;
            }

            // The target's size is set before the renderer and the viewport are updated.
            mTarget.SetSize(iWidth, iHeight);
            RenderManager.Singleton.glResize();       

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glEnable(Gl.GL_TEXTURE_2D);

            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // LEQUAL lets a fragment at the same depth as what is already drawn still pass.
            Gl.glDepthFunc(Gl.GL_LEQUAL);

            Gl.glEnable(Gl.GL_BLEND);
            // Standard alpha blending. Effects that change the blend function, such as EdgeDetect,
            // set it back to this when they finish.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            Gl.glDisable(Gl.GL_POINT_SMOOTH);
            Gl.glDisable(Gl.GL_LINE_SMOOTH);

            mTarget.glSetDefaultViewport();

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // 45 degree vertical field of view, using the target's width-to-height ratio, with
            // near and far planes at 1 and 64.
            Glu.gluPerspective(45.0f, this.mTarget.WidthHeightRatio, 1.0f, 64.0f);

            // Left in modelview mode for the drawing code that follows.
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }


       /// <summary>
       /// Stops the render loop and returns 0, which in GLFW 2 tells GLFW not to close the window
       /// itself. MainLoop closes it after the current frame.
       /// </summary>
       public int OnClose()
        {
            mRunning = false;
            return 0;
        }

        /// <summary>
        /// Maps GLFW key codes to WinForms Keys for the KeyPress event. Only presses are handled;
        /// release events are ignored.
        /// </summary>
        private void OnKeyPress(int iKey, int iState)
        {
            if (iState == Glfw.GLFW_PRESS)
            {
                Keys key = Keys.None;
                // Keys with no case, or with an empty case, leave key at None and raise no event.
                switch (iKey)
                {
                    case Glfw.GLFW_KEY_SPACE:
                        key = Keys.Space;
                        break;
                    case Glfw.GLFW_KEY_ESC:
                        key = Keys.Escape;
                        break;

                    case Glfw.GLFW_KEY_F1:
                        key = Keys.F1;
                        break;
                    case Glfw.GLFW_KEY_F2:
                        key = Keys.F2;
                        break;
                    case Glfw.GLFW_KEY_F3:
                        key = Keys.F3;
                        break;
                    case Glfw.GLFW_KEY_F4:
                        key = Keys.F4;
                        break;
                    case Glfw.GLFW_KEY_F5:
                        key = Keys.F5;
                        break;
                    case Glfw.GLFW_KEY_F6:
                        key = Keys.F6;
                        break;
                    case Glfw.GLFW_KEY_F7:
                        key = Keys.F7;
                        break;
                    case Glfw.GLFW_KEY_F8:
                        key = Keys.F8;
                        break;
                    case Glfw.GLFW_KEY_F9:
                        key = Keys.F9;
                        break;
                    case Glfw.GLFW_KEY_F10:
                        key = Keys.F10;
                        break;
                    case Glfw.GLFW_KEY_F11:
                        key = Keys.F11;
                        break;
                    case Glfw.GLFW_KEY_F12:
                        key = Keys.F12;
                        break;
                    case Glfw.GLFW_KEY_F13:
                        key = Keys.F13;
                        break;
                    case Glfw.GLFW_KEY_F14:
                        key = Keys.F14;
                        break;
                    case Glfw.GLFW_KEY_F15:
                        key = Keys.F15;
                        break;
                    case Glfw.GLFW_KEY_F16:
                        key = Keys.F16;
                        break;
                    case Glfw.GLFW_KEY_F17:
                        key = Keys.F17;
                        break;
                    case Glfw.GLFW_KEY_F18:
                        key = Keys.F18;
                        break;
                    case Glfw.GLFW_KEY_F19:
                        key = Keys.F19;
                        break;
                    case Glfw.GLFW_KEY_F20:
                        key = Keys.F20;
                        break;
                    case Glfw.GLFW_KEY_F21:
                        key = Keys.F21;
                        break;
                    case Glfw.GLFW_KEY_F22:
                        key = Keys.F22;
                        break;
                    case Glfw.GLFW_KEY_F23:
                        key = Keys.F23;
                        break;

                    case Glfw.GLFW_KEY_F24:
                        key = Keys.F24;
                        break;

                    case Glfw.GLFW_KEY_UP:
                        key = Keys.Up;
                        break;
                    case Glfw.GLFW_KEY_DOWN:
                        key = Keys.Down;
                        break;
                    case Glfw.GLFW_KEY_LEFT:
                        key = Keys.Left;
                        break;
                    case Glfw.GLFW_KEY_RIGHT:
                        key = Keys.Right;
                        break;

                    case Glfw.GLFW_KEY_LSHIFT:
                        key = Keys.LShiftKey;
                        break;
                    case Glfw.GLFW_KEY_RSHIFT:
                        key = Keys.RShiftKey;
                        break;

                    case Glfw.GLFW_KEY_LCTRL:
                        key = Keys.LControlKey;
                        break;
                    case Glfw.GLFW_KEY_RCTRL:
                        key = Keys.RControlKey;
                        break;

                    // Both Alt keys map to the same Keys.Alt, so left and right cannot be told
                    // apart.
                    case Glfw.GLFW_KEY_LALT:
                        key = Keys.Alt;
                        break;
                    case Glfw.GLFW_KEY_RALT:
                        key = Keys.Alt;
                        break;

                    case Glfw.GLFW_KEY_TAB:
                        key = Keys.Tab;
                        break;
                    case Glfw.GLFW_KEY_BACKSPACE:
                        key = Keys.Back;
                        break;

                    case Glfw.GLFW_KEY_ENTER:
                        key = Keys.Enter;
                        break;

                    case Glfw.GLFW_KEY_INSERT:
                        key = Keys.Insert;
                        break;
                    case Glfw.GLFW_KEY_DEL:
                        key = Keys.Delete;
                        break;

                    case Glfw.GLFW_KEY_PAGEUP:
                        key = Keys.PageUp;
                        break;
                    case Glfw.GLFW_KEY_PAGEDOWN:
                        key = Keys.PageDown;
                        break;

                    case Glfw.GLFW_KEY_HOME:
                        key = Keys.Home;
                        break;
                    case Glfw.GLFW_KEY_END:
                        key = Keys.End;
                        break;

                    case Glfw.GLFW_KEY_KP_0:
                        key = Keys.NumPad0;
                        break;
                    case Glfw.GLFW_KEY_KP_1:
                        key = Keys.NumPad1;
                        break;
                    case Glfw.GLFW_KEY_KP_2:
                        key = Keys.NumPad2;
                        break;
                    case Glfw.GLFW_KEY_KP_3:
                        key = Keys.NumPad3;
                        break;
                    case Glfw.GLFW_KEY_KP_4:
                        key = Keys.NumPad4;
                        break;
                    case Glfw.GLFW_KEY_KP_5:
                        key = Keys.NumPad5;
                        break;
                    case Glfw.GLFW_KEY_KP_6:
                        key = Keys.NumPad6;
                        break;
                    case Glfw.GLFW_KEY_KP_7:
                        key = Keys.NumPad7;
                        break;
                    case Glfw.GLFW_KEY_KP_8:
                        key = Keys.NumPad8;
                        break;
                    case Glfw.GLFW_KEY_KP_9:
                        key = Keys.NumPad9;
                        break;
                    case Glfw.GLFW_KEY_KP_DECIMAL:
                        key = Keys.Decimal;
                        break;

                    case Glfw.GLFW_KEY_KP_DIVIDE:
                        key = Keys.Divide;
                        break;
                    case Glfw.GLFW_KEY_KP_MULTIPLY:
                        key = Keys.Multiply;
                        break;
                    case Glfw.GLFW_KEY_KP_SUBTRACT:
                        key = Keys.Subtract;
                        break;
                    case Glfw.GLFW_KEY_KP_ADD:
                        key = Keys.Add;
                        break;

                    // Keypad Enter maps to the same Keys.Enter as the main Enter key.
                    case Glfw.GLFW_KEY_KP_ENTER:
                        key = Keys.Enter;
                        break;

                    // Printable keys arrive as character codes, so digits and letters are matched
                    // as chars, and letters only in upper case.
                    case '1':
                        key = Keys.D1;
                        break;
                    case '2':
                        key = Keys.D2;
                        break;
                    case '3':
                        key = Keys.D3;
                        break;
                    case '4':
                        key = Keys.D4;
                        break;
                    case '5':
                        key = Keys.D5;
                        break;
                    case '6':
                        key = Keys.D6;
                        break;
                    case '7':
                        key = Keys.D7;
                        break;
                    case '8':
                        key = Keys.D8;
                        break;
                    case '9':
                        key = Keys.D9;
                        break;
                    case '0':
                        key = Keys.D0;
                        break;
                    case '-':
                        key = Keys.OemMinus;
                        break;
                    case '=':
                        key = Keys.Oemplus;
                        break;
                    case 'Q':
                        key = Keys.Q;
                        break;
                    case 'W':
                        key = Keys.W;
                        break;
                    case 'E':
                        key = Keys.E;
                        break;
                    case 'R':
                        key = Keys.R;
                        break;
                    case 'T':
                        key = Keys.T;
                        break;
                    case 'Y':
                        key = Keys.Y;
                        break;
                    case 'U':
                        key = Keys.U;
                        break;
                    case 'I':
                        key = Keys.I;
                        break;
                    case 'O':
                        key = Keys.O;
                        break;
                    case 'P':
                        key = Keys.P;
                        break;

                    case 'A':
                        key = Keys.A;
                        break;
                    case 'S':
                        key = Keys.S;
                        break;
                    case 'D':
                        key = Keys.D;
                        break;
                    case 'F':
                        key = Keys.F; 
                        break;
                    case 'G':
                        key = Keys.G;
                        break;
                    case 'H':
                        key = Keys.H;
                        break;
                    case 'J':
                        key = Keys.J;
                        break;
                    case 'K':
                        key = Keys.K;
                        break;
                    case 'L':
                        key = Keys.L;
                        break;

                    case 'Z':
                        key = Keys.Z;
                        break;
                    case 'X':
                        key = Keys.X;
                        break;
                    case 'C':
                        key = Keys.C;
                        break;
                    case 'V':
                        key = Keys.V;
                        break;
                    case 'B':
                        key = Keys.B;
                        break;
                    case 'N':
                        key = Keys.N;
                        break;
                    case 'M':
                        key = Keys.M;
                        break;


                    // These keys and the numeric cases below are listed but left unmapped, so key
                    // stays None.
                    case '!':
                        break;
                    case '"':
                        break;

                    case '#':
                        break;
                    case '$':
                        break;
                    case '%':
                        break;
                    case '&':
                        break;
                    case  39:
                        break;
                    case '(':
                        break;
                    case ')':
                        break;
                    case '*':
                        break;
                    case '+':
                        break;
                    case ',':
                        break;
                    case '.':
                        break;
                    case '/':
                        break;

                    case ':':
                        break;
                    case ';':
                        break;
                    case '<':
                        break;
                    case '>':
                        break;
                    case '?':
                        break;
                    case '@':
                        break;
                    
                    
                    case 282:
                        break;
                    
                    
                    case 317:
                        break;
                      
                    
                   } // end switch

                   // This runs on the rendering thread, so handlers such as Launcher's run there
                   // and not on the UI thread.
                   if (key != Keys.None && KeyPress != null)
                        {
                        KeyPress.Invoke(this, new KeyEventArgs(key));
                    }
            }
        }
    }
}
