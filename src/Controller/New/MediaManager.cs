/*
 * Keeps the program's media catalogue as one shared instance with five lists of DrawableInfo
 * items: background images, logos, foreground images, videos and live capture devices. Items enter
 * through the Insert methods, and each one reports to NotifyEvent. NotifyEvent removes deleted
 * items, recomputes the running AccumulatedWeight totals of the affected list and then raises
 * NodeEvent for listeners. The Create methods turn a stored item into a drawable instance, picked
 * either uniformly at random or in proportion to its weight, which relies on those running totals
 * being current. The catalogue is saved and loaded as XML, and loading finishes with FixChildren,
 * which re-parents items and rebuilds their totals.
 */
using System;
using System.Collections.Generic;
using PrisaZo.Scenes;
using PrisaZo.Media;
using PrisaZo.Media.Directshow;
using PrisaZo.Utils;
using System.IO;
using System.Xml.Serialization;
using DirectShowLib;

namespace PrisaZo.Controller.New
{
	public class MediaManager
	{
        #region eventStuff
        /// <summary>
        /// Kind of change passed to NodeEvent; NotifyEvent treats only Deleted differently, by
        /// first removing the node from its list.
        /// </summary>
        public enum eNodeEvent
		{
			Deleted = 0,
			WeightChange,
			Modified,
			New
        }

		/// <summary>
		/// Handlers receive the manager, the item that changed and what happened to it.
		/// </summary>
		public delegate void ManagerEvent( MediaManager iSender, DrawableInfo iNode, eNodeEvent iType );
		public event ManagerEvent NodeEvent;
        #endregion

		/// <summary>
		/// One generator shared by both selection methods: CreateRandom draws an index from it and
		/// CreateAccordingToWeights draws a point in the weight range.
		/// </summary>
		private Random mRand = new Random();

		/// <summary>
		/// Each list stores its items' AccumulatedWeight as a running sum in list order, so the
		/// last element holds the list's total.
		/// </summary>
		private List<DrawableInfo> mBackgroundImages = new List<DrawableInfo>();
		private List<DrawableInfo> mLogos = new List<DrawableInfo>();
		private List<DrawableInfo> mForegroundImages = new List<DrawableInfo>();
		private List<DrawableInfo> mVideos = new List<DrawableInfo>();
		private List<DrawableInfo> mLiveDevices = new List<DrawableInfo>();

		/// <summary>
		/// The private constructor keeps other code from creating instances; DeSerialize copies
		/// loaded lists into this instance rather than replacing it.
		/// </summary>
		private static MediaManager mSingleton = new MediaManager();

		private MediaManager()
		{

        }

		public static MediaManager Singleton
		{
			get
			{
				return mSingleton;
			}
		}

		/// <summary>
		/// These public read/write list properties are what XmlSerializer writes and reads;
		/// assigning a list here neither recomputes its totals nor re-parents its items.
		/// </summary>
		public List<DrawableInfo> BackgroundImages
		{
			get { return mBackgroundImages; }
			set { mBackgroundImages = value; }
		}

		public List<DrawableInfo> Logos
		{
			get { return mLogos; }
			set { mLogos = value; }
		}

		public List<DrawableInfo> ForegroundImages
		{
			get { return mForegroundImages; }
			set { mForegroundImages = value; }
		}

		public List<DrawableInfo> Videos
		{
			get { return mVideos; }
			set { mVideos = value; }
		}

		public List<DrawableInfo> LiveDevices
		{
			get { return mLiveDevices; }
			set { mLiveDevices = value; }
		}

		/// <summary>
		/// Each Insert method builds the item with this manager as parent, appends it and reports
		/// it as New, so the running totals of its list are recomputed before listeners are told.
		/// </summary>
		public ImageInfo InsertBackgroundImage( string iPath )
		{
			ImageInfo Result = new ImageInfo( this, iPath );
			mBackgroundImages.Add( Result );
			NotifyEvent( Result, eNodeEvent.New );
			return Result;
		}

		public ImageInfo InsertForegroundImage( string iPath )
		{
			ImageInfo Result = new ImageInfo( this, iPath );
			mForegroundImages.Add( Result );
			NotifyEvent( Result, eNodeEvent.New );
			return Result;
		}

		public ImageInfo InsertLogoImage( string iPath )
		{
			ImageInfo Result = new ImageInfo( this, iPath );
			mLogos.Add( Result );
			NotifyEvent( Result, eNodeEvent.New );
			return Result;
		}

		public VideoInfo InsertVideo( string iName )
		{
            VideoInfo Result = new VideoInfo(this, iName);
            mVideos.Add(Result);
            NotifyEvent(Result, eNodeEvent.New);
			return Result;
		}

        public LiveInfo InsertLiveDevice(DsDevice iDevice)
        {
            LiveInfo Result = new LiveInfo(this, iDevice);
            mLiveDevices.Add(Result);
            NotifyEvent(Result, eNodeEvent.New);
            return Result;
        }

		#region logo handling
		/// <summary>
		/// Reads the last running total instead of summing, so it is current only if NotifyEvent or
		/// FixChildren has run since the list changed; an empty list gives 0.
		/// </summary>
		public float TotalLogoWeight
		{
			get
			{
				if( mLogos.Count > 0 )
					return mLogos[mLogos.Count - 1].AccumulatedWeight;
				else
					return 0.0f;
			}
		}

		/// <summary>
		/// The cast requires the logo item's CreateInstance to return an ATexture; any other type
		/// throws InvalidCastException.
		/// </summary>
		public ATexture CreateRandomLogo()
		{
			return (ATexture) CreateRandom( mLogos );
		}

		public ATexture CreateWeightedLogo()
		{
			return (ATexture) CreateAccordingToWeights( mLogos );
		}
		#endregion

		#region backgroundLogic

		public float TotalBackgroundWeight
		{
			get
			{
				if( mBackgroundImages.Count > 0 )
					return mBackgroundImages[mBackgroundImages.Count - 1].AccumulatedWeight;
				else
					return 0.0f;
			}
		}

		public ATexture CreateRandomBackground()
		{
            return (ATexture)CreateRandom(mBackgroundImages);
		}

		public ATexture CreateWeightedBackground()
		{
            return (ATexture)CreateAccordingToWeights(mBackgroundImages);
		}
		#endregion

		#region foregroundLogic
		public float TotalForegroundWeight
		{
			get
			{
				if( mForegroundImages.Count > 0 )
					return mForegroundImages[mForegroundImages.Count - 1].AccumulatedWeight;
				else
					return 0.0f;
			}
		}

		public ATexture CreateRandomForeground()
		{
            return (ATexture)CreateRandom(mForegroundImages);
		}

		public ATexture CreateWeightedForeground()
		{
            return (ATexture)CreateAccordingToWeights(mForegroundImages);
		}
		#endregion

		#region Video handling

		public float TotalVideoWeight
		{
			get
			{
				if( mVideos.Count > 0 )
					return mVideos[mVideos.Count - 1].AccumulatedWeight;
				else
					return 0.0f;
			}
		}

		public VideoTexture CreateRandomVideo()
		{
			return (VideoTexture) CreateRandom( mVideos );

        }

        public VideoTexture CreateWeightedVideo()
		{
			return (VideoTexture) CreateAccordingToWeights( mVideos );
		}

        #endregion

        #region live handling
        
        public float TotalLiveWeight
		{
			get
			{
				if (mLiveDevices.Count > 0 )
					return mLiveDevices[mLiveDevices.Count - 1].AccumulatedWeight;
				else
					return 0.0f;
			}
		}

		public ADynamicTexture CreateRandomLive()
		{
			return (ADynamicTexture) CreateRandom( mLiveDevices );

		}

		public ADynamicTexture CreateWeightedLive()
		{
			return (ADynamicTexture) CreateAccordingToWeights( mLiveDevices );
		}
        #endregion 
		
		/// <summary>
		/// Uniform pick: Random.Next(n) returns an index from 0 to n-1, so each item is equally
		/// likely whatever its weight or error code. An empty list throws MediaException, and a
		/// single item is returned without using the generator.
		/// </summary>
		private ADrawable CreateRandom( List<DrawableInfo> iSource )
		{	
			if( iSource.Count == 0 )
			{
				throw new MediaException("No media item of the specified type is available", AvException.NO_AVAILABLE_OBJECT);
			}
			else if( iSource.Count == 1 )
			{
				return iSource[0].CreateInstance();
			}
			else
			{
				return iSource[mRand.Next( iSource.Count) ].CreateInstance();
			}
		}

		/// <summary>
		/// Weighted pick over the running totals. Example: weights 2, 0, 3 give totals 2, 2, 5; a
		/// draw of 1.5 picks the first item, while a draw of 2.0 skips the first two (2 is not
		/// greater than 2) and picks the third. Zero-weight items, whose totals do not rise, are
		/// never chosen here.
		/// </summary>
		private ADrawable CreateAccordingToWeights( List<DrawableInfo> iSource )
		{
			if( iSource.Count == 0 )
			{
				throw new MediaException("No media item of the specified type is available",AvException.NO_AVAILABLE_OBJECT);
			}
			else if( iSource.Count == 1 )
			{
				return iSource[0].CreateInstance();
			}
			else
			{
				float total = iSource[iSource.Count - 1].AccumulatedWeight;

				// A total of zero or less means no item has usable weight, so each item gets an
				// even chance instead.
				if( total <= 0.0f )
					return CreateRandom( iSource );

				// NextDouble is in [0, 1), so the draw lies in [0, total) and is compared strictly
				// against each running total.
				float rand = ((float )mRand.NextDouble()) * total;

				for( int i = 0; i < iSource.Count; i++ )
				{
					if( iSource[i].AccumulatedWeight > rand )
						return iSource[i].CreateInstance();
				}

				// Reached only if no running total exceeds the draw; a uniform pick is made then.
				return CreateRandom( iSource );
			}
		}

		/// <summary>
		/// For Deleted, first removes the node from whichever list holds it, then recomputes the
		/// totals of the list that still contains the node, then raises NodeEvent. Images are
		/// looked up in foreground, logo, background order, and only the first list that holds them
		/// is touched.
		/// </summary>
		public void NotifyEvent( DrawableInfo iNode, eNodeEvent iType )
		{
			if( iType == eNodeEvent.Deleted )
			{
				ImageInfo img = iNode as ImageInfo;
				if( img != null )
				{
					if( mForegroundImages.Contains( img ) )
					{
						mForegroundImages.Remove( img );
						// Recomputed here because, once the image is removed, the lookup further
						// down no longer finds its list.
						SetAccumulatedWeights( mForegroundImages );
					}
					else if( mLogos.Contains( img ) )
					{
						mLogos.Remove( img );
						SetAccumulatedWeights( mLogos );
					}
					else if( mBackgroundImages.Contains( img ) )
					{
						mBackgroundImages.Remove( img );
						SetAccumulatedWeights( mBackgroundImages );
					}
				}

                // Videos and live devices are only removed here; the type checks below rebuild
                // their lists' totals.
                VideoInfo vnfo = iNode as VideoInfo;
                if (vnfo != null)
                    mVideos.Remove(vnfo);

                LiveInfo lnfo = iNode as LiveInfo;
                if (lnfo != null)
                    mLiveDevices.Remove(lnfo);

            }

			ImageInfo ii = iNode as ImageInfo;
			if( ii != null )
			{
				if( mForegroundImages.Contains( ii ) )
					SetAccumulatedWeights( mForegroundImages );
				else if( mLogos.Contains( ii ) )
					SetAccumulatedWeights( mLogos );
				else if( mBackgroundImages.Contains( ii ) )
					SetAccumulatedWeights( mBackgroundImages );
			}

            VideoInfo vi = iNode as VideoInfo;
            if (vi != null)
                SetAccumulatedWeights(mVideos);

            LiveInfo li = iNode as LiveInfo;
            if (li != null) 
                SetAccumulatedWeights(mLiveDevices);

            
            // Raised after lists and totals are updated, so handlers see the final state; with no
            // subscribers nothing is raised.
            if (NodeEvent != null)
            {
                NodeEvent(this, iNode, iType);

            }

        }

		/// <summary>
		/// Items with a nonzero ErrorCode add nothing but still receive the current total. Example:
		/// weights 1, 4, 2 with the middle item in error give 1, 1, 3, so the middle item's range
		/// is empty and the last item holds the total 3.
		/// </summary>
		private void SetAccumulatedWeights( List<DrawableInfo> iList )
		{
			float total = 0.0f;

			for( int i = 0; i < iList.Count; i++ )
			{
				if (iList[i].ErrorCode == 0) total += iList[i].Weight;
				iList[i].AccumulatedWeight = total;
			}
		}

		#region Serialization
		/// <summary>
		/// The extra types let XmlSerializer handle the ImageInfo, LiveInfo and VideoInfo objects
		/// stored in the DrawableInfo lists; FileMode.Create overwrites an existing file.
		/// </summary>
		public void Serialize( string iFileName )
		{
			using( FileStream fs = new FileStream( iFileName, FileMode.Create ) )
			{
				XmlSerializer xs = new XmlSerializer( typeof( MediaManager), 
	                new Type[] { typeof(ImageInfo), typeof(LiveInfo), typeof(VideoInfo) } );

				xs.Serialize( fs, this );

				fs.Close();
			}
		}

		/// <summary>
		/// Loads into a temporary instance and copies its lists into the shared one, so code
		/// already holding the singleton keeps working; no NodeEvent is raised for the loaded
		/// items.
		/// </summary>
		public static void DeSerialize( string iFile )
		{
			using( StreamReader reader = new StreamReader( iFile ) )
			{

				XmlSerializer xs = new XmlSerializer(typeof(MediaManager),
                    new Type[] { typeof(ImageInfo), typeof(LiveInfo), typeof(VideoInfo) });

				MediaManager mm = (MediaManager) xs.Deserialize( reader );

				mSingleton.BackgroundImages = mm.BackgroundImages;
				mSingleton.ForegroundImages = mm.ForegroundImages;
				mSingleton.Logos = mm.Logos;
				mSingleton.Videos = mm.Videos;
				mSingleton.LiveDevices = mm.LiveDevices;

				// Needed because the lists come from the temporary instance: each item is
				// re-parented to the shared one and its list's totals are rebuilt.
				mSingleton.FixChildren();
			}
		}

		/// <summary>
		/// For each list, error codes are refreshed before the totals are summed, because
		/// SetAccumulatedWeights skips items in error. Each typed foreach casts every element, so a
		/// list holding another item type throws InvalidCastException.
		/// </summary>
		private void FixChildren()
		{
			foreach( ImageInfo ii in mBackgroundImages )
			{
				ii.SetParent( this );
				ii.UpdateErrorCode();
			}

			this.SetAccumulatedWeights( mBackgroundImages );

			foreach( ImageInfo ii in mForegroundImages )
			{
				ii.SetParent( this );
				ii.UpdateErrorCode();
			}

			this.SetAccumulatedWeights( mForegroundImages );

			foreach( ImageInfo ii in mLogos )
			{
				ii.SetParent( this );
				ii.UpdateErrorCode();
			}

			this.SetAccumulatedWeights( mLogos );

			foreach( VideoInfo ii in mVideos )
			{
				ii.SetParent( this );
				ii.UpdateErrorCode();
			}

			this.SetAccumulatedWeights( mVideos );

			foreach( LiveInfo ii in mLiveDevices )
			{
				ii.SetParent( this );
				ii.UpdateErrorCode();
			}

			this.SetAccumulatedWeights( mLiveDevices );

		}
		#endregion
	}
}
