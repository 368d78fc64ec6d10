/*
 * Holds the display aspect ratio text, pixel width and height, and scan type of a video stream,
 * read-only after construction. The JSON constructor reads the keys aspect, width, height and
 * scanType, and ToJson writes the same four, so the two round-trip.
 */
using MelreLio.JsonLib;

namespace MelreLio.MediaInformation
{
    public class VideoTrack
    {
        public string Aspect { get; }

        public int Width { get; }

        public int Height { get; }

        public string ScanType { get; }

        public VideoTrack(string aspect, int width, int height, string scanType)
        {
            Aspect = aspect;
            Width = width;
            Height = height;
            ScanType = scanType;
        }

        public VideoTrack(JsonObject jo)
        {
            Aspect = jo.GetString("aspect");
            Width = jo.GetInt("width");
            Height = jo.GetInt("height");
            ScanType = jo.GetString("scanType");
        }

        public JsonObject ToJson()
        {
            JsonObject jo = new JsonObject();
            jo.AddString("aspect", Aspect);
            jo.AddInteger("width", Width);
            jo.AddInteger("height", Height);
            jo.AddString("scanType", ScanType);
            return jo;
        }
    }
}
