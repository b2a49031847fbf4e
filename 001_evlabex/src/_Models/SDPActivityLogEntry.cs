/*
 * Records one activity log line: who updated it, when, its comment, category and stop number.
 */
using System;
namespace evlabex._Models
{
	public class SDPActivityLogEntry
	{
		public string UpdatedBy { get; set; }
		public DateTime UpdatedTime { get; set; }
		public string Comment { get; set; }
		public string Category { get; set; }
		public int StopNumber { get; set; }
	}
}
