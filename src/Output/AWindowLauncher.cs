/*
 * Abstract contract for opening an output window on a chosen screen, toggling fullscreen, closing
 * it and reporting key presses; OpenWindow reports an unusable OpenGL version.
 */
using System.Windows.Forms;
using OpenTK;

namespace PrisaZo.Output
{
    public abstract class AWindowLauncher
    {
        public enum eLaunchResult
        {
            SUCCESS,
            BAD_OPENGL_VERSION
        }

        public abstract event KeyEventHandler KeyPress;

        public abstract ScreenInfo[] AvailableScreens { get; }

        public abstract eLaunchResult OpenWindow(ScreenInfo iScreen, bool iLaunchFullscreen, DisplayResolution iFullscreenResolution);
        
        public abstract bool IsOpen();

        public abstract void ToggleFullscreen();

        public abstract void CloseWindow();
    }
}
