/*
 * Opens a video file through a DirectShow filter graph that sends its frames through a sample
 * grabber into a null renderer, so frames are captured rather than displayed. The constructor
 * picks the stream kind from the file extension, then SetupGraph builds and connects the graph,
 * sizes the grabber, and takes the control, event, seeking and position interfaces from the same
 * graph object for the base stream. The duration in seconds is read once at load. Dispose lets the
 * base stream clean up first and then releases the graph.
 */
using System;
using System.Runtime.InteropServices;

using DirectShowLib;


namespace PrisaZo.Media.Directshow
{
    class DsVideoStream : ADsStream
    {                
        /// <summary>
        /// Chosen only from the file extension and used to decide how the source is connected.
        /// </summary>
        enum VideoType : int { AVI, MPEG, WMV}
        private IGraphBuilder mBuilder;
        private String mFileName;
        private VideoType mType;

        internal DsVideoStream(String videoFile) : base()
        {                       
            mFileName = videoFile;                       
            // The match ignores case, so ".AVI" is accepted, while any other extension such as
            // ".mpg" throws before a graph is built.
            if (videoFile.EndsWith(".avi", true, System.Globalization.CultureInfo.CurrentUICulture))
                mType = VideoType.AVI;
            else if (videoFile.EndsWith(".mpeg", true, System.Globalization.CultureInfo.CurrentUICulture))
                mType = VideoType.MPEG;
            else if (videoFile.EndsWith(".wmv", true, System.Globalization.CultureInfo.CurrentUICulture))
                mType = VideoType.WMV;
            else
                throw new MediaException("Unsupported video type : " + new System.IO.FileInfo(videoFile).Name + 
                                      ". Valid file types are .avi, .mpeg and .wmv", AvException.UNRECOGNISED_FORMAT);
            SetupGraph(mFileName);                        
        }

        public override String Description
        {
            get
            {
                return this.mFileName;
            }
        }
             
        public override void Dispose()
        {
            // The base stream is disposed before the graph that its interfaces came from is
            // released.
            base.Dispose();
            if (mBuilder != null)
            {                              
                Marshal.ReleaseComObject(mBuilder);
                mBuilder = null;
            }            
        }

        private void SetupGraph(String videoFile)
        {                       
            // Every exception raised inside, DirectShow HRESULT failures included, is replaced by
            // a MediaException with FILE_NOT_FOUND.
            try
            {
                mBuilder = (IGraphBuilder)new FilterGraph();
                int hr;
                ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                // The capture graph builder only does the pin connection work; the filters
                // themselves live in mBuilder.
                hr = captureGraphBuilder.SetFiltergraph(mBuilder);
                DsError.ThrowExceptionForHR(hr);
                
                IBaseFilter sourceFilter = null;
                hr = mBuilder.AddSourceFilter(videoFile, videoFile, out sourceFilter);
                DsError.ThrowExceptionForHR(hr);

                ISampleGrabber sampGrabber = (ISampleGrabber)new SampleGrabber();
                // The grabber is configured before it is added to the graph and connected.
                SetupGrabber(sampGrabber);

                hr = mBuilder.AddFilter((IBaseFilter)sampGrabber, "SampleGrabber");
                DsError.ThrowExceptionForHR(hr);

                IBaseFilter nullrenderer = (IBaseFilter)new NullRenderer();                
                hr = mBuilder.AddFilter(nullrenderer, "Null Renderer");
                DsError.ThrowExceptionForHR(hr);
                
                switch (mType)
                {
                    case VideoType.AVI:
                        // For AVI and MPEG no media type is given, so the builder connects from
                        // whichever source output it finds suitable.
                        hr = captureGraphBuilder.RenderStream(null, null, sourceFilter, (IBaseFilter)sampGrabber, nullrenderer);
                        break;
                    case VideoType.MPEG:
                        hr = captureGraphBuilder.RenderStream(null, null, sourceFilter, (IBaseFilter)sampGrabber, nullrenderer);
                        break;
                    case VideoType.WMV:
                        // Passing the video media type restricts the connection to a video output
                        // of the source.
                        hr = captureGraphBuilder.RenderStream(null, MediaType.Video, sourceFilter, (IBaseFilter)sampGrabber, nullrenderer);
                        break;
                    default:
                        throw new MediaException("Unsupported video type : " + new System.IO.FileInfo(videoFile).Name +
                                              ". Valid file types are .avi, .mpeg and .wmv", AvException.UNRECOGNISED_FORMAT);
                }
                DsError.ThrowExceptionForHR(hr);                     
                
                // Runs only after RenderStream has connected the grabber.
                SetSize(sampGrabber);
                                       
                // All four interfaces are cast from the same FilterGraph object and stored in
                // inherited fields.
                mediaControl = mBuilder as IMediaControl;
                mediaEventEx = mBuilder as IMediaEventEx;
                mediaSeeking = mBuilder as IMediaSeeking;
                mediaPosition = mBuilder as IMediaPosition;
                mediaSeeking.SetTimeFormat(TimeFormat.MediaTime);
                long duration;
                hr = mediaSeeking.GetDuration(out duration);
                DsError.ThrowExceptionForHR(hr);
                // MediaTime counts 100-nanosecond units, so dividing by 10,000,000 gives seconds;
                // for example, 300,000,000 becomes 30.
                mDuration = duration / 10000000f;
                
                // The graph holds its own references to the filters it contains, so releasing
                // these local references leaves the graph working.
                Marshal.ReleaseComObject(captureGraphBuilder);
                Marshal.ReleaseComObject(nullrenderer);                              
                Marshal.ReleaseComObject(sampGrabber);                               
            }
            catch (Exception)
            {
                throw new MediaException("Failed to load video file : " + new System.IO.FileInfo(videoFile).Name + ". You may be missing some required video codecs.", AvException.FILE_NOT_FOUND);
            }
        }        
    }
}
