namespace evlabex._CustomViewElements
{
    public class SDPFileUploadProgress
    {
        public long TotalBytesSent { get; }
        public long TotalLength { get; }
        /// <summary>
        /// Gives 0 when TotalLength is zero or negative, avoiding division by zero; 512 of 2048
        /// gives 25. Not clamped above 100.
        /// </summary>
        public double Percentage => this.TotalLength <= 0 ? 0 : 100d * ((double)this.TotalBytesSent / (double)this.TotalLength);
        /// <summary>
        /// Tag identifying what file / details this is in relation to
        /// </summary>
        /// <value>The tag.</value>
        public string Tag { get; }

        public SDPFileUploadProgress(long totalBytesSent, long totalLength, string tag)
        {
            this.TotalBytesSent = totalBytesSent;
            this.TotalLength = totalLength;
            this.Tag = tag;
        }
    }
}
