using System.Reflection;

namespace PrisaZo.Tests
{
    /// <summary>
    /// The base of the test classes: it sets up what the program's start sets up before anything
    /// else, OpenTK's native backend for the output window.
    /// </summary>
    public abstract class ProgramTest
    {
        static ProgramTest()
        {
            OpenTK.Toolkit.Init(new OpenTK.ToolkitOptions { Backend = OpenTK.PlatformBackend.PreferNative });
        }
    }

    /// <summary>
    /// Reads a private field of a form or control, as the tests look into what the program built.
    /// </summary>
    static class Helpers
    {
        /// <summary>
        /// Runs a shell command line with the stand-ins' functions loaded, and waits for it.
        /// </summary>
        public static void Shell(string iCommand)
        {
            string lStubs = System.Environment.GetEnvironmentVariable("STUBS");
            System.Diagnostics.ProcessStartInfo lInfo = new System.Diagnostics.ProcessStartInfo("bash",
                "-c \"source '" + lStubs + "/audio-input.sh' && " + iCommand.Replace("\"", "\\\"") + "\"");
            lInfo.UseShellExecute = false;
            lInfo.RedirectStandardError = true;
            using (System.Diagnostics.Process lProcess = System.Diagnostics.Process.Start(lInfo))
            {
                string lErrors = lProcess.StandardError.ReadToEnd();
                lProcess.WaitForExit();
                if (lProcess.ExitCode != 0)
                    throw new System.InvalidOperationException(iCommand + " failed: " + lProcess.ExitCode + " " + lErrors);
            }
        }

        /// <summary>
        /// A mono sound made by ffmpeg from a lavfi source description, in a temporary file.
        /// </summary>
        public static string MakeSound(string iName, string iSource)
        {
            string lFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prisazo-" + iName + ".wav");
            Shell("ffmpeg -loglevel error -nostdin -y -f lavfi -i '" + iSource + "' -ac 1 '" + lFile + "'");
            return lFile;
        }

        /// <summary>
        /// Closes a main window and takes it off the media library's events, which the program's
        /// one window never leaves, so that the next tests' library changes do not reach it.
        /// </summary>
        public static void CloseMainWindow(PrisaZo.Gui.MainForm iForm)
        {
            iForm.Close();
            System.Reflection.FieldInfo lEvent = typeof(PrisaZo.Controller.New.MediaManager).GetField("NodeEvent",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            System.Delegate lHandlers = (System.Delegate)lEvent.GetValue(PrisaZo.Controller.New.MediaManager.Singleton);
            foreach (System.Delegate lHandler in lHandlers == null ? new System.Delegate[0] : lHandlers.GetInvocationList())
                if (lHandler.Target == iForm)
                    lEvent.SetValue(PrisaZo.Controller.New.MediaManager.Singleton,
                                    System.Delegate.Remove((System.Delegate)lEvent.GetValue(PrisaZo.Controller.New.MediaManager.Singleton), lHandler));
        }

        public static T Field<T>(object iOwner, string iName)
        {
            FieldInfo lField = iOwner.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)lField.GetValue(iOwner);
        }
    }
}
