/*
 * Describes one stored artifact image: numeric id and GUID, raw bytes, file name and type, primary
 * image GUID, uploader and creation time.
 */
using System;
using FFImageLoading.Forms;

namespace evlabex._Models
{
    public class ECMImageModel
    {
        public int ArtifactImageId { get; set; }
        public Guid ArtifactImageGuid { get; set; }
        public byte[] FileData { get; set; }
		public string FileName { get; set; }
		public string FileType { get; set; }
		public Guid PrimaryArtifactImageGuid { get; set; }
		public string UserName { get; set; }
		public DateTime RecordCreatedDate { get; set; }
	}
}
