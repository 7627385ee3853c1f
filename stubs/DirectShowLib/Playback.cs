/*
 * Stand-in for DirectShowLib (see Interfaces.cs): the filter graph and its playback. ffmpeg
 * decodes the source; a thread of the graph reads its frames, paces them at the media's rate
 * times the playback rate, and hands them to the sample grabber. Seeking restarts ffmpeg at the
 * new position; the end of a file posts EventCode.Complete, the end of a device DeviceLost.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace DirectShowLib
{
    /// <summary>
    /// IMediaSeeking as the graph implements it: the positions arrive as pointers to their values,
    /// as DsLongMarshaler passes them.
    /// </summary>
    [ComImport, Guid("36831258-4a00-4f6d-9790-0b114fb43098"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMediaSeekingNative
    {
        [PreserveSig] int SetTimeFormat(IntPtr pFormat);
        [PreserveSig] int GetDuration(out long pDuration);
        [PreserveSig] int SetPositions(IntPtr pCurrent, AMSeekingSeekingFlags dwCurrentFlags, IntPtr pStop, AMSeekingSeekingFlags dwStopFlags);
        [PreserveSig] int SetRate(double dRate);
        [PreserveSig] int GetRate(out double pdRate);
    }

    [ComVisible(true)]
    internal class FilterGraphImpl : Filter, IFilterGraph2, IMediaControl, IMediaEventEx, IMediaSeekingNative, IMediaPosition
    {
        private const int E_ABORT = unchecked((int)0x80004004);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        private enum State { Stopped, Paused, Running }

        private readonly object mLock = new object();
        private readonly List<IBaseFilter> mFilters = new List<IBaseFilter>();
        private readonly Queue<EventCode> mEvents = new Queue<EventCode>();
        private SourceFilter mSource;
        private SampleGrabberImpl mGrabber;
        private State mState = State.Stopped;
        private double mRate = 1;
        private double mPosition;
        /// <summary>Set when ffmpeg must start again at mPosition.</summary>
        private bool mRestart = true;
        private bool mAtEnd;
        private Thread mThread;
        private Process mDecoder;

        public FilterGraphImpl() : base("FilterGraph") { }

        #region Building
        /// <summary>
        /// The name is ignored and duplicate names are not checked in this stub, whereas DirectShow
        /// records each filter under its name and changes a name that is already taken.
        /// </summary>
        public int AddFilter(IBaseFilter iFilter, string iName)
        {
            lock (mLock)
                mFilters.Add(iFilter);
            return 0;
        }

        /// <summary>
        /// The filter name is ignored in this stub; DirectShow gives the new source filter that
        /// name in the graph.
        /// </summary>
        public int AddSourceFilter(string iFileName, string iFilterName, out IBaseFilter oFilter)
        {
            return AddSource(iFileName, false, out oFilter);
        }

        public int AddSourceFilterForMoniker(IDeviceMoniker iMoniker, object iContext, string iFilterName, out IBaseFilter oFilter)
        {
            string lPath;
            if (iMoniker == null || iMoniker.GetDisplayName(out lPath) != 0)
            {
                oFilter = null;
                return E_INVALIDARG;
            }
            return AddSource(lPath, true, out oFilter);
        }

        private int AddSource(string iPath, bool iLive, out IBaseFilter oFilter)
        {
            oFilter = null;
            if (!iLive && !File.Exists(iPath))
                return unchecked((int)0x80070002); // file not found
            try
            {
                SourceFilter lSource = new SourceFilter(iPath, iLive);
                AddFilter(lSource, iPath);
                oFilter = lSource;
                return 0;
            }
            catch (Exception)
            {
                return unchecked((int)0x80040241); // VFW_E_CANNOT_RENDER
            }
        }

        internal int Connect(SourceFilter iSource, SampleGrabberImpl iGrabber)
        {
            lock (mLock)
            {
                mSource = iSource;
                mGrabber = iGrabber;
                iGrabber.Source = iSource;
            }
            return 0;
        }
        #endregion

        #region IMediaControl
        public int Run()
        {
            if (mSource == null)
                return unchecked((int)0x80040209);
            lock (mLock)
            {
                mState = State.Running;
                if (mThread == null)
                {
                    mThread = new Thread(PlayLoop) { IsBackground = true, Name = "Filter graph" };
                    mThread.Start();
                }
                Monitor.PulseAll(mLock);
            }
            return 0;
        }

        public int Pause()
        {
            lock (mLock)
            {
                mState = State.Paused;
                Monitor.PulseAll(mLock);
            }
            return 0;
        }

        /// <summary>Stops the decoding; the position stays where it was.</summary>
        public int Stop()
        {
            Thread lThread;
            lock (mLock)
            {
                mState = State.Stopped;
                lThread = mThread;
                mThread = null;
                mRestart = true;
                Monitor.PulseAll(mLock);
            }
            KillDecoder();
            if (lThread != null && lThread != Thread.CurrentThread)
                lThread.Join(5000);
            return 0;
        }
        #endregion

        #region IMediaEventEx
        public int GetEvent(out EventCode oCode, out int oParam1, out int oParam2, int iTimeout)
        {
            oParam1 = oParam2 = 0;
            lock (mEvents)
            {
                if (mEvents.Count == 0 && iTimeout != 0)
                    Monitor.Wait(mEvents, iTimeout < 0 ? Timeout.Infinite : iTimeout);
                if (mEvents.Count == 0)
                {
                    oCode = 0;
                    return E_ABORT;
                }
                oCode = mEvents.Dequeue();
                return 0;
            }
        }

        /// <summary>
        /// Does nothing in this stub, which is consistent because GetEvent here always returns both
        /// parameters as zero; in DirectShow this call releases memory that an event's parameters
        /// may hold.
        /// </summary>
        public int FreeEventParams(EventCode iCode, int iParam1, int iParam2)
        {
            return 0;
        }

        private void Post(EventCode iCode)
        {
            lock (mEvents)
            {
                mEvents.Enqueue(iCode);
                Monitor.PulseAll(mEvents);
            }
        }
        #endregion

        #region IMediaSeeking and IMediaPosition
        public int SetTimeFormat(IntPtr iFormat)
        {
            return iFormat != IntPtr.Zero && (Guid)Marshal.PtrToStructure(iFormat, typeof(Guid)) == TimeFormat.MediaTime ? 0 : E_NOTIMPL;
        }

        public int GetDuration(out long oDuration)
        {
            oDuration = mSource == null ? 0 : (long)(mSource.Duration * 10000000);
            return mSource == null ? unchecked((int)0x80040209) : 0;
        }

        /// <summary>
        /// Only an absolute current position is applied in this stub. The stop position and
        /// relative or other flag combinations are ignored yet still return success, whereas
        /// DirectShow honours a stop position and relative seeks.
        /// </summary>
        public int SetPositions(IntPtr iCurrent, AMSeekingSeekingFlags iCurrentFlags, IntPtr iStop, AMSeekingSeekingFlags iStopFlags)
        {
            if (iCurrent != IntPtr.Zero && (iCurrentFlags & AMSeekingSeekingFlags.AbsolutePositioning) != 0)
                return Seek(Marshal.ReadInt64(iCurrent) / 10000000.0);
            return 0;
        }

        public int SetRate(double iRate)
        {
            if (iRate <= 0)
                return E_INVALIDARG;
            lock (mLock)
            {
                mRate = iRate;
                Monitor.PulseAll(mLock);
            }
            return 0;
        }

        public int GetRate(out double oRate)
        {
            oRate = mRate;
            return 0;
        }

        public int put_CurrentPosition(double iSeconds)
        {
            return Seek(iSeconds);
        }

        public int get_CurrentPosition(out double oSeconds)
        {
            oSeconds = mPosition;
            return 0;
        }

        private int Seek(double iSeconds)
        {
            if (mSource == null || mSource.IsLive)
                return E_NOTIMPL;
            lock (mLock)
            {
                mPosition = Math.Max(0, Math.Min(iSeconds, mSource.Duration));
                mRestart = true;
                mAtEnd = false;
                Monitor.PulseAll(mLock);
            }
            KillDecoder();
            return 0;
        }
        #endregion

        #region Playing
        private void KillDecoder()
        {
            Process lDecoder;
            lock (mLock)
            {
                lDecoder = mDecoder;
                mDecoder = null;
            }
            if (lDecoder == null)
                return;
            try
            {
                if (!lDecoder.HasExited)
                    lDecoder.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            lDecoder.Dispose();
        }

        private Process StartDecoder(double iPosition)
        {
            string lSeek = mSource.IsLive ? "" : "-ss " + iPosition.ToString("0.###", CultureInfo.InvariantCulture) + " ";
            string lLoop = mSource.IsLive && mSource.Path.StartsWith("/dev/", StringComparison.Ordinal) ? "" : mSource.IsLive ? "-re -stream_loop -1 " : "";
            ProcessStartInfo lInfo = new ProcessStartInfo("ffmpeg",
                "-loglevel error -nostdin " + lLoop + lSeek + mSource.InputArguments +
                " -an -vf vflip -pix_fmt bgr24 -s " + mSource.Width + "x" + mSource.Height + " -f rawvideo -");
            lInfo.UseShellExecute = false;
            lInfo.RedirectStandardOutput = true;
            lInfo.RedirectStandardError = true;
            Process lProcess = Process.Start(lInfo);
            lProcess.ErrorDataReceived += delegate { };
            lProcess.BeginErrorReadLine();
            return lProcess;
        }

        /// <summary>Reads one whole frame; false at the end of the stream.</summary>
        private static bool ReadFrame(Stream iStream, byte[] iFrame)
        {
            int lRead = 0;
            while (lRead < iFrame.Length)
            {
                int lCount;
                try
                {
                    lCount = iStream.Read(iFrame, lRead, iFrame.Length - lRead);
                }
                catch (Exception)
                {
                    return false;
                }
                if (lCount <= 0)
                    return false;
                lRead += lCount;
            }
            return true;
        }

        private void PlayLoop()
        {
            int lRow = mSource.Width * 3;
            int lStride = (lRow + 3) & ~3;
            byte[] lFrame = new byte[lRow * mSource.Height];
            IntPtr lBuffer = Marshal.AllocHGlobal(lStride * mSource.Height);
            Stopwatch lClock = Stopwatch.StartNew();
            // The pacing reference: the media time that was due at a clock time.
            double lMediaStart = 0, lClockStart = 0, lRateAtStart = 0;
            Process lDecoder = null;
            try
            {
                while (true)
                {
                    double lPosition;
                    lock (mLock)
                    {
                        while (mThread == Thread.CurrentThread && (mState != State.Running || (mAtEnd && !mRestart)))
                        {
                            Monitor.Wait(mLock);
                            lRateAtStart = 0;
                        }
                        if (mThread != Thread.CurrentThread)
                            return;
                        if (mRestart)
                        {
                            mRestart = false;
                            lDecoder = null;
                            lRateAtStart = 0;
                        }
                        lPosition = mPosition;
                    }
                    if (lDecoder == null)
                    {
                        KillDecoder();
                        lDecoder = StartDecoder(lPosition);
                        lock (mLock)
                        {
                            if (mRestart || mThread != Thread.CurrentThread)
                            {
                                lDecoder.Kill();
                                lDecoder = null;
                                continue;
                            }
                            mDecoder = lDecoder;
                        }
                    }
                    if (!ReadFrame(lDecoder.StandardOutput.BaseStream, lFrame))
                    {
                        // The end of the media, unless the decoder was stopped for a seek; the
                        // graph then waits for a seek or a stop.
                        bool lEnded;
                        lock (mLock)
                        {
                            lEnded = !mRestart && mThread == Thread.CurrentThread && mDecoder == lDecoder;
                            if (lEnded)
                                mAtEnd = true;
                        }
                        if (lEnded)
                        {
                            KillDecoder();
                            Post(mSource.IsLive ? EventCode.DeviceLost : EventCode.Complete);
                        }
                        lDecoder = null;
                        continue;
                    }
                    if (!mSource.IsLive)
                    {
                        // A file plays at its own rate times the playback rate, counted from the
                        // first frame that arrives after a start, a seek, a pause or a new rate,
                        // so that the decoder's start-up does not count as playing time.
                        lock (mLock)
                        {
                            if (lRateAtStart != mRate)
                            {
                                lMediaStart = lPosition;
                                lClockStart = lClock.Elapsed.TotalSeconds;
                                lRateAtStart = mRate;
                            }
                        }
                        double lDue = lClockStart + (lPosition - lMediaStart) / lRateAtStart;
                        int lWait = (int)((lDue - lClock.Elapsed.TotalSeconds) * 1000);
                        if (lWait > 0)
                            Thread.Sleep(Math.Min(lWait, 1000));
                    }
                    for (int y = 0; y < mSource.Height; y++)
                        Marshal.Copy(lFrame, y * lRow, lBuffer + y * lStride, lRow);
                    mGrabber.Deliver(lPosition, lBuffer, lStride * mSource.Height);
                    lock (mLock)
                    {
                        if (!mRestart && mDecoder == lDecoder)
                            mPosition = mSource.IsLive ? lPosition + 1 / mSource.FrameRate : Math.Min(mSource.Duration, lPosition + 1 / mSource.FrameRate);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(lBuffer);
            }
        }
        #endregion
    }
}
