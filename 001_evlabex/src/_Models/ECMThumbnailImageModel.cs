/*
 * Extends ECMImageModel with a string id for the primary image.
 */
namespace evlabex._Models
{
	public class ECMThumbnailImageModel : ECMImageModel
	{
		public string PrimaryImageId { get; set; }
	}
}
