/*
 * Immutable holder of a file's bytes, its name and a multipart form field name, all fixed by the
 * constructor.
 */
namespace evlabex._CustomViewElements
{
    public class SDPFileBytesItem
    {
        public string Name { get; }

        /// <summary>
        ///  For multipart form
        /// </summary>
        public string FieldName { get; }
        public byte[] Bytes { get; }
     
        /// <summary>
        /// Arguments come in the order field name, bytes, file name, which differs from the
        /// property order above.
        /// </summary>
        public SDPFileBytesItem(string fieldName, byte[] bytes, string name)
        {
            this.Name = name;
            this.Bytes = bytes;
            this.FieldName = fieldName;
        }
    }
}
