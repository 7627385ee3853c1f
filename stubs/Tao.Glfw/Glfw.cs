/*
 * Stand-in for Tao.Glfw, the GLFW 2 binding no package registry serves. It holds only the members
 * the editor calls and hands each GLFW 2 call on to GLFW 3 (Debian's libglfw3), keeping GLFW 2's
 * single window, its callback shapes and its key codes.
 */
using System;
using System.Runtime.InteropServices;

namespace Tao.Glfw
{
    public static class Glfw
    {
        private const string LIB = "libglfw.so.3";

        public const int GLFW_PRESS = 1;
        public const int GLFW_WINDOW = 0x00010001;
        public const int GLFW_FULLSCREEN = 0x00010002;

        // GLFW 2 key codes: printable keys are their upper-case character; special keys start at 256.
        public const int GLFW_KEY_SPACE = 32;
        public const int GLFW_KEY_ESC = 257;
        public const int GLFW_KEY_F1 = 258, GLFW_KEY_F2 = 259, GLFW_KEY_F3 = 260, GLFW_KEY_F4 = 261, GLFW_KEY_F5 = 262,
                         GLFW_KEY_F6 = 263, GLFW_KEY_F7 = 264, GLFW_KEY_F8 = 265, GLFW_KEY_F9 = 266, GLFW_KEY_F10 = 267,
                         GLFW_KEY_F11 = 268, GLFW_KEY_F12 = 269, GLFW_KEY_F13 = 270, GLFW_KEY_F14 = 271, GLFW_KEY_F15 = 272,
                         GLFW_KEY_F16 = 273, GLFW_KEY_F17 = 274, GLFW_KEY_F18 = 275, GLFW_KEY_F19 = 276, GLFW_KEY_F20 = 277,
                         GLFW_KEY_F21 = 278, GLFW_KEY_F22 = 279, GLFW_KEY_F23 = 280, GLFW_KEY_F24 = 281;
        public const int GLFW_KEY_UP = 283, GLFW_KEY_DOWN = 284, GLFW_KEY_LEFT = 285, GLFW_KEY_RIGHT = 286;
        public const int GLFW_KEY_LSHIFT = 287, GLFW_KEY_RSHIFT = 288, GLFW_KEY_LCTRL = 289, GLFW_KEY_RCTRL = 290,
                         GLFW_KEY_LALT = 291, GLFW_KEY_RALT = 292;
        public const int GLFW_KEY_TAB = 293, GLFW_KEY_ENTER = 294, GLFW_KEY_BACKSPACE = 295, GLFW_KEY_INSERT = 296,
                         GLFW_KEY_DEL = 297, GLFW_KEY_PAGEUP = 298, GLFW_KEY_PAGEDOWN = 299, GLFW_KEY_HOME = 300,
                         GLFW_KEY_END = 301;
        public const int GLFW_KEY_KP_0 = 302, GLFW_KEY_KP_1 = 303, GLFW_KEY_KP_2 = 304, GLFW_KEY_KP_3 = 305,
                         GLFW_KEY_KP_4 = 306, GLFW_KEY_KP_5 = 307, GLFW_KEY_KP_6 = 308, GLFW_KEY_KP_7 = 309,
                         GLFW_KEY_KP_8 = 310, GLFW_KEY_KP_9 = 311;
        public const int GLFW_KEY_KP_DIVIDE = 312, GLFW_KEY_KP_MULTIPLY = 313, GLFW_KEY_KP_SUBTRACT = 314,
                         GLFW_KEY_KP_ADD = 315, GLFW_KEY_KP_DECIMAL = 316, GLFW_KEY_KP_ENTER = 318;

        public delegate void GLFWwindowsizefun(int iWidth, int iHeight);
        public delegate int GLFWwindowclosefun();
        public delegate void GLFWkeyfun(int iKey, int iAction);

        #region GLFW 3
        private delegate void SizeFun3(IntPtr iWindow, int iWidth, int iHeight);
        private delegate void CloseFun3(IntPtr iWindow);
        private delegate void KeyFun3(IntPtr iWindow, int iKey, int iScancode, int iAction, int iMods);

        [DllImport(LIB, EntryPoint = "glfwInit")] private static extern int Init();
        [DllImport(LIB, EntryPoint = "glfwWindowHint")] private static extern void WindowHint(int iHint, int iValue);
        [DllImport(LIB, EntryPoint = "glfwCreateWindow")] private static extern IntPtr CreateWindow(int iWidth, int iHeight, [MarshalAs(UnmanagedType.LPStr)] string iTitle, IntPtr iMonitor, IntPtr iShare);
        [DllImport(LIB, EntryPoint = "glfwDestroyWindow")] private static extern void DestroyWindow(IntPtr iWindow);
        [DllImport(LIB, EntryPoint = "glfwMakeContextCurrent")] private static extern void MakeContextCurrent(IntPtr iWindow);
        [DllImport(LIB, EntryPoint = "glfwGetPrimaryMonitor")] private static extern IntPtr GetPrimaryMonitor();
        [DllImport(LIB, EntryPoint = "glfwSetWindowPos")] private static extern void SetWindowPos(IntPtr iWindow, int iX, int iY);
        [DllImport(LIB, EntryPoint = "glfwSetWindowTitle")] private static extern void SetWindowTitle(IntPtr iWindow, [MarshalAs(UnmanagedType.LPStr)] string iTitle);
        [DllImport(LIB, EntryPoint = "glfwSwapInterval")] private static extern void SwapInterval(int iInterval);
        [DllImport(LIB, EntryPoint = "glfwSwapBuffers")] private static extern void SwapBuffers(IntPtr iWindow);
        [DllImport(LIB, EntryPoint = "glfwPollEvents")] private static extern void PollEvents();
        [DllImport(LIB, EntryPoint = "glfwGetFramebufferSize")] private static extern void GetFramebufferSize(IntPtr iWindow, out int oWidth, out int oHeight);
        [DllImport(LIB, EntryPoint = "glfwSetWindowShouldClose")] private static extern void SetWindowShouldClose(IntPtr iWindow, int iValue);
        [DllImport(LIB, EntryPoint = "glfwSetFramebufferSizeCallback")] private static extern IntPtr SetFramebufferSizeCallback(IntPtr iWindow, SizeFun3 iFun);
        [DllImport(LIB, EntryPoint = "glfwSetWindowCloseCallback")] private static extern IntPtr SetWindowCloseCallback3(IntPtr iWindow, CloseFun3 iFun);
        [DllImport(LIB, EntryPoint = "glfwSetKeyCallback")] private static extern IntPtr SetKeyCallback3(IntPtr iWindow, KeyFun3 iFun);

        private const int GLFW3_RED_BITS = 0x00021001, GLFW3_GREEN_BITS = 0x00021002, GLFW3_BLUE_BITS = 0x00021003,
                          GLFW3_ALPHA_BITS = 0x00021004, GLFW3_DEPTH_BITS = 0x00021005, GLFW3_STENCIL_BITS = 0x00021006;
        #endregion

        private static IntPtr mWindow;
        // The GLFW 3 callbacks are kept here so that the delegates live while GLFW holds them.
        private static SizeFun3 mSizeFun;
        private static CloseFun3 mCloseFun;
        private static KeyFun3 mKeyFun;

        public static int glfwInit()
        {
            return Init() == 0 ? 0 : 1;
        }

        /// <summary>
        /// Opens the one window with the given bit depths, full screen on the primary monitor with
        /// GLFW_FULLSCREEN, and makes its context current on the calling thread. 1 on success.
        /// </summary>
        public static int glfwOpenWindow(int iWidth, int iHeight, int iRedBits, int iGreenBits, int iBlueBits, int iAlphaBits,
                                         int iDepthBits, int iStencilBits, int iMode)
        {
            if (mWindow != IntPtr.Zero)
                return 0;
            WindowHint(GLFW3_RED_BITS, iRedBits);
            WindowHint(GLFW3_GREEN_BITS, iGreenBits);
            WindowHint(GLFW3_BLUE_BITS, iBlueBits);
            WindowHint(GLFW3_ALPHA_BITS, iAlphaBits);
            WindowHint(GLFW3_DEPTH_BITS, iDepthBits);
            WindowHint(GLFW3_STENCIL_BITS, iStencilBits);
            // GLFW 2 picked a default size when the width or height was zero. Here the zero goes
            // straight to GLFW 3, which refuses to create a window of that size, so this call
            // returns 0.
            mWindow = CreateWindow(iWidth, iHeight, "", iMode == GLFW_FULLSCREEN ? GetPrimaryMonitor() : IntPtr.Zero, IntPtr.Zero);
            if (mWindow == IntPtr.Zero)
                return 0;
            MakeContextCurrent(mWindow);
            return 1;
        }

        public static void glfwSetWindowPos(int iX, int iY)
        {
            if (mWindow != IntPtr.Zero)
                SetWindowPos(mWindow, iX, iY);
        }

        public static void glfwSetWindowTitle(string iTitle)
        {
            if (mWindow != IntPtr.Zero)
                SetWindowTitle(mWindow, iTitle);
        }

        public static void glfwSwapInterval(int iInterval)
        {
            SwapInterval(iInterval);
        }

        /// <summary>Swaps the buffers and, as GLFW 2 did, processes the pending events.</summary>
        public static void glfwSwapBuffers()
        {
            if (mWindow == IntPtr.Zero)
                return;
            SwapBuffers(mWindow);
            PollEvents();
        }

        public static void glfwCloseWindow()
        {
            if (mWindow == IntPtr.Zero)
                return;
            DestroyWindow(mWindow);
            mWindow = IntPtr.Zero;
        }

        /// <summary>As in GLFW 2, the callback is also called once at once with the current size.</summary>
        public static void glfwSetWindowSizeCallback(GLFWwindowsizefun iFun)
        {
            if (mWindow == IntPtr.Zero)
                return;
            mSizeFun = iFun == null ? null : new SizeFun3((w, iWidth, iHeight) => iFun(iWidth, iHeight));
            SetFramebufferSizeCallback(mWindow, mSizeFun);
            if (iFun != null)
            {
                int lWidth, lHeight;
                GetFramebufferSize(mWindow, out lWidth, out lHeight);
                iFun(lWidth, lHeight);
            }
        }

        /// <summary>A callback that returns 0 keeps the window open, as in GLFW 2.</summary>
        public static void glfwSetWindowCloseCallback(GLFWwindowclosefun iFun)
        {
            if (mWindow == IntPtr.Zero)
                return;
            // GLFW 2 closed the window itself when the callback returned nonzero, or when no
            // callback was set. Here either case only sets GLFW 3's close flag, which this class
            // never reads, so the window stays open until glfwCloseWindow is called.
            mCloseFun = iFun == null ? null : new CloseFun3(w => SetWindowShouldClose(w, iFun()));
            SetWindowCloseCallback3(mWindow, mCloseFun);
        }

        public static void glfwSetKeyCallback(GLFWkeyfun iFun)
        {
            if (mWindow == IntPtr.Zero)
                return;
            // GLFW 3's repeat action (2) for a held key is passed on as 0, a release. The callback
            // thus gets release calls while the key is still down, which GLFW 2 did not send with
            // key repeat off.
            mKeyFun = iFun == null ? null : new KeyFun3((w, iKey, iScancode, iAction, iMods) =>
            {
                int lKey = ToGlfw2Key(iKey);
                if (lKey >= 0)
                    iFun(lKey, iAction == GLFW_PRESS ? GLFW_PRESS : 0);
            });
            SetKeyCallback3(mWindow, mKeyFun);
        }

        /// <summary>The GLFW 2 code of a GLFW 3 key, or -1 for a key GLFW 2 did not have.</summary>
        internal static int ToGlfw2Key(int iKey3)
        {
            if (iKey3 >= 32 && iKey3 <= 96)
                return iKey3;
            if (iKey3 >= 290 && iKey3 <= 313)
                return GLFW_KEY_F1 + (iKey3 - 290);
            if (iKey3 >= 320 && iKey3 <= 329)
                return GLFW_KEY_KP_0 + (iKey3 - 320);
            switch (iKey3)
            {
                case 256: return GLFW_KEY_ESC;
                case 257: return GLFW_KEY_ENTER;
                case 258: return GLFW_KEY_TAB;
                case 259: return GLFW_KEY_BACKSPACE;
                case 260: return GLFW_KEY_INSERT;
                case 261: return GLFW_KEY_DEL;
                case 262: return GLFW_KEY_RIGHT;
                case 263: return GLFW_KEY_LEFT;
                case 264: return GLFW_KEY_DOWN;
                case 265: return GLFW_KEY_UP;
                case 266: return GLFW_KEY_PAGEUP;
                case 267: return GLFW_KEY_PAGEDOWN;
                case 268: return GLFW_KEY_HOME;
                case 269: return GLFW_KEY_END;
                case 330: return GLFW_KEY_KP_DECIMAL;
                case 331: return GLFW_KEY_KP_DIVIDE;
                case 332: return GLFW_KEY_KP_MULTIPLY;
                case 333: return GLFW_KEY_KP_SUBTRACT;
                case 334: return GLFW_KEY_KP_ADD;
                case 335: return GLFW_KEY_KP_ENTER;
                case 340: return GLFW_KEY_LSHIFT;
                case 341: return GLFW_KEY_LCTRL;
                case 342: return GLFW_KEY_LALT;
                case 344: return GLFW_KEY_RSHIFT;
                case 345: return GLFW_KEY_RCTRL;
                case 346: return GLFW_KEY_RALT;
            }
            // Some GLFW 3 keys that GLFW 2 also had give -1 here and never reach the callback:
            // F25, keypad equal, Caps Lock, Num Lock, Scroll Lock, Pause, the Super keys and Menu.
            return -1;
        }
    }
}
