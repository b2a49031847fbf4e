/*
 * FFImageLoading CachedImage that also carries an ECMImageScroll list and a DriverArtifactTypes
 * value, both settable by any caller.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using evlabex._Logic;
using evlabex._Models;

namespace evlabex._CustomViewElements
{
    public class SDPCachedImage : CachedImage
    {
        public List<ECMImageScroll> ImageScroll { get; set; }
        
        public DriverArtifactTypes ArtifactType { get; set; }
    }
}
