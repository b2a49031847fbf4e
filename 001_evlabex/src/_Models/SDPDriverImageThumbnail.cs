/*
 * Pairs driver image data with a CachedImage thumbnail and gives a hand-written, non-generic
 * enumerator over an array of them. ImageThumbs copies the incoming array and hands it to
 * ThumbsEnum, which walks it by index starting at -1. ECMImageScroll holds a GUID string, an index
 * and a selected flag.
 */
using System;
using FFImageLoading.Forms;
namespace evlabex._Models
{
	public class SDPDriverImageThumbnail : ECMImageModel
	{
		public CachedImage Thumb { get; set; }
		public int DriverArtifactTypeId { get; set; }
	}

	public class ImageThumbs : System.Collections.IEnumerable
	{
		private SDPDriverImageThumbnail[] _thumbs;
		/// <summary>
		/// The new array means later changes to the caller's slots are not seen, while the
		/// thumbnail objects themselves are shared.
		/// </summary>
		public ImageThumbs(SDPDriverImageThumbnail[] pArray)
		{
			_thumbs = new SDPDriverImageThumbnail[pArray.Length];

			for (int i = 0; i < pArray.Length; i++)
			{
				_thumbs[i] = pArray[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)GetEnumerator();
		}
		public ThumbsEnum GetEnumerator()
		{
			return new ThumbsEnum(_thumbs);
		}
	}

	public class ThumbsEnum : System.Collections.IEnumerator
	{
		public SDPDriverImageThumbnail[] _thumbs;

		int position = -1;
		public ThumbsEnum(SDPDriverImageThumbnail[] list)
		{
			_thumbs = list;
		}

		public bool MoveNext()
		{
			position++;
			return (position < _thumbs.Length);
		}

		public void Reset()
		{
			position = -1;
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}

		/// <summary>
		/// Reading before the first MoveNext or after it returned false indexes -1 or Length, and
		/// that IndexOutOfRangeException becomes InvalidOperationException.
		/// </summary>
		public SDPDriverImageThumbnail Current
		{
			get
			{
				try
				{
					return _thumbs[position];
				}
				catch (IndexOutOfRangeException)
				{
					throw new InvalidOperationException();
				}
			}
		}
	}


	public class ECMImageScroll
	{

		public ECMImageScroll()
		{
		}

		public string ArtifactGUID { get; set; }
		public int Index { get; set; }
		public bool Selected { get; set; }

	}
}
