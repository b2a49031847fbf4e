/*
 * Points to one media file and its preview image path, tagged with its media type.
 */
using System;
using System.IO;
namespace evlabex._Models
{
    public class SDPMediaFile
    {
        public SDPMediaFile()
        {
        }

        public string PreviewPath { get; set; }
        public string Path { get; set; }
        public MediaFileType Type { get; set; }
    }
}
