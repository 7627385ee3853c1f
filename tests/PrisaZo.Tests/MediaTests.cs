/*
 * Plays media in the output window and checks the colour at its centre. ffmpeg writes short test
 * videos, and MediaManager turns a file or a live device into an item whose CreateInstance gives a
 * texture. That texture is launched as the root of a graph. A camera is listed from a video file
 * named in an environment variable. Missing files and devices must throw MediaException with their
 * codes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DirectShowLib;
using PrisaZo.Controller.New;
using PrisaZo.Media;
using PrisaZo.Media.Directshow;
using PrisaZo.Output;
using PrisaZo.Scenes;
using Xunit;

namespace PrisaZo.Tests
{
    public class MediaTests : ProgramTest
    {
        /// <summary>
        /// A short video made by ffmpeg from a lavfi filter graph, in a temporary file.
        /// </summary>
        private static string MakeVideo(string iName, string iGraph)
        {
            string lFile = Path.Combine(Path.GetTempPath(), "prisazo-" + iName + ".avi");
            // Both the filter graph and the path sit inside single quotes for the shell, so
            // neither may contain one; -y overwrites an earlier file and -r 25 sets 25 frames a
            // second.
            Helpers.Shell("ffmpeg -loglevel error -nostdin -y -filter_complex '" + iGraph + "' -r 25 -q:v 2 '" + lFile + "'");
            return lFile;
        }

        private static void WaitForColour(Color iExpected, double iSeconds)
        {
            // Each channel must come within 59 of the expected colour, and the centre is read
            // again until iSeconds have passed.
            OutputTests.WaitForCentre(c => OutputTests.Near(c, iExpected, 60), "expected " + iExpected, iSeconds);
        }

        [Fact]
        public void ImportedVideoPlaysItsFramesLoopsAndSeeks()
        {
            string lVideo = MakeVideo("redblue", "color=c=red:s=64x48:d=1[a];color=c=blue:s=64x48:d=1[b];[a][b]concat");
            VideoInfo lInfo = MediaManager.Singleton.InsertVideo(lVideo);
            VideoTexture lTexture = (VideoTexture)lInfo.CreateInstance();
            Assert.Equal(0, lInfo.ErrorCode);
            // The two one-second colour sources joined by concat give about two seconds in all.
            Assert.InRange(lTexture.Duration, 1.9, 2.1);

            lTexture.Playing = true;
            OutputTests.Launch(OutputTests.GraphOf(lTexture));
            try
            {
                WaitForColour(Color.Red, 3);
                WaitForColour(Color.Blue, 3);
                // At its end the video starts again.
                WaitForColour(Color.Red, 3);

                lTexture.Playing = false;
                lTexture.Position = 75;
                lTexture.Playing = true;
                WaitForColour(Color.Blue, 2);
                Assert.InRange(lTexture.Position, 50, 100);
            }
            finally
            {
                // The window is closed before the texture is disposed, so the graph is no longer
                // drawing it at that point.
                OutputTests.Close();
                lTexture.Dispose();
            }
        }

        [Fact]
        public void StandInCameraIsListedAndItsLiveTextureShowsItsFrames()
        {
            string lCamera = MakeVideo("green", "color=c=green:s=64x48:d=2");
            Environment.SetEnvironmentVariable("PRISAZO_CAMERA_FILE", lCamera);
            // Single fails unless exactly one listed device has a path that ends with the video
            // file.
            DsDevice lDevice = TextureLoader.Singleton.GetLiveDevices().Single(d => d.DevicePath.EndsWith(lCamera));

            LiveInfo lInfo = MediaManager.Singleton.InsertLiveDevice(lDevice);
            Assert.Equal(0, lInfo.ErrorCode);
            LiveTexture lTexture = (LiveTexture)lInfo.CreateInstance();
            lTexture.Playing = true;
            OutputTests.Launch(OutputTests.GraphOf(lTexture));
            try
            {
                WaitForColour(Color.FromArgb(0, 128, 0), 5);
            }
            finally
            {
                OutputTests.Close();
                lTexture.Dispose();
            }
        }

        [Fact]
        public void MissingMediaGiveTheirCodesAndMarkTheirItems()
        {
            VideoInfo lVideo = MediaManager.Singleton.InsertVideo("/nowhere/missing.avi");
            // CreateInstance both throws and records the code on the item, as the next two asserts
            // check.
            MediaException lNoFile = Assert.Throws<MediaException>(() => lVideo.CreateInstance());
            Assert.Equal(AvException.FILE_NOT_FOUND, lNoFile.ErrorCode);
            Assert.Equal(AvException.FILE_NOT_FOUND, lVideo.ErrorCode);

            MediaException lNoDevice = Assert.Throws<MediaException>(() => new LiveTexture("/dev/no-such-camera"));
            Assert.Equal(AvException.DEVICE_NOT_FOUND, lNoDevice.ErrorCode);
        }
    }
}
