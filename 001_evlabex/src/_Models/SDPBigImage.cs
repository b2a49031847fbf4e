/*
 * Wraps a single FFImageLoading CachedImage for the large image view.
 */
using FFImageLoading.Forms;
namespace evlabex._Models
{
	public class SDPBigImage
	{

		public CachedImage BigImage {
			get;
			set;
		}
	}
}
