/*
 * Stand-in for DirectShowLib, the DirectShow binding no package registry serves. DirectShow is a
 * Windows host; this stand-in hands the media work on to ffmpeg. It holds only the members the
 * editor calls, written from those calls: the COM interfaces, classes and values below, and the
 * managed objects behind them (Graph.cs, Devices.cs). The editor's code casts the objects to these
 * interfaces and releases them with Marshal.ReleaseComObject, so they are real COM objects: `new`
 * of a class below goes through CoCreateInstance, which the ole32 stand-in (stubs/ole32) hands to
 * ComFactory.
 */
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("ba4fd98e-49c2-482c-8be0-a5aeb16dd91e");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("dc8791a1-af6b-4643-8909-08b1e10c1ac0");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("d2281927-6d77-4474-bab6-276429bd6ed3");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("6b638291-755a-44cd-b3f7-b2159cf3a54e");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("a3d151df-4043-4202-ac76-f480f85c72c7");
    }

    public static class TimeFormat
    {
        /// <summary>Times in units of 100 ns.</summary>
        public static readonly Guid MediaTime = new Guid("99cc4718-2512-46b5-9edd-aec802a9ab48");
    }

    public enum EventCode
    {
        Complete = 0x01,
        DeviceLost = 0x1f
    }

    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoPositioning = 0,
        AbsolutePositioning = 1
    }

    /// <summary>A Guid that may be left out (null).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsGuid
    {
        private Guid mGuid;

        public DsGuid(Guid iGuid) { mGuid = iGuid; }
        public static implicit operator DsGuid(Guid iGuid) { return new DsGuid(iGuid); }
        public Guid ToGuid() { return mGuid; }
    }

    /// <summary>A time that may be left out (null).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsLong
    {
        private long mValue;

        public DsLong(long iValue) { mValue = iValue; }
        public long ToInt64() { return mValue; }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    /// <summary>The format block of a VideoInfo media type.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader;
    }

    /// <summary>
    /// Passes an AMMediaType that the callee fills: Mono does not copy an [In, Out] class back to
    /// the caller of a COM method, so the filled structure is copied back when it is cleaned up.
    /// </summary>
    internal class AMMediaTypeMarshaler : ICustomMarshaler
    {
        private static readonly AMMediaTypeMarshaler sInstance = new AMMediaTypeMarshaler();
        private readonly System.Collections.Generic.Dictionary<IntPtr, AMMediaType> mPending = new System.Collections.Generic.Dictionary<IntPtr, AMMediaType>();

        public static ICustomMarshaler GetInstance(string iCookie)
        {
            return sInstance;
        }

        public IntPtr MarshalManagedToNative(object iObject)
        {
            if (iObject == null)
                return IntPtr.Zero;
            IntPtr lNative = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(AMMediaType)));
            Marshal.StructureToPtr(iObject, lNative, false);
            lock (mPending)
                mPending[lNative] = (AMMediaType)iObject;
            return lNative;
        }

        public object MarshalNativeToManaged(IntPtr iNative)
        {
            return iNative == IntPtr.Zero ? null : Marshal.PtrToStructure(iNative, typeof(AMMediaType));
        }

        public void CleanUpNativeData(IntPtr iNative)
        {
            AMMediaType lObject;
            lock (mPending)
            {
                if (mPending.TryGetValue(iNative, out lObject))
                    mPending.Remove(iNative);
            }
            if (lObject != null)
                Marshal.PtrToStructure(iNative, lObject);
            Marshal.FreeCoTaskMem(iNative);
        }

        public void CleanUpManagedData(object iObject)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }

    /// <summary>
    /// Passes a DsLong as a pointer to its value, or a null pointer for null.
    /// </summary>
    internal class DsLongMarshaler : ICustomMarshaler
    {
        private static readonly DsLongMarshaler sInstance = new DsLongMarshaler();

        public static ICustomMarshaler GetInstance(string iCookie)
        {
            return sInstance;
        }

        public IntPtr MarshalManagedToNative(object iObject)
        {
            if (iObject == null)
                return IntPtr.Zero;
            IntPtr lNative = Marshal.AllocCoTaskMem(sizeof(long));
            Marshal.WriteInt64(lNative, ((DsLong)iObject).ToInt64());
            return lNative;
        }

        public object MarshalNativeToManaged(IntPtr iNative)
        {
            return iNative == IntPtr.Zero ? null : new DsLong(Marshal.ReadInt64(iNative));
        }

        public void CleanUpNativeData(IntPtr iNative)
        {
            if (iNative != IntPtr.Zero)
                Marshal.FreeCoTaskMem(iNative);
        }

        public void CleanUpManagedData(object iObject)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType iType)
        {
            if (iType == null)
                return;
            if (iType.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(iType.formatPtr);
            iType.formatPtr = IntPtr.Zero;
            iType.formatSize = 0;
        }
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int iHr)
        {
            if (iHr < 0)
                throw new COMException(GetErrorText(iHr), iHr);
        }

        public static string GetErrorText(int iHr)
        {
            if (iHr >= 0)
                return "No error.";
            return "Error 0x" + iHr.ToString("X8") + ".";
        }
    }

    [ComImport, Guid("0844022d-cf62-4d1e-bd39-18d809e9724f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDeviceMoniker
    {
        [PreserveSig] int GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string oName);
    }

    [ComImport, Guid("5e9d9c00-e0a3-453a-8a68-1b94c5893f76"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int GetFilterName([MarshalAs(UnmanagedType.LPWStr)] out string oName);
    }

    [ComImport, Guid("ad648e83-0621-4687-a9aa-041398dd5447"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSample
    {
    }

    [ComImport, Guid("b1c34a5f-7fb7-4b55-84c4-4b3233aca264"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabberCB
    {
        [PreserveSig] int SampleCB(double SampleTime, IMediaSample pSample);
        [PreserveSig] int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    [ComImport, Guid("878aa3b5-ea47-4c86-95c6-c900f5d9a633"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISampleGrabber
    {
        [PreserveSig] int SetMediaType([In] AMMediaType pType);
        [PreserveSig] int GetConnectedMediaType([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMMediaTypeMarshaler))] AMMediaType pType);
        [PreserveSig] int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    [ComImport, Guid("383ff4b5-a96b-413c-83e6-a98a10d69037"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder
    {
        [PreserveSig] int AddFilter(IBaseFilter pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] int AddSourceFilter([MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName,
                                          [MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    [ComImport, Guid("8f69a8ea-ac3f-4188-8ce7-9165bbd763b7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph2 : IGraphBuilder
    {
        [PreserveSig] new int AddFilter(IBaseFilter pFilter, [MarshalAs(UnmanagedType.LPWStr)] string pName);
        [PreserveSig] new int AddSourceFilter([MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFileName,
                                              [MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, out IBaseFilter ppFilter);
        [PreserveSig] int AddSourceFilterForMoniker(IDeviceMoniker pMoniker, [MarshalAs(UnmanagedType.IUnknown)] object pCtx,
                                                    [MarshalAs(UnmanagedType.LPWStr)] string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    [ComImport, Guid("83ce1ae4-bb3c-4fe8-9284-46943b3a8627"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICaptureGraphBuilder2
    {
        [PreserveSig] int SetFiltergraph(IGraphBuilder pfg);
        [PreserveSig] int RenderStream([In] DsGuid PinCategory, [In] DsGuid MediaType, [MarshalAs(UnmanagedType.IUnknown)] object pSource,
                                       IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }

    [ComImport, Guid("d8594dfa-c8c4-4be9-8180-46368f60a3ce"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
    }

    [ComImport, Guid("cae538a5-14f1-482a-8f1b-c26f845af82d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventEx
    {
        /// <summary>0 while an event is waiting; it is taken out of the queue.</summary>
        [PreserveSig] int GetEvent(out EventCode lEventCode, out int lParam1, out int lParam2, int msTimeout);
        [PreserveSig] int FreeEventParams(EventCode lEvCode, int lParam1, int lParam2);
    }

    [ComImport, Guid("36831258-4a00-4f6d-9790-0b114fb43098"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig] int SetTimeFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid pFormat);
        [PreserveSig] int GetDuration(out long pDuration);
        [PreserveSig] int SetPositions([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(DsLongMarshaler))] DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags,
                                       [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(DsLongMarshaler))] DsLong pStop, AMSeekingSeekingFlags dwStopFlags);
        [PreserveSig] int SetRate(double dRate);
        [PreserveSig] int GetRate(out double pdRate);
    }

    [ComImport, Guid("702b938b-579a-4151-9921-8703668eba76"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaPosition
    {
        [PreserveSig] int put_CurrentPosition(double pllTime);
        [PreserveSig] int get_CurrentPosition(out double pllTime);
    }

    [ComImport, Guid("0c75ad2d-9d8d-42c4-9125-2c7351c1f5b2")]
    public class FilterGraph
    {
    }

    [ComImport, Guid("7cab2eea-c0a0-41f5-b7df-623e92e19ee5")]
    public class CaptureGraphBuilder2
    {
    }

    [ComImport, Guid("026c47c0-50de-4303-8768-3de23926f92a")]
    public class SampleGrabber
    {
    }

    [ComImport, Guid("e31d1312-ac7f-496d-9af1-d6ebff80d64b")]
    public class NullRenderer
    {
    }
}
