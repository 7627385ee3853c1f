/*
 * Holds the output settings (window backend, screen, resolution and fullscreen) and opens the
 * output window through the selected backend. Key presses from both backends arrive in one
 * handler. Escape closes the window, F1 toggles fullscreen, and an assigned hotkey points the
 * output pin at its graph. Hotkeys come from a pool of digit keys. SetHotkey moves keys between
 * the pool and the assignments, so each key maps to at most one graph and each graph has at most
 * one key.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using PrisaZo.Scenes;
using OpenTK;

namespace PrisaZo.Output
{
    public class Launcher
    {
        /// <summary>
        /// Created during type initialisation. Its constructor touches both backend singletons, so
        /// the first use of Launcher initialises GLFW.
        /// </summary>
        private static Launcher mSingleton = new Launcher();
        public static Launcher Singleton { get { return mSingleton; } }


        public enum eWindowType
        {
            GLFW,
            OPENTK
        }


        

        private eWindowType mWindowType;
        private ScreenInfo mSelectedScreen;
        private DisplayResolution mSelectedResolution;
        private bool mLaunchFullscreen;

        private OutputNode mOutputPin = new OutputNode();

        /// <summary>
        /// Backend used by the last OpenWindow; closing, toggling and WindowVisible all go through
        /// it.
        /// </summary>
        private AWindowLauncher mActiveLauncher;
        /// <summary>
        /// Set only by the WindowType setter and null until that runs. AvailableScreens and
        /// OpenWindow depend on it.
        /// </summary>
        private AWindowLauncher mSelectedLauncher;

        /// <summary>
        /// Key-to-graph assignments. A key is either here or in mAvailableHotkeys, never in both.
        /// </summary>
        private Dictionary<Keys, Graph> mAssignedHotkeys = new Dictionary<Keys, Graph>();
        /// <summary>
        /// Pool of free keys. Keys.None always stays in it, because SetHotkey never removes or
        /// assigns None.
        /// </summary>
        private List<Keys> mAvailableHotkeys = new List<Keys>();



        private Launcher()
        {
            GlfwWindowLauncher.Singleton.KeyPress += new KeyEventHandler(Singleton_KeyPress);
            OpenTKWindowLauncher.Singleton.KeyPress += new KeyEventHandler(Singleton_KeyPress);
           
            mAvailableHotkeys.Add(Keys.None);
            mAvailableHotkeys.Add(Keys.D1);
            mAvailableHotkeys.Add(Keys.D2);
            mAvailableHotkeys.Add(Keys.D3);
            mAvailableHotkeys.Add(Keys.D4);
            mAvailableHotkeys.Add(Keys.D5);
            mAvailableHotkeys.Add(Keys.D6);
            mAvailableHotkeys.Add(Keys.D7);
            mAvailableHotkeys.Add(Keys.D8);
            mAvailableHotkeys.Add(Keys.D9);
            mAvailableHotkeys.Add(Keys.D0);
        }


        /// <summary>
        /// Points the output pin at the key's graph and returns that graph. An unassigned key
        /// returns null and leaves the pin alone. Escape and F1 get no special meaning here.
        /// </summary>
        public Graph ProcessHotkeyPress(Keys iKey)
        {
            if (mAssignedHotkeys.ContainsKey(iKey))
            {
                mOutputPin.Target = mAssignedHotkeys[iKey];
                return mAssignedHotkeys[iKey];
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// Shared handler for both backends. Escape and F1 are checked first; any other key acts
        /// only if it is assigned.
        /// </summary>
        void Singleton_KeyPress(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                CloseWindow();
                return;
            }
            else if (e.KeyCode == Keys.F1)
            {
                ToggleFullscreen();
                return;
            }
            else if (mAssignedHotkeys.ContainsKey(e.KeyCode))
            {
                mOutputPin.Target = mAssignedHotkeys[e.KeyCode];
            }
        }

        #region Properties

        public eWindowType WindowType
        {
            get { return mWindowType; }
            set 
            {
                mWindowType = value;
                if (mWindowType == eWindowType.GLFW)
                {
                    mSelectedLauncher = GlfwWindowLauncher.Singleton;
                }
                else
                {
                    mSelectedLauncher = OpenTKWindowLauncher.Singleton;
                }
            }
        }

        public bool LaunchFullscreen
        {
            get { return mLaunchFullscreen; }
            set { mLaunchFullscreen = value; }
        }

        public ScreenInfo[] AvailableScreens
        {
            get { return mSelectedLauncher.AvailableScreens; }
        }

        public ScreenInfo SelectedScreen
        {
            get { return mSelectedScreen; }
            set { mSelectedScreen = value; }
        }

        public DisplayResolution SelectedResolution
        {
            get { return mSelectedResolution; }
            set { mSelectedResolution = value; }
        }

        public bool WindowVisible
        {
            get 
            {
                if (mActiveLauncher == null)
                {
                    return false;
                }
                return mActiveLauncher.IsOpen();
            }
        }

        /// <summary>
        /// Assumes a window has been opened. Unlike CloseWindow, it does not check mActiveLauncher
        /// for null.
        /// </summary>
        public void ToggleFullscreen()
        {
            mActiveLauncher.ToggleFullscreen();
        }

        public OutputNode OutputPin
        {
            get
            {
                return mOutputPin;
            }
        }

        #endregion

        /// <summary>
        /// First asks the previously active backend to close. For the GLFW backend that only clears
        /// a flag, so the old window may still be closing when the new one opens.
        /// </summary>
        public AWindowLauncher.eLaunchResult OpenWindow()
        {
            if (mActiveLauncher != null)
            {
                mActiveLauncher.CloseWindow();
            }
            mActiveLauncher = mSelectedLauncher;
            return mActiveLauncher.OpenWindow(mSelectedScreen, mLaunchFullscreen, mSelectedResolution);
        }

        public void CloseWindow()
        {
            if (mActiveLauncher != null)
            {
                mActiveLauncher.CloseWindow();
            }
        }

        public List<Keys> AvailableHotkeys
        {
            get 
            {
                // Sorts the live pool in place and returns it. None comes first, and D0 (48) sorts
                // before D1 (49) even though it was added last. Changes made by callers affect the
                // pool itself.
                mAvailableHotkeys.Sort();
                return mAvailableHotkeys;
            }
        }

        /// <summary>
        /// Returns false when iKey is held by another graph or is not a hotkey. For example, a
        /// graph on D1 moved to D2 gives D1 back to the pool and takes D2, while None only frees
        /// the graph's key. Asking again for the key a graph already has returns false, since that
        /// key is not in the pool. Graphs are matched with ==.
        /// </summary>
        public bool SetHotkey(Keys iKey, Graph iTarget)
        {
            if (iKey == Keys.None || mAvailableHotkeys.Contains(iKey))
            {
                Keys oldKey = Keys.None;
                foreach (KeyValuePair<Keys, Graph> kvp in mAssignedHotkeys)
                {
                    if (kvp.Value == iTarget)
                    {
                        oldKey = kvp.Key;
                        break;
                    }
                }
                if (oldKey != Keys.None)
                {
                    mAvailableHotkeys.Add(oldKey);
                    mAssignedHotkeys.Remove(oldKey);
                }
                if (iKey != Keys.None)
                {
                    mAvailableHotkeys.Remove(iKey);
                    mAssignedHotkeys[iKey] = iTarget;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
