/*
 * Center lookups: each method opens a LookupService, awaits one call keyed by the center number as
 * a string, and wraps the response with ResultForResponse and an error title and text for the
 * page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using evlabex._API.APIServices;
using evlabex._Models;

namespace evlabex._Logic
{
    public class LookupManager : BaseManager
    {
        #region public interface

        public async Task<LogicResult<List<SDPConcept>>> GetConceptsByCenterNumber(string centerNumber)
        {
            using (var service = new LookupService())
            {
                var response = await service.GetConceptsByCenter(centerNumber);
                return ResultForResponse(response, "Unable to Load Concepts", "There was a problem loading the concepts for this center. Please try again.");
            }
        }

        public async Task<LogicResult<List<SDPCenterPhoneNumber>>> GetCenterPhoneTypeByCenterNumber(string centerNumber)
        {
            using (var service = new LookupService())
            {
                // Each call uses its own LookupService instance, which is disposed only after this
                // awaited call returns.
                var response = await service.GetCenterPhoneTypeByCenterNumber(centerNumber);
                return ResultForResponse(response, "Unable to Load Phone Numbers", "There was a problem loading the phone numbers for this center. Please try again.");
            }
        }

        #endregion
    } //LookupManager

} // namespace evlabex._Logic
