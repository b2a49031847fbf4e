using System;
using System.IO;
using static Android.Graphics.Bitmap;
using Android.Media;

namespace evlabex.Droid.Helpers
{
    /// <summary>
    /// Prepares camera photos for upload by shrinking, turning upright and re-encoding them as
    /// JPEG.
    /// </summary>
    public static class ImageHelpers
    {
        /// <summary>
        /// This will take in an image file, scale it down and rotate it upright before returning it as bytes, 
        /// to assist with taking down the size of the image
        /// </summary>
        /// <param name="path">full path and file name of the file to be compressed</param>
        /// <param name="scaleFactor">a number from 0 - 1, 1 being nothing, 0.1 being very small</param>
        /// <param name="quality">the jpg quality requet, number 1 - 100, 100 being the maximum.
        /// Should be 90 at the lowest, because anything less is too small.</param>
        /// <returns></returns>
        public static byte[] RotateImage(string path, float scaleFactor, int quality = 90)
        {
            byte[] imageAsBytes;

            //create the bitmap and change the size of it
            Android.Graphics.Bitmap originalImgage = Android.Graphics.BitmapFactory.DecodeFile(path);
            // Read from the file's EXIF data, because the decoded bitmap keeps the sensor's
            // orientation.
            int rotation = GetRotation(path);

            // Both sides use the same factor, so the aspect ratio is kept, e.g. 4000x3000 at 0.25
            // gives 1000x750.
            float perfectWidth = originalImgage.Width * scaleFactor;
            float perfectHeight = originalImgage.Height * scaleFactor;

            // The float sizes are truncated by the cast, so 0.3 of 1001 pixels gives 300. Scaling
            // before rotating means the rotation works on the smaller bitmap.
            Android.Graphics.Bitmap scaledImage = Android.Graphics.Bitmap.CreateScaledBitmap(originalImgage, (int)perfectWidth, (int)perfectHeight, true);
            // With no rotation the scaled bitmap is the result, so it is released once, at the
            // end.
            Android.Graphics.Bitmap rotatedImage = scaledImage;

            if (rotation != 0)
            {
                //create a matrix to rotate the image
                Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
                // Rotates clockwise by the EXIF angle; for 90 and 270 the width and height swap.
                matrix.PostRotate(rotation);
                // Filtering smooths the rotated pixels.
                rotatedImage = Android.Graphics.Bitmap.CreateBitmap(scaledImage, 0, 0, scaledImage.Width, scaledImage.Height, matrix, true);

                //dispose of the images we are not using right now
                scaledImage.Recycle();
                scaledImage.Dispose();
            }

            //read the image
            using (MemoryStream ms = new MemoryStream())
            {

                //quality is out of 100, but its just the jpeg compression number
                rotatedImage.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, quality, ms);

                //get the byte array
                imageAsBytes = ms.ToArray();
            }

            //dispose of the images we are done with
            originalImgage?.Dispose();
            rotatedImage?.Dispose();
            // Forces a collection so the wrappers of the released bitmaps are reclaimed before
            // another large photo is decoded.
            GC.Collect();

            //return the image as a byte array
            return imageAsBytes;
        }

        /// <summary>
        /// This will get a rotation on a image file, since sometimes it is off
        /// For example, a picture taken in portrait may be saved as a landscape file
        /// </summary>
        /// <param name="filePath">the absolute path to the file to determine the rotatin</param>
        /// <returns></returns>
        private static int GetRotation(string filePath)
        {
            //create a exit interface from the file path
            using (ExifInterface exif = new ExifInterface(filePath))
            {
                //get the current orientation attribute
                int orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

                // Maps EXIF orientation to clockwise degrees. A missing tag reads as Normal.
                // Mirrored orientations fall to the default and get no rotation.
                switch (orientation)
                {
                    case (int)Orientation.Rotate90:
                        return 90;



                    case (int)Orientation.Rotate180:
                        return 180;



                    case (int)Orientation.Rotate270:
                        return 270;



                    default:
                        return 0;

                }
            }
        }


    }


}
