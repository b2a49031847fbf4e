/*
 * Enumerates file categories, with None as zero and Unknown as the last value, 11.
 */
namespace evlabex._Models
{
    public enum FileType
    {
        None = 0,
        Image = 1,
        Video = 2,
        Word = 3,
        Excel = 4,
        PowerPoint = 5,
        Text = 6,
        PDF = 7,
        Zip = 8,
        Folder = 9,
        Web = 10,
        Unknown = 11
    }
}
