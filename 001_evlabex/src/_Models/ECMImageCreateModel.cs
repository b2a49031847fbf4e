/*
 * Holds the fields of one image upload and flattens them into a string-keyed dictionary.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;


namespace evlabex._Models
{
	public class ECMImageCreateModel
	{
		public byte[] FileData { get; set; }
		public int TalmemexCenterNo { get; set; }
		public int BillTo { get; set; }
		public int ShipTo { get; set; }
		public string RouteNumber { get; set; }
		public int StopNumber { get; set; }
		public int RoutePlanId { get; set; }
		public string FileName { get; set; }
		public byte DriverArtifactTypeId { get; set; }
		public string UserName { get; set; }
		public string CreatedBy { get; set; }


		/// <summary>
		/// Keys match the property names exactly and values go in as they are, so FileData stays a
		/// raw byte array, DriverArtifactTypeId a byte and null strings stay null.
		/// </summary>
		public Dictionary<string, object> JSONForModel()
		{
			return new Dictionary<string, object>()
			{
				{"FileData", FileData },
				{"TalmemexCenterNo", TalmemexCenterNo },
				{"BillTo", BillTo },
				{"ShipTo", ShipTo },
				{"RouteNumber", RouteNumber },
				{"StopNumber", StopNumber },
				{"RoutePlanId", RoutePlanId },
				{"FileName", FileName },
				{"DriverArtifactTypeId", DriverArtifactTypeId },
				{"UserName", UserName },
				{"CreatedBy", CreatedBy }
			};
		}
	}
}
