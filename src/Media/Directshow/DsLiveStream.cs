/*
 * Builds a capture graph for one live video device. The device's source filter feeds the inherited
 * sample grabber, which ends in a null renderer, so frames reach only BufferCB and nothing is
 * displayed. The constructor stores the device before building the graph so that Description can
 * name it in the failure message. With FakePause on, pausing leaves the graph running and drops
 * incoming frames, so the last grabbed frame stays in the buffer.
 */
using System;
using DirectShowLib;
using System.Runtime.InteropServices;

namespace PrisaZo.Media.Directshow
{
    class DsLiveStream : ADsStream
    {
        private DirectShowLib.DsDevice mLiveDevice;
        private IFilterGraph2 mGraphBuilder;

        internal DsLiveStream(DsDevice iLiveSource)
        {
            mLiveDevice = iLiveSource;
            SetupGraph(mLiveDevice);
        }

        public bool mFakePause = true;
        public bool FakePause
        {
            get { return mFakePause; }
            set { mFakePause = value; }
        }

        public override string Description
        {
            get { return mLiveDevice.Name; }
        }

        // ------------------------------------------------------------

        public override void Dispose()
        {
            // The base stops the graph first. Then the graph object behind all four inherited
            // interfaces is released, and finally the device.
            base.Dispose();

            if (this.mGraphBuilder != null)
            {
                Marshal.ReleaseComObject(this.mGraphBuilder); this.mGraphBuilder = null;
            }
            if (this.mLiveDevice != null)
            {
                mLiveDevice.Dispose();
            }
        }

        public override void Pause()
        {
            if (mFakePause) playbackState = PlaybackState.Paused;
            else base.Pause();
        }

        /// <summary>
        /// Frames go to the base copy unless fake pause is on and the state is Paused. For example,
        /// with FakePause true and the state Paused, this returns 0 without copying and FrameIndex
        /// stays put.
        /// </summary>
        public override int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            if (mFakePause) 
            {
                if (playbackState != PlaybackState.Paused) 
                    return base.BufferCB(SampleTime, pBuffer, BufferLen);
                return 0;
            }
            return base.BufferCB(SampleTime, pBuffer, BufferLen);
        }

        // ------------------------------------------------------------
        
        protected void SetupGraph(DsDevice dev)
        {
            try
            {
                mGraphBuilder = (IFilterGraph2)new FilterGraph();
                
                int hr = 0;

                ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                hr = captureGraphBuilder.SetFiltergraph(mGraphBuilder);
                DsError.ThrowExceptionForHR(hr);

                IBaseFilter capFilter = null;
                hr = mGraphBuilder.AddSourceFilterForMoniker(dev.Mon, null, "Video Input Filter", out capFilter);
                DsError.ThrowExceptionForHR(hr);

                ISampleGrabber sampGrabber = (ISampleGrabber)new SampleGrabber();
                SetupGrabber(sampGrabber);
                
                // Add a sample grabber filter to the graph
                hr = mGraphBuilder.AddFilter((DirectShowLib.IBaseFilter)sampGrabber, "SampleGrabber");
                DsError.ThrowExceptionForHR(hr);

                IBaseFilter renderer = (IBaseFilter)new NullRenderer();
                hr = mGraphBuilder.AddFilter(renderer, "Null Renderer");
                DsError.ThrowExceptionForHR(hr);

                // Render the output pin
                hr = captureGraphBuilder.RenderStream(PinCategory.Capture, MediaType.Video, capFilter, (IBaseFilter)sampGrabber, renderer);
                DsError.ThrowExceptionForHR(hr);

                // RenderStream has now connected the capture pin through the grabber to the null
                // renderer, which SetSize needs.
                SetSize(sampGrabber);

                // Each `as` cast yields null for an interface the graph does not expose.
                mediaControl = mGraphBuilder as IMediaControl;
                mediaEventEx = mGraphBuilder as IMediaEventEx;

                // It is ok to fail. See ISampleGrabber::SetCallback
                mediaSeeking = mGraphBuilder as IMediaSeeking;
                mediaPosition = mGraphBuilder as IMediaPosition;

                // The graph holds its own references to the filters added to it, so these local
                // references can go.
                Marshal.ReleaseComObject(captureGraphBuilder);
                Marshal.ReleaseComObject(renderer);
                Marshal.ReleaseComObject(sampGrabber);
            }
            catch (Exception)
            {
                // Any failure, including COM errors raised by the HRESULT checks, becomes this
                // exception; the original exception is not kept.
                throw new MediaException("Failed to initialise live device : " + Description, AvException.UNRECOGNISED_FORMAT);
            }
        }
    }
}
