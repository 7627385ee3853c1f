/*
 * Wraps a DirectShow filter graph whose sample grabber delivers RGB24 video frames, and uploads
 * the latest frame to OpenGL. A subclass builds the graph: it calls SetupGrabber before the
 * grabber is connected and SetSize after, then fills the four protected graph interfaces, and most
 * playback methods skip any that are null. Frames arrive through BufferCB, which copies each one
 * into a shared buffer under a lock. glCopyToTexture uploads that buffer under the same lock.
 * Callers must poll HandleGraphEvents to act on end-of-stream and device loss.
 */
using System;
using DirectShowLib;
using System.Runtime.InteropServices;
using Tao.OpenGl;

namespace PrisaZo.Media.Directshow
{
    abstract class ADsStream : ISampleGrabberCB, IDisposable
    {
        public enum PlaybackState { Stopped, Paused, Running };
        /// <summary>
        /// Volatile because the live subclass reads it inside the grabber callback as well as from
        /// the playback calls. It starts at Stopped, the enum's zero value.
        /// </summary>
        protected volatile PlaybackState playbackState = 0;

        public event EventHandler Completed;

        protected int mWidth, mHeight;

        protected float mDuration;
        public float Duration
        {
            get { return mDuration; }
        }
       
        // Loop ie. go back to the beginning when streams ends or, alternatively, stay at the end waiting for new stream
        protected bool mLooping = true;
        public bool IsLooping
        {
            get { return mLooping; }
            set { mLooping = value; }
        }

        // Increments each time the frame is updated
        private int mFrameCounter = 0;
        public int FrameIndex
        {
            get { return mFrameCounter; }
        }

        /// <summary>
        /// Allocated on the first callback with that frame's length and reused for every later
        /// frame. It stays null until the first frame arrives.
        /// </summary>
        private byte[] mFrameData;

        public int Width
        {
            get { return mWidth; }
        }

        public int Height
        {
            get { return mHeight; }
        }

        public abstract string Description
        {
            get;
        }

        // ------------------------------------------------------------

        internal ADsStream()
        {
        }

        // ------------------------------------------------------------

        public virtual void Dispose()
        {
            // The interfaces are only dropped here, and only the control interface is stopped.
            // DsLiveStream releases the graph object behind them after calling this.
            if (this.mediaSeeking != null)
            {
                mediaSeeking = null;
            }
            if (this.mediaEventEx != null)
            {
                mediaEventEx = null; ;
            }
            if (this.mediaPosition != null)
            {
                mediaPosition = null;
            }
            if (this.mediaControl != null)
            {
                this.mediaControl.Stop();
                this.mediaControl = null;
            }
        }

        protected void SetupGrabber(ISampleGrabber sampGrabber)
        {
            // RGB24 fixes the buffer layout at 3 bytes per pixel, which glCopyToTexture uploads as
            // BGR. The type must be set before the grabber is connected. Callback mode 1 makes the
            // grabber call BufferCB rather than SampleCB.
            AMMediaType media = new AMMediaType();
            int hr = 0;

            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            DsUtils.FreeAMMediaType(media);
            media = null;

            // Configure the samplegrabber callback
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        protected void SetSize(ISampleGrabber sampGrabber)
        {
            // ---- Get the Function dimensions
            int hr = 0;
            // Reads the type the grabber actually negotiated, so this works only once the graph is
            // connected. On an unconnected grabber, GetConnectedMediaType fails and the HRESULT
            // check throws.
            AMMediaType media = new AMMediaType();
            hr = sampGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);

            if ((media.formatType != FormatType.VideoInfo) ||
                (media.formatPtr == IntPtr.Zero))
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }

            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)
                                               Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));

            // These sizes drive every upload. A 640×480 RGB24 frame, for example, is 640*480*3 =
            // 921600 bytes.
            mWidth = videoInfoHeader.BmiHeader.Width;
            mHeight = videoInfoHeader.BmiHeader.Height;

            DsUtils.FreeAMMediaType(media);
            media = null;
        }

        // ------------------------------------------------------------

        public void HandleGraphEvents()
        {
            // If there's no event object, just ignore it
            if (mediaEventEx != null)
            {
                // Read events
                int hr = 0;
                EventCode ev;
                int lParam1, lParam2;

                // A zero timeout makes GetEvent return at once, so each call drains whatever is
                // queued without blocking. The loop ends on the first non-zero HRESULT.
                while (mediaEventEx.GetEvent(out ev, out lParam1, out lParam2, 0) == 0)
                {
                    switch (ev)
                    {
                        case EventCode.Complete:
                            if (Completed != null)
                            {
                                Completed(this, EventArgs.Empty);
                            }

                            // Loop?
                            if (mLooping)
                            {
                                // Completed handlers run before the rewind. The seek goes to
                                // absolute 0 and leaves the stop position alone. If the seek fails
                                // (negative HRESULT), Stop rewinds through IMediaPosition and
                                // Start runs the graph again.
                                DsLong position = new DsLong(0);
                                hr = mediaSeeking.SetPositions(position, AMSeekingSeekingFlags.AbsolutePositioning, null, AMSeekingSeekingFlags.NoPositioning);
                                if (hr < 0)
                                {
                                    this.Stop();
                                    this.Start();
                                }
                            }
                            break;
                        
                        case EventCode.DeviceLost:
                            // The event's parameters are freed before the throw ends this loop.
                            mediaEventEx.FreeEventParams(ev, lParam1, lParam2);
                            throw new DeviceLostException("Device lost!");
                    }

                    // A failing free throws and ends the drain, leaving any later events still
                    // queued.
                    hr = mediaEventEx.FreeEventParams(ev, lParam1, lParam2);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        // ------------------------------------------------------------
        
        public virtual int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // Save the data
            if (mFrameData == null)
            {
                mFrameData = new byte[BufferLen];
            }

            // BufferCB runs on DirectShow's streaming thread. Sharing this lock with
            // glCopyToTexture keeps an upload from seeing a half-copied frame. Returning 0 lets
            // streaming continue.
            lock (this)
            {
                Marshal.Copy(pBuffer, mFrameData, 0, BufferLen);
                mFrameCounter++;                
            }

            return 0;
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        // ------------------------------------------------------------

        public void Start()
        {
            // Running is entered only from Stopped or Paused, and only when a control interface
            // exists. A failed Run throws before the state changes.
            if (playbackState == PlaybackState.Stopped || playbackState == PlaybackState.Paused)
            {
                if (this.mediaControl != null)
                {
                    int hr = this.mediaControl.Run();
                    DsError.ThrowExceptionForHR(hr);
                    playbackState = PlaybackState.Running;                    
                }
            }
        }

        public virtual void Pause()
        {
            if (playbackState == PlaybackState.Running)
            {
                if (this.mediaControl != null)
                {
                    mediaControl.Pause();
                    playbackState = PlaybackState.Paused;                    
                }
            }
        }

        public void Stop()
        {
            if (playbackState == PlaybackState.Running || playbackState == PlaybackState.Paused)
            {
                if (this.mediaControl != null)
                {
                    int hr = this.mediaControl.Stop();
                    DsError.ThrowExceptionForHR(hr);
                    playbackState = PlaybackState.Stopped;                    
                }
                // This rewind is what makes a later Start play from the beginning, and the looping
                // fallback in HandleGraphEvents relies on it.
                if (this.mediaPosition != null)
                {
                    int hr = this.mediaPosition.put_CurrentPosition(0);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        // ------------------------------------------------------------

        public void SetPlaybackSpeed(float iSpeed)
        {
            if (mediaSeeking != null)
            {
                // The rate multiplies normal speed, so 2.0 plays twice as fast. A rejected rate
                // does not throw: its error text goes to the console, and on success a text is
                // printed too.
                int hr = mediaSeeking.SetRate(iSpeed);
                System.Console.WriteLine(DsError.GetErrorText(hr));
            }

        }

        public float GetPlaybackSpeed()
        {
            double rate = 0;
            mediaSeeking.GetRate(out rate);
            return (float)rate;
        }

        // ------------------------------------------------------------

        public PlaybackState State
        {
            get { return playbackState; }
        }

        // ------------------------------------------------------------

        public void SetPosition(float iTime)
        {
            // Positions are in seconds, as IMediaPosition uses. Without that interface the request
            // is ignored.
            if (this.mediaPosition != null)
                this.mediaPosition.put_CurrentPosition(iTime);
        }

        public float GetPosition()
        {
            double pos = 0;           
            mediaPosition.get_CurrentPosition(out pos);
            return (float)pos;
        }

        // ------------------------------------------------------------
        
        public void glCopyToTexture()
        {
            lock (this)
            {
                // Uploads into whatever 2D texture is currently bound, at mip level 0, so a GL
                // context must be current with the target bound. BGR source data stored as RGBA
                // gives every texel an alpha of 1.
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Width, Height, 0, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, mFrameData);
            }
        }

        // ------------------------------------------------------------

        protected DirectShowLib.IMediaControl mediaControl;
        protected DirectShowLib.IMediaEventEx mediaEventEx;
        protected DirectShowLib.IMediaSeeking mediaSeeking;
        protected DirectShowLib.IMediaPosition mediaPosition;
    }
}
