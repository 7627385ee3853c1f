/*
 * Hosts a GLControl that draws the launcher's output graph through RenderManager into a render
 * target sized to the control. On Load it parses the OpenGL major version, and only at 2 or above
 * does it wire the key, paint and idle handlers, set GL state and apply the fullscreen choice.
 * While the application is idle it renders over and over. Fullscreen changes the screen resolution
 * and hides the cursor over the control; windowed mode and closing restore both.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using OpenTK;
using OpenTK.Graphics;
using PrisaZo.OpenGl;

namespace PrisaZo.Output
{
	public partial class OpenTkWindow : System.Windows.Forms.Form
	{
		private bool mOpenGlVersionOk;
		private bool mFullScreen;
		private ScreenInfo mScreen;
		private DisplayResolution mResolution;
		/// <summary>
		/// Records whether this window called Cursor.Hide, so Show is called only to undo its own
		/// Hide.
		/// </summary>
		private bool mCursorHidden;

		/// <summary>
		/// Hides Form.KeyDown; only key presses on the GL control are forwarded, and only after a
		/// supported OpenGL version was found.
		/// </summary>
		public new event KeyEventHandler KeyDown;

		private OutputWindowRenderTarget mTarget=new OutputWindowRenderTarget(800,600);
		
		public OpenTkWindow(ScreenInfo iScreen, bool iFullscreen, DisplayResolution iResolution)
		{
			mFullScreen=iFullscreen;
			mScreen=iScreen;
			mResolution=iResolution;
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			glControl.MouseEnter+=new EventHandler(glControl_MouseEnter);
			glControl.MouseLeave+=new EventHandler(glControl_MouseLeave);
		}

		private void glControl_MouseLeave(object sender, EventArgs e) {
			if (mCursorHidden) {
				Cursor.Show();
				mCursorHidden=false;
			}
		}

		private void glControl_MouseEnter(object sender, EventArgs e) {
			// The cursor is hidden only in fullscreen, and leaving the control always shows it
			// again if it was hidden here.
			if (!mCursorHidden&&mFullScreen) {
				Cursor.Hide();
				mCursorHidden=true;
			}
		}

		private void OpenTkWindow_Load(object sender, System.EventArgs e) {
			String lVersionString=Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_VERSION);
			// Only the first character is read, so a version string starting "4.6" gives major 4;
			// a non-digit first character makes Int32.Parse throw.
			int lVersionMajor=Int32.Parse(lVersionString.Substring(0,1));
			if (lVersionMajor>=2) {
				mOpenGlVersionOk=true;
				glControl.KeyDown+=new KeyEventHandler(glControl_KeyDown);
				glControl.Paint+=new PaintEventHandler(glControl_Paint);
				glControl.VSync=true; // Wait for vertical refresh.
				// Runs the resize setup once so the target size, viewport and projection match the
				// control before rendering starts.
				glControl_Resize(glControl,EventArgs.Empty);
				SetFullscreen(mFullScreen);
				Application.Idle+=new EventHandler(Application_Idle);
			} else {
				mOpenGlVersionOk=false;
			}
		}
		
		/// <summary>
		/// Is the OpenGL version at least 2?
		/// </summary>
		public Boolean OpenGlVersionOk {
			get {return mOpenGlVersionOk;}
		}

		private void glControl_KeyDown(object sender, KeyEventArgs e) {
			if (KeyDown!=null) KeyDown(sender,e);
		}

		/// <summary>
		/// Change between fullscreen and windowed mode.
		/// </summary>
		/// <param name="iFullscreen">select fullscreen or windowed mode</param>
		public void SetFullscreen(bool iFullscreen) {
			if (iFullscreen) {
				// Note: Applying topmost property directly without this trick does not work because the Window
				//       remains invisible with the next code lines.
				TopMost=false;
				// The resolution is changed before Bounds is copied from mScreen.
				mScreen.ChangeResolution(mResolution);
				
				WindowState=FormWindowState.Normal;
				FormBorderStyle=FormBorderStyle.None;
				Bounds=mScreen.Bounds;
				TopMost=true;
				// The cursor is hidden at once when it is already inside the window, because
				// MouseEnter will not fire for it.
				if (Bounds.Contains(Cursor.Position)) {
					Cursor.Hide();
					mCursorHidden=true;
				}
			} else {
				// mFullScreen still holds the old mode here because it is only updated at the end,
				// so the resolution is restored only when leaving fullscreen.
				if (mFullScreen) mScreen.RestoreResolution();
				WindowState=FormWindowState.Normal;
				FormBorderStyle=FormBorderStyle.Sizable;
				// Windowed mode is an 800x600 window set 100 pixels right and down from the
				// screen's top-left corner.
				Bounds=new Rectangle(mScreen.Bounds.Location.X+100,
				                     mScreen.Bounds.Location.Y+100,
				                     800,
				                     600);
				TopMost=false;
				if (mCursorHidden) {
					Cursor.Show();
					mCursorHidden=false;
				}
			}
			mFullScreen=iFullscreen;
		}

		/// <summary>
		/// Close window function
		/// </summary>
		/// <param name="e">Event</param>
		protected override void OnClosing(CancelEventArgs e) {
			if (mFullScreen) mScreen.RestoreResolution();
			if (mCursorHidden) {
				Cursor.Show();
				mCursorHidden=false;
			}
			RenderManager.Singleton.glClose();
			// Unhooking the idle handler stops the render loop before the control goes away.
			Application.Idle-=new EventHandler(Application_Idle);
			base.OnClosing(e);
		}

		private void Application_Idle(object sender, EventArgs e) {
			// Mono raises Idle for the loops of every thread; only the window's own thread holds
			// its GL context.
			if (InvokeRequired) return;
			// Each idle pass asks for one more frame, drawn by the paint handler, so redraws are
			// continuous and every message waiting (keys, BeginInvoke calls, which under Mono
			// glControl.IsIdle does not see) is handled first.
			glControl.Invalidate();
		}

		/// <summary>
		/// Is window using fullscreen mode?
		/// </summary>
		public Boolean Fullscreen {
			get {return mFullScreen;}
		}

		#region OpenGL

		private void glControl_Resize(object sender, System.EventArgs e) {
			OpenTK.GLControl lSender=sender as OpenTK.GLControl;
			// Resizing to zero height will lead to exception, so change to valid
			// values before feeding to target
			if (lSender.ClientSize.Height==0)
				lSender.ClientSize= new System.Drawing.Size(lSender.ClientSize.Width,1);

			// The target gets the clamped size, so a 784x0 client is passed as 784x1.
			this.mTarget.SetSize(lSender.ClientSize.Width,lSender.ClientSize.Height);
			RenderManager.Singleton.glResize();
			// The rest of the resizing we have to take care of ourselves.
			// We have our OpenGl configurations here - we want to keep them separated from the resizing.
			Tao.OpenGl.Gl.glShadeModel(Tao.OpenGl.Gl.GL_SMOOTH);					// Enables Smooth Shading - Colour goes from Vertex to Vertex.
			Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_TEXTURE_2D);
			Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);					// Enables Depth Buffer.
			Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_LEQUAL);						// Picks closest drawing.
			Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);							// Enables transparancy.
			Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);	// This is used in conjunction with blending.
			Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_POINT_SMOOTH);					// Point smoothing is disabled
			Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LINE_SMOOTH);					// As well is line smoothing.
			this.mTarget.glSetDefaultViewport();
			Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);					// Matrix mode is set to projection.
			Tao.OpenGl.Gl.glLoadIdentity();											// Then we reset the matrix.
	
			// Near and far clip planes sit at 1 and 64 units, so geometry outside that depth range
			// is not drawn.
			Tao.OpenGl.Glu.gluPerspective(45.0,this.mTarget.WidthHeightRatio,1.0,64.0);	// This sets field of view.
			Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);									// Sets matrix mode to the standard ModelView.
		}

		private void glControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			Render();
		}

		private void Render() {
			RenderManager.Singleton.glDrawGraph(mTarget,Launcher.Singleton.OutputPin.Target);
			glControl.SwapBuffers();
		}

		#endregion

		/// <summary>
		/// Layout reruns the full resize setup, including the GL state, so every size change
		/// reaches the render target and projection.
		/// </summary>
		private void glControl_Layout(object sender, LayoutEventArgs e) {
			glControl_Resize(sender,EventArgs.Empty);
		}
	}
}
