/*
 * Carries the route, stop, route plan, user and primary image GUID that identify an image to
 * delete.
 */
using System;
namespace evlabex._Models
{
	public class ECMImageDeleteModel
	{
		public ECMImageDeleteModel()
		{
		}

		public string RouteNumber { get; set; }
		public int StopNumber { get; set; }
		public int RoutePlanId { get; set; }
		public Guid PrimaryArtifactImageGuid { get; set; }
		public string UserName { get; set; }
		public string CreatedBy { get; set; }
	}
}
