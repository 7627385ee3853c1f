using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PrisaZo.Output
{
    // Wrap up Screens and DisplayDevices with the most commonly useful features

    public class ScreenInfo
    {
        private string mName;
        private OpenTK.DisplayDevice mDevice;
        private Screen mScreen;

        private ScreenInfo(Screen iScreen, OpenTK.DisplayDevice iDevice)
        {
            mScreen = iScreen;
            mDevice = iDevice;

            string name = mScreen.DeviceName;

            // Strip leading backslashes and dots, so a device name such as "\\.\DISPLAY1" becomes
            // "DISPLAY1" before the case change.
            while(name.StartsWith(@"\") || name.StartsWith(@"."))
                name = name.Remove(0, 1);

            // Keep the first character as it is and lower-case the rest, so "DISPLAY1" becomes
            // "Display1". An empty name after stripping would throw here.
            name = name.Substring(0, 1) + name.Substring(1, name.Length - 1).ToLower();

            mName = name;
        }

        // Get a list of all the available resolutions
        public OpenTK.DisplayResolution[] AvailableResolutions
        {
            get
            {
                return new List<OpenTK.DisplayResolution>(mDevice.AvailableResolutions).ToArray();
            }
        }

        // Change the screen resolution to iResolution's default rate
        public void ChangeResolution(OpenTK.DisplayResolution iResolution)
        {
            mDevice.ChangeResolution(iResolution);
        }

        // Return the resolution to it's native value
        public void RestoreResolution()
        {
            mDevice.RestoreResolution();
        }

        // Get the Bounds of the screen according to it's current resolution
        public Rectangle Bounds
        {
            get
            {
                // The location comes from the Windows Forms screen, but the size comes from the
                // OpenTK device, so the bounds follow any resolution change made through
                // ChangeResolution.
                return new Rectangle(mScreen.Bounds.Location, new Size(mDevice.Width, mDevice.Height));
            }
        }

        // Return if this is the primary screen
        public bool IsPrimary
        {
            get
            {
                return mDevice.IsPrimary;
            }
        }

        // The pretty printed device name
        public string Name
        {
            get
            {
                return mName;
            }
        }

        public override string ToString()
        {
            return mName;
        }

        // Get the default resolution
        public OpenTK.DisplayResolution Default
        {
            get
            {
                // OpenTK 1.1 on X11 gives the screen's depth (24) as its bits per pixel while its
                // modes carry 32, so the listed mode of the current size and rate is taken first.
                foreach (OpenTK.DisplayResolution lResolution in AvailableResolutions)
                    if (lResolution.Width == mDevice.Width && lResolution.Height == mDevice.Height &&
                        lResolution.RefreshRate == mDevice.RefreshRate && lResolution.BitsPerPixel >= 32)
                        return lResolution;
                return mDevice.SelectResolution(mDevice.Width, mDevice.Height, mDevice.BitsPerPixel, mDevice.RefreshRate);
            }
        }

        // Get the primary screen
        public static ScreenInfo PrimaryScreen
        {
            get
            {
                Screen s = Screen.PrimaryScreen;
                OpenTK.DisplayDevice d = OpenTK.DisplayDevice.Default;
                return new ScreenInfo(s, d);
            }
        }

        // Get all of the screens
        public static ScreenInfo[] AllScreens
        {
            get
            {
                Screen[] screens = Screen.AllScreens;
                OpenTK.DisplayDevice[] devices = new List<OpenTK.DisplayDevice>(OpenTK.DisplayDevice.AvailableDisplays).ToArray();

                ScreenInfo[] ret = new ScreenInfo[screens.Length];

                // Screens and devices are paired by index. This assumes both lists have the same
                // order, and it throws if there are fewer devices than screens.
                for(int i = 0; i < screens.Length; i++)
                    ret[i] = new ScreenInfo(screens[i], devices[i]);

                return ret;
            }
        }

        public override bool Equals(object obj)
        {
            // Equality compares only the wrapped Screen, not the device. GetHashCode is not
            // overridden to match.
            return (obj is ScreenInfo && mScreen == ((ScreenInfo)obj).mScreen);
        }
    }
}
