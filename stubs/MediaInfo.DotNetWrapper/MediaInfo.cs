// Stand-in for the MediaInfo.DotNetWrapper package, which NuGet does not serve here: only the
// members that MelreLio's MediaMetadata calls. The real work is done by Debian's libmediainfo0v5
// (libmediainfo.so.0), whose wchar_t strings are 4 bytes wide on Linux, so they pass as UTF-32.
using System;
using System.Runtime.InteropServices;
using System.Text;
using MediaInfo.DotNetWrapper.Enumerations;

namespace MediaInfo.DotNetWrapper.Enumerations
{
    public enum StreamKind { General, Video, Audio, Text, Other, Image, Menu }

    public enum InfoKind { Name, Text, Measure, Options, NameText, MeasureText, Info, HowTo }
}

namespace MediaInfo.DotNetWrapper
{
    public class MediaInfo : IDisposable
    {
        private const string Lib = "libmediainfo.so.0";

        [DllImport(Lib)] private static extern IntPtr MediaInfo_New();
        [DllImport(Lib)] private static extern void MediaInfo_Delete(IntPtr handle);
        [DllImport(Lib)] private static extern nuint MediaInfo_Open(IntPtr handle, IntPtr fileName);
        [DllImport(Lib)] private static extern void MediaInfo_Close(IntPtr handle);
        [DllImport(Lib)] private static extern IntPtr MediaInfo_Inform(IntPtr handle, nuint reserved);
        [DllImport(Lib)] private static extern IntPtr MediaInfo_Get(IntPtr handle, StreamKind streamKind, nuint streamNumber, IntPtr parameter, InfoKind infoKind, InfoKind searchKind);
        [DllImport(Lib)] private static extern nuint MediaInfo_Count_Get(IntPtr handle, StreamKind streamKind, nuint streamNumber);

        private IntPtr handle = MediaInfo_New();

        public int Open(string fileName)
        {
            return (int)WithString(fileName, s => MediaInfo_Open(handle, s));
        }

        public string Get(StreamKind streamKind, int streamNumber, string parameter, InfoKind infoKind, InfoKind searchKind)
        {
            return FromUtf32(WithString(parameter, s => MediaInfo_Get(handle, streamKind, (nuint)streamNumber, s, infoKind, searchKind)));
        }

        public string Inform()
        {
            return FromUtf32(MediaInfo_Inform(handle, 0));
        }

        public int CountGet(StreamKind streamKind)
        {
            return (int)MediaInfo_Count_Get(handle, streamKind, unchecked((nuint)(-1)));
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                MediaInfo_Close(handle);
                MediaInfo_Delete(handle);
                handle = IntPtr.Zero;
            }
        }

        private static T WithString<T>(string value, Func<IntPtr, T> call)
        {
            byte[] bytes = Encoding.UTF32.GetBytes(value + "\0");
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, p, bytes.Length);
                return call(p);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        private static string FromUtf32(IntPtr p)
        {
            if (p == IntPtr.Zero)
            {
                return "";
            }
            int length = 0;
            while (Marshal.ReadInt32(p, length * 4) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length * 4];
            Marshal.Copy(p, bytes, 0, bytes.Length);
            return Encoding.UTF32.GetString(bytes);
        }
    }
}
