/*
 * Holds one comment on a customer: its text, who wrote it and when.
 */
using System;
namespace evlabex._Models
{
    public class SDPCustomerComment
    {
        public string Content { get; set; }
        public string Author { get; set; }
        public DateTime Date { get; set; }

        public SDPCustomerComment()
        {
        }
    }
}
