/*
 * Holds a texture's short and full names plus an OpenGL texture id that subclasses share;
 * subclasses supply the size properties. The first glBindTexture call creates the texture through
 * glInit, with edge clamping and linear filtering, and marks it initialised, so later calls only
 * bind it. Dispose does its work once, and the default DisposeActions queues glDestroyActions on
 * the GL thread through RenderManager, which deletes the texture only if it was ever created.
 */
using System;
using Tao.OpenGl;
using PrisaZo.OpenGl;

namespace PrisaZo.Media.OpenGl
{
	/**
	 * <summary>Base class which contains top-level common functionality to aGl Textures regardless of
	 * how they are managed, their type etc.</summary>
	 */
	abstract class AGlTexture : IDisposable
	{
		protected bool mDisposed;
		/// <summary>
		/// Stays zero until glInit runs, and names a live texture only while mInitialised is true.
		/// </summary>
		protected int mOpenGlTextureId;
		protected bool mInitialised;
		private string mName;
		private string mFullName;

		/**
		 * <summary>Dummy delegate used for threading.</summary>
		 */
		public delegate void NullDelegate();

		/**
		 * <summary>Constructor.</summary>
		 * <param name="iName">Name of the texture. This is just the display-name if appropriate
		 * to the format, excluding implicit information.</param>
		 * <param name="iFullName">Full name of the texture, such as the full file-path for images.</param>
		 */
		internal AGlTexture(string iName, string iFullName)
		{
			mName = iName;
			mFullName = iFullName;
		}

		//--------------------------------------------------------------------------------
		// accessors
		//--------------------------------------------------------------------------------

		/**
		 * <summary>Gets the name of the texture.</summary>
		 * <remarks>This is just the display-name if appropriate
		 * to the format, excluding implicit information.</remarks>
		 */
		public string Name { get { return mName; } }
		
		/**
		* <summary>Gets the full name of the texture.</summary>
		* <remarks>This will usually be the full-path to the file if file-based.</remarks>
		*/
		public string FullName { get { return mFullName; } }

		/**
		 * <summary>Gets the Open-GL texture ID.</summary>
		 */
		public int GlTextureId { get { return mOpenGlTextureId; } }

		/**
		 * <summary>Gets the width of the texture in pixels.</summary>
		 */
		public abstract int Width { get; }

		/**
		 * <summary>Gets the height of the texture in pixels.</summary>
		 */
		public abstract int Height { get; }

		/**
		 * <summary>Gets the image width-height ratio (w/h).</summary>
		 */
		public abstract float WidthHeightRatio { get; }

		/**
		 * <summary>Returns true if the texture is initialised, false if not.</summary>
		 * <returns>Returns true if the texture is initialised, false if not.</returns>
		 */
		internal bool IsInitialised { get { return mInitialised; } }

		//--------------------------------------------------------------------------------
		// automatically called Open-GL plug-in actions
		//--------------------------------------------------------------------------------

		/**
		 * <summary>Binds the texture, performing initialisation if needed.</summary>
		 */
		public virtual void glBindTexture()
		{
			// Creation waits for the first bind, so it happens where bind calls are made. The flag
			// is set only after glInit returns, so a throwing glInit leaves it false and the next
			// bind tries again.
			if (!mInitialised) {
				glInit();
				mInitialised = true;
			}
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, mOpenGlTextureId);
		}

		/**
		 * <summary>Creates an initialises texture buffer.</summary>
		 */
		protected virtual void glInit()
		{
			// glGenTextures writes the new name into an array, so a one-element buffer receives
			// the single id.
			int[] textures = new int[1];
			Gl.glGenTextures(1, textures);
			mOpenGlTextureId = textures[0];

			// set up texture
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, textures[0]);
			// Clamping keeps samples at the border from wrapping to the opposite edge. A linear
			// minification filter means the texture needs no mipmaps to be complete.
			Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_CLAMP_TO_EDGE);
			Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_CLAMP_TO_EDGE);
			Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
			Gl.glTexParameterf(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
		}

		/**
		 * <summary>Actions to perform on destroy if we are initialised.</summary>
		 */
		public virtual void glDestroyActions()
		{
			// Deleting does nothing for a texture that was never bound. Clearing the flag means a
			// later bind would create a fresh id.
			if (mInitialised) {
				Gl.glDeleteTextures(1, new int[] { mOpenGlTextureId });
				mInitialised = false;
			}
		}

		//--------------------------------------------------------------------------------
		// Others...
		//--------------------------------------------------------------------------------

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool iDisposing)
		{
			// mDisposed is set before the actions run, so repeated Dispose calls queue the
			// deletion only once.
			if (!mDisposed) {
				mDisposed = true;
				DisposeActions(iDisposing);
			}
		}

		protected virtual void DisposeActions(bool iDisposing)
		{
			// The deletion is handed to the GL thread rather than run here, so the texture is
			// freed some time after Dispose returns.
			RenderManager.Singleton.ScheduleWorkInGlThread(new NullDelegate(glDestroyActions), null);
		}

	}
}
