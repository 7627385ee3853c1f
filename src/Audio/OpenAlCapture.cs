/*
 * Captures mono 16-bit audio at 44100 Hz and keeps the last 20 segments of 1024 samples (20480
 * samples) in a ring. Each UpdateBuffer call drains the whole segments the device holds. Each
 * segment is copied over the oldest one in the ring, and its spectrum, peak and RMS volume go into
 * slots of three 20-entry ring arrays. The volume is then averaged over all 20 slots, and the
 * newest spectrum is passed to the BeatProcessor. The sample ring and the per-segment rings
 * advance together but keep separate indices, and the singleton opens the default capture device
 * on first access.
 */
using System;
using System.Runtime.InteropServices;
using Tao.OpenAl;

namespace PrisaZo.Audio
{
    public class OpenAlCapture
    {
        int mSegmentSize = 1024;
        int mNoSegments = 20;
        int mBufferLength;

        int mFreq = 44100;
        /// <summary>
        /// Device-side capture buffer in samples, half a second at 44100 Hz.
        /// </summary>
        int mOpenAlBufferSize = 22050;

        short[] mAudioData;
        float[][] mFfts;
        float[] mMaxFftValues;
        float[] mSegmentVolumes;

        /// <summary>
        /// Ring position of the oldest sample, which is also where the next segment is written.
        /// </summary>
        int mAudioDataStartIndex = 0;
        /// <summary>
        /// Slot of the newest segment in mFfts, mMaxFftValues and mSegmentVolumes.
        /// </summary>
        int mNewestSegmentIndex = 0;

        FftComp mFftComp;
        BeatProcessor mBeatComp;
        IntPtr mDevice;
        bool mStarted = false;

        static OpenAlCapture mSingleton;
        float mBufferVolume;
        /// <summary>
        /// One segment as it comes from the device, before it is copied into the ring.
        /// </summary>
        short[] mSegment;

        OpenAlCapture()
        {
            mSegmentVolumes = new float[mNoSegments];

            mBufferLength = mSegmentSize * mNoSegments;
            mFfts = new float[mNoSegments][];
            for (int i = 0; i < mFfts.Length; i++)
            {
                // Half the segment size, matching the envelope length BeatProcessor allocates from
                // the segment size.
                mFfts[i] = new float[mSegmentSize / 2];
            }
            mMaxFftValues = new float[mNoSegments];

            mSegment = new short[mSegmentSize];
            mFftComp = new FftComp(mSegmentSize);
            // The period between segments is 1024 / 44100, about 0.0232 s.
            mBeatComp = new BeatProcessor(mSegmentSize, (float)mSegmentSize / mFreq);
        }

        public static OpenAlCapture Singleton
        {
            get 
            {
                if (mSingleton == null)
                {
                    mSingleton = new OpenAlCapture();
                    // If the device fails to open, the instance is still returned and UpdateBuffer
                    // then reads nothing.
                    mSingleton.StartCapture(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER)); // Default device

                }
                return mSingleton;
            }
        }

        public int SamplesPerSegment
        {
            get { return mSegmentSize; }
        }

        public int AudioLatestUpdateIndex
        {
            // Logical index of the newest segment's first sample: 20480 - 1024 = 19456.
            get { return Length - mSegmentSize; }
        }

        public float BufferVolume
        {
            get { return mBufferVolume; }
        }

        public float[] SegmentVolumeCircularBuffer
        {
            get { return mSegmentVolumes; }
        }

        public short this[int iIndex]
        {
            // Index 0 is the oldest sample; indices wrap modulo the ring length.
            get { return mAudioData[(iIndex + mAudioDataStartIndex) % mBufferLength]; }
        }

        public int Length
        {
            get { return mBufferLength; }
        }

        public float[] Fft
        {
            get { return mFfts[mNewestSegmentIndex]; }
        }

        public float MaxFftValue
        {
            get { return mMaxFftValues[mNewestSegmentIndex]; }
        }

        float[][] FftCircularBuffer
        {
            get { return mFfts; }
        }

        public float[] MaxFftCircularBuffer
        {
            get { return mMaxFftValues; }
        }

        public BeatProcessor BeatProcessor
        {
            get { return mBeatComp; }
        }

        public int NewestSegmentIndex
        {
            get { return mNewestSegmentIndex; }
        }

        public void StartCapture(string iDeviceName)
        {
            if(mStarted)
                StopCapture();

            mDevice = Alc.alcCaptureOpenDevice(iDeviceName, mFreq, Al.AL_FORMAT_MONO16, mOpenAlBufferSize);
            // The ring is allocated, zero-filled, before the device check, so it exists even when
            // opening fails.
            mAudioData = new short[mSegmentSize * mNoSegments];

            if (mDevice == IntPtr.Zero)
            {
                Console.WriteLine("Failed to connect to device");
                return;
            }

            Alc.alcCaptureStart(mDevice);
            mStarted = true;
        }

        /// <summary>
        /// Takes every whole segment the capture device holds into the ring, in place of the oldest,
        /// so that this[0] stays the oldest sample and AudioLatestUpdateIndex the start of the
        /// newest segment. Each segment gets its FFT, its maximum and its volume, and is passed on
        /// to the beat processor, whose period is one segment. Without a device nothing is read.
        /// </summary>
        public void UpdateBuffer(int iFrameIndex)
        {
            if (!mStarted || mDevice == IntPtr.Zero)
                return;

            int lAvailable;
            Alc.alcGetIntegerv(mDevice, Alc.ALC_CAPTURE_SAMPLES, 1, out lAvailable);
            // Partial segments stay in the device buffer for a later call.
            int lSegments = lAvailable / mSegmentSize;
            if (lSegments <= 0)
                return;

            // Pinned so the native capture call can write straight into mSegment.
            GCHandle lPinned = GCHandle.Alloc(mSegment, GCHandleType.Pinned);
            try
            {
                for (int s = 0; s < lSegments; s++)
                {
                    Alc.alcCaptureSamples(mDevice, lPinned.AddrOfPinnedObject(), mSegmentSize);
                    Array.Copy(mSegment, 0, mAudioData, mAudioDataStartIndex, mSegmentSize);
                    mAudioDataStartIndex = (mAudioDataStartIndex + mSegmentSize) % mBufferLength;

                    mNewestSegmentIndex = (mNewestSegmentIndex + 1) % mNoSegments;
                    mMaxFftValues[mNewestSegmentIndex] = mFftComp.ComputeFft(mSegment, 0, mFfts[mNewestSegmentIndex]);
                    mSegmentVolumes[mNewestSegmentIndex] = SegmentVolume(mSegment);

                    float lTotal = 0;
                    // The average covers every slot, so until 20 segments have arrived the zero
                    // entries pull it down.
                    for (int i = 0; i < mNoSegments; i++)
                    {
                        lTotal += mSegmentVolumes[i];
                    }
                    mBufferVolume = lTotal / mNoSegments;

                    // Fft now returns the slot just filled; when several segments arrive in one
                    // call, each of them reaches the beat processor with the same iFrameIndex.
                    mBeatComp.ComputeBeatValue(Fft, mBufferVolume, iFrameIndex);
                }
            }
            finally
            {
                lPinned.Free();
            }
        }

        /// <summary>
        /// The RMS level of a segment in percent of full scale: a full-scale sine gives about 71,
        /// and under 5 counts as quiet.
        /// </summary>
        static float SegmentVolume(short[] iSamples)
        {
            double lSum = 0;
            for (int i = 0; i < iSamples.Length; i++)
            {
                lSum += (double)iSamples[i] * iSamples[i];
            }
            // For example, every sample at 3277 gives an RMS of 3277 and a result of about 10.
            return (float)(100.0 * Math.Sqrt(lSum / iSamples.Length) / 32768.0);
        }

        public void StopCapture()
        {
            // Does nothing when not started; afterwards UpdateBuffer returns early because
            // mStarted is false.
            if(mStarted)
            {
                Alc.alcCaptureStop(mDevice);
                Alc.alcCaptureCloseDevice(mDevice);
                mStarted = false;
            }
        }

        // Static Methods
        public static string getDefaultDevice()
        {
            // Writes the default capture device name to the console before returning it.
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));
            Console.WriteLine(Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER));

            return Alc.alcGetString(IntPtr.Zero, Alc.ALC_CAPTURE_DEFAULT_DEVICE_SPECIFIER);
        }

        public static string[] getAvailableDevices()
        {
            // Names of the capture devices that OpenAL reports.
            return Alc.alcGetStringv(IntPtr.Zero, Alc.ALC_CAPTURE_DEVICE_SPECIFIER);
        }
    }
}
