/*
 * Distinguishes image and video media, with Image as the default zero value.
 */
namespace evlabex._Models
{
    public enum MediaFileType
    {
        Image = 0,
        Video = 1
    }
}
