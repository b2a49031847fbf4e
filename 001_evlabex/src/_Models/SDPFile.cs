/*
 * Describes an entry in a file listing, either a folder or a file, and maps it to an icon glyph.
 * GetFileType classifies the entry from Extension once and caches the result in the FileType
 * field. IconForExtension reads that classification to pick a glyph. FileFromCenter turns a center
 * into a folder entry, and GetFilePathForCenter looks up the share path for a center number.
 */
using System.IO;
using System;
using Xamarin.Forms;
using evlabex._Helpers;
using Newtonsoft.Json;

namespace evlabex._Models
{
    public class SDPFile
    {

        public SDPFile()
        {

        }

        /// <summary>
        /// Cached result of GetFileType, excluded from JSON. Once it holds anything other than
        /// FileType.None it is returned as is, so changing Extension afterwards does not change the
        /// classification.
        /// </summary>
        [JsonIgnore]
        FileType FileType;
        public string FileName { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        public DateTime LastUpdatedDate { get; set; }

        public FileType GetFileType() 
        {
            // Classification runs only while the cache is None. A blank extension takes priority
            // and is reported as Folder before any extension list is checked.
            if (FileType == FileType.None) {    
                if(IsFolder()) {
                    FileType = FileType.Folder;
                    return FileType;
                }
                
                // Extensions are compared with string.Equals, which is ordinal and case-sensitive,
                // and each must include the leading dot. For example, ".PDF" or "pdf" falls
                // through to Unknown.
                if (Extension.Equals(".xls") || Extension.Equals(".xlsx") || Extension.Equals(".xlsm") || Extension.Equals(".xltx") || Extension.Equals(".xltm")) {
                    FileType = FileType.Excel;
                }
                else if (Extension.Equals(".doc") || Extension.Equals(".docx") || Extension.Equals(".wps") || Extension.Equals(".wks") || Extension.Equals(".wpd")) {
                    FileType = FileType.Word;
                }
                else if (Extension.Equals(".rtf") || Extension.Equals(".txt")) {
                    FileType = FileType.Text;
                }
                else if (Extension.Equals(".pdf")) {
                    FileType = FileType.PDF;
                }
                else if (Extension.Equals(".zip")) {
                    FileType = FileType.Zip;
                }
                else if (Extension.Equals(".png") || Extension.Equals(".tif") || Extension.Equals(".jpg") || Extension.Equals(".jpeg") || Extension.Equals(".gif")) {
                    FileType = FileType.Image;
                }
                else if (Extension.Equals(".wmv") || Extension.Equals(".avi") || Extension.Equals(".mp4") || Extension.Equals(".flv") || Extension.Equals(".mov") || Extension.Equals(".mkv")) {
                    FileType = FileType.Video;
                }
                else if (Extension.Equals(".ppt") || Extension.Equals(".pptx")) {
                    FileType = FileType.PowerPoint;
                }
                else if (Extension.Equals(".url")) {
                    FileType = FileType.Web;
                }
                else {
                    // Any unlisted extension, such as ".csv", ends as Unknown, which
                    // IconForExtension sends to its default glyph.
                    FileType = FileType.Unknown;
                }
            }
            return FileType;
        }

        public string IconForExtension() {
            // Text and PDF share one glyph. Unknown reaches the default branch and gets the same
            // glyph as None.
            switch(GetFileType()) {
            case FileType.None: return "\uF15B";
            case FileType.Image: return "\uF1C5";
            case FileType.Video: return "\uF1C8";
            case FileType.Word: return "\uF1C2";
            case FileType.Excel: return "\uF1C3";
            case FileType.PowerPoint: return "\uF1C4";
            case FileType.Text: return "\uF15C";
            case FileType.PDF: return "\uF15C";
            case FileType.Zip: return "\uF1C6";
            case FileType.Folder: return "\uF07B";
            case FileType.Web: return "\uF0C1"; //shortcut, website internet icon
            default: return "\uF15B";
            }
        }

        /// <summary>
        /// A null or blank Extension counts as a folder.
        /// </summary>
        public bool IsFolder() {
            return (Extension.IsStringWhitespaceOrEmpty() || Extension.Equals(""));
        }

        /// <summary>
        /// The empty Extension makes the result count as a folder through IsFolder. Its date is the
        /// moment of the call.
        /// </summary>
        public static SDPFile FileFromCenter(SDPCenter center) {
            return new SDPFile() { 
                FileName = center.CenterName,
                Path = "",
                Extension = "",
                LastUpdatedDate = DateTime.Now,
            };
        }

        /// <summary>
        /// Matches the center number as exact text, so "08" or " 8" does not match "8". Any center
        /// not listed returns an empty string.
        /// </summary>
        public static string GetFilePathForCenter(string CenterNumber) {
           
            switch(CenterNumber) {
            case "22": return "//fileserver.example//DriverWebSite//086";
            case "23": return "//fileserver.example//DriverWebSite//063";
            case "24": return "//fileserver.example//DriverWebSite//088";
            case "25": return "//fileserver.example//DriverWebSite//089";
            case "27": return "//fileserver.example//DriverWebSite//080";
            case "31": return "//fileserver.example//DriverWebSite//081";
            case "36": return "//fileserver.example//DriverWebSite//090";
            case "8":  return "//fileserver.example//DriverWebSite//183";
            case "2":  return "//fileserver.example//DriverWebSite//070";
            case "3":  return "//fileserver.example//DriverWebSite//069";
            case "7":  return "//fileserver.example//DriverWebSite//082";
            case "38": return "//fileserver.example//DriverWebSite//193";
            case "9":  return "//fileserver.example//DriverWebSite//223";
            case "39": return "//fileserver.example//DriverWebSite//270";
            case "44": return "//fileserver.example//DriverWebSite//348";
            default : return "";
            }
        }
    }
}
