/*
 * Stand-in for DirectShowLib (see Interfaces.cs): the capture devices. It lists the V4L2 devices
 * present (/dev/video*) and, when the setting PRISAZO_CAMERA_FILE names a video file, one
 * stand-in capture device whose frames come from that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public class DsDevice : IDisposable
    {
        /// <summary>The environment setting that names the stand-in camera's video file.</summary>
        private const string CAMERA_FILE_SETTING = "PRISAZO_CAMERA_FILE";
        /// <summary>Device paths of the stand-in camera start with this.</summary>
        internal const string FILE_DEVICE_PREFIX = "file-camera:";

        private DsDevice(string iName, string iDevicePath)
        {
            Name = iName;
            DevicePath = iDevicePath;
            Mon = new DeviceMoniker(iDevicePath);
        }

        public string Name { get; private set; }
        public string DevicePath { get; private set; }
        public IDeviceMoniker Mon { get; private set; }

        public void Dispose()
        {
            Mon = null;
        }

        /// <summary>The devices of a category present now; only video input devices exist here.</summary>
        public static DsDevice[] GetDevicesOfCat(Guid iCategory)
        {
            List<DsDevice> lDevices = new List<DsDevice>();
            if (iCategory != FilterCategory.VideoInputDevice)
                return lDevices.ToArray();
            if (Directory.Exists("/dev"))
            {
                List<string> lNodes = new List<string>(Directory.GetFiles("/dev", "video*"));
                lNodes.Sort(StringComparer.Ordinal);
                foreach (string lNode in lNodes)
                {
                    string lNameFile = "/sys/class/video4linux/" + Path.GetFileName(lNode) + "/name";
                    string lName = File.Exists(lNameFile) ? File.ReadAllText(lNameFile).Trim() : Path.GetFileName(lNode);
                    lDevices.Add(new DsDevice(lName, lNode));
                }
            }
            string lFile = Environment.GetEnvironmentVariable(CAMERA_FILE_SETTING);
            if (!string.IsNullOrEmpty(lFile) && File.Exists(lFile))
            {
                string lFull = Path.GetFullPath(lFile);
                lDevices.Add(new DsDevice("Stand-in camera (" + Path.GetFileName(lFull) + ")", FILE_DEVICE_PREFIX + lFull));
            }
            return lDevices.ToArray();
        }
    }

    /// <summary>Names a device to the filter graph.</summary>
    [ComVisible(true)]
    internal class DeviceMoniker : IDeviceMoniker
    {
        private readonly string mPath;

        public DeviceMoniker(string iPath) { mPath = iPath; }

        public int GetDisplayName(out string oName)
        {
            oName = mPath;
            return 0;
        }
    }
}
