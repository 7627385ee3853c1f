using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PrisaZo.Media.Directshow;
using PrisaZo.Media.OpenGl;
using DirectShowLib;
using System.Drawing;
using System.Windows.Forms;

namespace PrisaZo.Media
{
	/// <summary>
	/// Singleton class to load and manage textures for the show. One texture
	/// will be created per dynamic media file (i.e. all dynamic media types are
	/// loaded exclusively). Instances of audio and video streams are
	/// however shared wherever possible. Only one instance of each image texture
	/// is ever loaded.
	/// </summary>
	public class TextureLoader
	{
		/// <summary>
		/// Holds the three fixed root nodes, Pictures, Videos and Live, in that order.
		/// </summary>
		public TreeNode[] TextureTree
		{
			get
			{
				return mNodes;
			}
		}

		public static TextureLoader Singleton
		{
			get
			{
				if (mSingleton == null)
				{
					mSingleton = new TextureLoader();
				}
				return mSingleton;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		private TextureLoader()
		{
			mNodes[0] = new TreeNode("Pictures");
			mNodes[0].ImageIndex = 1;
			mNodes[0].SelectedImageIndex = 1;
			mNodes[1] = new TreeNode("Videos");
			mNodes[1].ImageIndex = 1;
			mNodes[1].SelectedImageIndex = 1;
			mNodes[2] = new TreeNode("Live");
			mNodes[2].ImageIndex = 1;
			mNodes[2].SelectedImageIndex = 1;
		}

		internal GlLiveTexture GetControllableLiveTexture(string iDevicePath)
		{
			DsLiveStream devStream = GetLiveStream(iDevicePath);
			if (devStream != null)
			{
				// The device path is used both as the source name and as the stream key, so every
				// live texture on one device shares the stream in mStreams.
				GlLiveTexture retVal = new GlLiveTexture(iDevicePath, iDevicePath);
				mExclusiveTextures.Add(retVal);
				return retVal;
			}
			else
			{
				throw new MediaException(string.Concat("Device not found : ", iDevicePath), AvException.DEVICE_NOT_FOUND);
			}
		}

		/// <summary>
		/// Loads and returns a controllable texture at the specified file path
		/// </summary>
		/// <param name="iFileName">The path to a direct show compatible movie file</param>
		/// <returns>A controllable texture</returns>
		internal GlVideoTexture GetControllableVideoTexture(string iFileName)
		{
			FileInfo fileInfo = new FileInfo(iFileName);
			if (!fileInfo.Exists)
			{
				throw new MediaException(string.Concat("File not found : ", fileInfo.Name), AvException.FILE_NOT_FOUND);
			}
			// The full path is the base key, so different relative paths to the same file map to
			// one key.
			string fullName = new FileInfo(iFileName).FullName;
			DsVideoStream videoStream = GetVideoStream(fullName);

			lock (mStreams)
			{
				string key = fullName;
				// Each video texture needs its own stream, so a repeated file gets a random number
				// appended to its key until the key is unused.
				while (mStreams.ContainsKey(key))
				{
					key = string.Concat(fullName, mRandom.Next());
				}
				// The key is stored before the null check, so a null stream can still occupy a
				// key.
				mStreams[key] = videoStream;
				if (videoStream != null)
				{
					GlVideoTexture retVal = new GlVideoTexture(fullName, key);
					mExclusiveTextures.Add(retVal);
					return retVal;

				}

			}
			return null;
		}

		/// <summary>
		/// Returns all video input devices currently present on the system
		/// </summary>
		public DsDevice[] GetLiveDevices()
		{
			return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
		}

		/// <summary>
		/// Checks to see if a direct show stream exists
		/// </summary>
		public bool DoesStreamExist(string iDevicePath)
		{
			DsDevice[] feeds;

			feeds = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
			foreach (DsDevice device in feeds)
			{
				if (device.DevicePath.Equals(iDevicePath))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called by a texture wrapper when it wants a DsStream that has
		/// already been loaded for some other texture
		/// </summary>
		internal ADsStream GetDsStream(string iKey)
		{
			// Throws KeyNotFoundException if the key has been removed, for example after its
			// stream was disposed.
			return mStreams[iKey];
		}

		/// <summary>
		/// Returns a live feed at the specified device path. If the stream doesn't
		/// already exist, an attempt is made to find an appropriate device.
		/// 
		/// Stream and device are recreated during this call if the device is in the
		/// lost streams.
		/// </summary>
		/// <param name="iDevicePath">The path to the device for which to search</param>
		/// <returns>An initialised stream, or null if no device could be found</returns>
		internal DsLiveStream GetLiveStream(string iDevicePath)
		{
			DsLiveStream retVal = null;
			// A cached stream is returned only while it is not marked lost; a lost or unknown
			// device is looked up again among the current devices.
			if (!mLostStreams.Contains(iDevicePath) && mStreams.ContainsKey(iDevicePath))
			{
				retVal = (DsLiveStream)mStreams[iDevicePath];

			}
			else
			{

				DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);

				for (int i = 0; i < devices.Length; i++)
				{
					if (devices[i].DevicePath.Equals(iDevicePath))
					{
						ADsStream.PlaybackState oldState;
						lock (mStreams)
						{
							oldState = ADsStream.PlaybackState.Stopped;
							// A stream being replaced passes its playback state to the new one, so
							// a running camera keeps running after recovery.
							if (mStreams.ContainsKey(iDevicePath))
							{
								oldState = (mStreams[iDevicePath] as DsLiveStream).State;
								mStreams[iDevicePath].Dispose();
								mLiveDeviceCount--;
								Console.WriteLine("DISPOSE LIVE STREAM??? WTF???");
							}
							retVal = new DsLiveStream(devices[i]);

							if (oldState != ADsStream.PlaybackState.Stopped)
							{
								retVal.Start();
							}
							mStreams[iDevicePath] = retVal;
							// Counts every stream created here; one that replaces a lost stream
							// took that stream's count off above.
							mLiveDeviceCount++;

						}
					}
				}
			}
			// Null when no current device matches the path.
			return retVal;
		}

		/// <summary>
		/// Creates a video stream at the specified location
		/// </summary>
		/// <param name="iFileName">Filename of the video to load</param>
		private DsVideoStream GetVideoStream(string iFileName)
		{
			DsVideoStream stream = new DsVideoStream(iFileName);

			return stream;
		}

		/// <summary>
		/// This method is ultimately responsible for restarting live feeds once
		/// they are lost. The actual state of the DsLiveStream doesn't clear this
		/// up as it can only determine that it's not found the device during the
		/// graph event update. The first time it looks for the device it will fail,
		/// but in the mean time we might remove one of he other instances from the
		/// running list which will free up the device which will allow it to bet
		/// initialised on the next update of the scene and dynamic textures.
		/// </summary>
		internal void HandleEvents()
		{
			// Lost streams are only recorded inside the lock; recovery happens after it because
			// GetLiveStream takes the same lock and writes to mStreams, which would break this
			// enumeration.
			lock (mStreams)
			{
				foreach (KeyValuePair<string, ADsStream> strPair in mStreams)
				{
					try
					{
						strPair.Value.HandleGraphEvents();
					}
					catch (DeviceLostException)
					{
						if (strPair.Value is DsLiveStream)
						{
							// Only live streams are retried, each once however often it is lost; a
							// lost video stream is not recorded.
							if (!mLostStreams.Contains(strPair.Key))
								mLostStreams.Add(strPair.Key);
						}
					}
				}
			}
			if (mLostStreams.Count > 0)
			{


				var toRemove = new System.Collections.Generic.List<string>();
				foreach (var streamNode in mLostStreams)
				{
					// A device that is still missing stays in the list and is tried again on the
					// next call.
					var live = GetLiveStream(streamNode);
					if (live != null)
					{
						toRemove.Add(streamNode);
					}
				}
				// Removal happens in a second pass because mLostStreams cannot change while it is
				// being enumerated.
				foreach (var surplus in toRemove)
				{
					mLostStreams.Remove(surplus);
				}
			}
		}

		/// <summary>
		/// Increments the stream usage by a single count. This is an internal
		/// only call and thus is not checked against the current usages list
		/// </summary>
		/// <param name="iStream"></param>
		internal void IncrementStreamUsage(string iStream)
		{
			if (mDsStreamUsage.ContainsKey(iStream))
			{
				mDsStreamUsage[iStream]++;
			}
			else
			{
				mDsStreamUsage[iStream] = 1;
			}
		}

		/// <summary>
		/// Decrements the stream usage by a single count. This is an internal
		/// only call and thus is not checked against the current usages list
		/// </summary>
		/// <param name="iStream"></param>
		internal void DecrementStreamUsage(string iStream)
		{
			// Throws KeyNotFoundException if the stream was never incremented; a count of 1
			// releases the stream instead of reaching 0.
			if (mDsStreamUsage[iStream] == 1)
			{
				StreamNotInUse(iStream);
			}
			else
			{
				mDsStreamUsage[iStream]--;
			}


		}

		/// <summary>
		/// Called when all direct show media objects have stopped using this stream. For
		/// video that means no more textures exist using it and can be removed, whereas
		/// for a live stream it can be notified that it's no longer in use and it will
		/// determine if it itself can be removed (i.e. are there five streams using
		/// direct show resources which are currently visible on the screen.)
		/// </summary>
		/// <param name="iStream"></param>
		private void StreamNotInUse(string iStream)
		{
			// The count is removed first, so a later increment starts again from 1.
			mDsStreamUsage.Remove(iStream);

			lock (mStreams)
			{
				ADsStream stream;
				if (
					(stream = (mStreams[iStream] as DsVideoStream)) !=
					null)
				{
					ADsStream toDispose = mStreams[iStream];
					mStreams.Remove(iStream);
					toDispose.Dispose();
				}

				else
				{
					DsLiveStream dls;
					if ((dls = mStreams[iStream] as DsLiveStream) != null)
					{
						// A live stream marked FakePause is only paused while the live count is
						// within the preferred maximum of 5; otherwise it is disposed and the
						// count drops.
						if (dls.FakePause && mLiveDeviceCount <= mPreferredMaxLiveStreams)
						{
							dls.Pause();
						}
						else
						{
							mLiveDeviceCount--;
							ADsStream toDispose = mStreams[iStream];
							mStreams.Remove(iStream);
							toDispose.Dispose();
						}
					}
				}
			}
		}

		internal GlImageTexture GetImageTexture(string iFileName)
		{
			FileInfo fileInfo = new FileInfo(iFileName);
			if (!fileInfo.Exists)
			{
				throw new MediaException(string.Concat("File not found : ", fileInfo.Name), AvException.FILE_NOT_FOUND);
			}
			string fullName = fileInfo.FullName;
			if (mSharedImageTextures.ContainsKey(fullName))
			{
				// A repeat request for the same full path shares one texture and adds one to its
				// usage count.
				mSharedImageTextureUsage[mSharedImageTextures[fullName]] = mSharedImageTextureUsage[mSharedImageTextures[fullName]] + 1;
				return mSharedImageTextures[fullName];

			}
			GlImageTexture retVal = new GlImageTexture(fullName);
			mSharedImageTextures[retVal.FullName] = retVal;
			mSharedImageTextureUsage[retVal] = 1;
			return retVal;
		}

		/// <summary>
		/// Used extensively by the OSC address manager, this creates an image texture which
		/// is sourced from the provided image and is associated with the current name.
		/// Although very similar to the method which creates a GlImageTexture from a file
		/// this one uses the name of the image to place it in the shared image pool.
		/// </summary>
		/// <param name="iName"></param>
		/// <param name="iImage"></param>
		/// <returns></returns>
		internal ATexture GetImageFromData(string iName, Bitmap iImage)
		{
			// Image data is pooled under the caller's name, so a second call with the same name
			// ignores the new bitmap and reuses the existing texture.
			if (mSharedImageTextures.ContainsKey(iName))
			{
				mSharedImageTextureUsage[mSharedImageTextures[iName]] = mSharedImageTextureUsage[mSharedImageTextures[iName]] + 1;
				return new ATexture(mSharedImageTextures[iName]);
			}
			GlImageTexture retVal = new GlImageTexture(iName, iImage);
			mSharedImageTextures[iName] = retVal;
			mSharedImageTextureUsage[retVal] = 1;
			return new ATexture(retVal);

		}

		internal void NotifyWrapperExpiry(AGlTexture iTexture)
		{
			// Dynamic textures are exclusive and disposed at once; image textures are shared and
			// disposed only when their count reaches 0.
			AGlDynamicTexture video;
			GlImageTexture image;

			if ((video = (iTexture as AGlDynamicTexture)) != null)
			{
				mExclusiveTextures.Remove(video);
				video.Dispose();
			}
			else if ((image = (iTexture as GlImageTexture)) != null)
			{
				mSharedImageTextureUsage[image] = mSharedImageTextureUsage[image] - 1;
				if (mSharedImageTextureUsage[image] == 0)
				{
					mSharedImageTextureUsage.Remove(image);
					// Removes by FullName, so a texture pooled under a different key in
					// GetImageFromData stays in mSharedImageTextures.
					mSharedImageTextures.Remove(image.FullName);
					iTexture.Dispose();
				}
			}
		}

		internal void glDestroyAllTextures()
		{
			// Runs the GL teardown on every exclusive and shared texture but leaves them in the
			// collections.
			foreach (AGlTexture exclusiveTex in this.mExclusiveTextures)
			{
				exclusiveTex.glDestroyActions();
			}
			foreach (AGlTexture sharedTex in mSharedImageTextures.Values)
			{
				sharedTex.glDestroyActions();
			}
		}



		internal GlImageTexture[] ImageTextures()
		{
			int i = 0;
			GlImageTexture[] retVal = new GlImageTexture[mSharedImageTextures.Count];
			foreach (GlImageTexture istex in mSharedImageTextures.Values)
			{
				retVal[i++] = istex;
			}
			return retVal;
		}

		internal AGlDynamicTexture[] DynamicTextures()
		{
			int i = 0;
			AGlDynamicTexture[] retVal = new AGlDynamicTexture[mExclusiveTextures.Count];
			for (int j = 0; j < mExclusiveTextures.Count; j++)
			{
				retVal[i++] = mExclusiveTextures[j];
			}
			return retVal;
		}

		TreeNode[] mNodes = new TreeNode[3];

		Random mRandom = new Random();

		/// <summary>
		/// Number of live streams to allow at any one time. There
		/// may be more than this number as we allow for sharing of DsStreams
		/// </summary>
		private int mPreferredMaxLiveStreams = 5;
		private int mLiveDeviceCount = 0;

		/// <summary>
		/// List of all dynamic texture at present. Only one texture is allowed
		/// per file, even if that wrapper has many instantiated wrappers
		/// </summary>
		private Dictionary<string, ADsStream> mStreams = new Dictionary<string, ADsStream>();

		/// <summary>
		/// A list of all live streams which have been usurped based on device
		/// </summary>
		private List<string> mLostStreams = new List<string>();

		private Dictionary<string, int> mDsStreamUsage = new Dictionary<string, int>();

		/// <summary>
		/// List of all image textures at present. Only one texture is allowed
		/// per file, even if that wrapper has many instantiated wrappers
		/// </summary>
		private Dictionary<string, GlImageTexture> mSharedImageTextures = new Dictionary<string, GlImageTexture>();

		/// <summary>
		/// List of exclusive textures. Exclusive textures are created from dynamic media
		/// and will have both a video manager and an GlVideoTexture associated with it
		/// </summary>
		private List<AGlDynamicTexture> mExclusiveTextures = new List<AGlDynamicTexture>();

		/// <summary>
		/// A usage stack informing the media loader when textures are no longer
		/// in use so that they can be cleared away
		/// </summary>
		private Dictionary<GlImageTexture, int> mSharedImageTextureUsage = new Dictionary<GlImageTexture, int>();

		/// <summary>
		/// The singleton
		/// </summary>
		private static TextureLoader mSingleton = null;
	}
}
