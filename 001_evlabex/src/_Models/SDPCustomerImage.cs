/*
 * Wraps the Uri of one customer photo.
 */
using System;
namespace evlabex._Models
{
    public class SDPCustomerImage
    {
        public Uri PhotoSource { get; set; }

        public SDPCustomerImage()
        {
        }
    }
}
