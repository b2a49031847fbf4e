/*
 * Customer-location operations for the pages. Each public method opens a new CustomerService,
 * awaits one API call with the caller's arguments unchanged, and turns the response into a
 * LogicResult through the inherited ResultForResponse, along with a user-facing error title and
 * text. No state is kept between calls, so the methods can be called in any order. Reads return a
 * typed LogicResult carrying a model, while the two updates return the plain LogicResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using evlabex._API.APIServices;
using evlabex._Models;

namespace evlabex._Logic
{
    public class CustomerManager : BaseManager
    {
        #region public interface

        /// <summary>
        /// Null or empty values are not searched on.
        /// </summary>
        public async Task<LogicResult<List<SDPLocation>>> GetCustomersBySearch(string centerNumber, string concept, string billTo, string shipTo, string customerNumber, string storeNumber, string customerName, string city, string state, string zip)
        {
            // The await sits inside the using, so the service is disposed only after the response
            // has arrived and been converted. Returning the task without awaiting it would dispose
            // the service while the request is still running.
            using (var service = new CustomerService())
            {
                // All ten filters pass through as strings in this fixed order, so a swapped
                // argument would search the wrong field without any compile error.
                var response = await service.GetCustomersBySearch(centerNumber, concept, billTo, shipTo, customerNumber, storeNumber, customerName, city, state, zip);
                return ResultForResponse(response, "Unable to Search Locations", "There was a problem searching for locations. Please try again.");
            }
        }

        /// <summary>
        /// Unlike the search, the location keys here are ints, so callers holding string values
        /// must parse them first.
        /// </summary>
        public async Task<LogicResult<SDPLocation>> GetCustomerByBillToShipTo(int centerNumber, int billTo, int shipTo)
        {
            using (var service = new CustomerService())
            {
                var response = await service.GetCustomerByBillToShipTo(centerNumber, billTo, shipTo);
                return ResultForResponse(response, "Unable to Load Location", "There was a problem loading this location. Please try again.");
            }
        }

        /// <summary>
        /// Driver comments are looked up by bill-to and ship-to only; no center number is sent,
        /// unlike the location and notes calls.
        /// </summary>
        public async Task<LogicResult<List<SDPDriverComment>>> GetCustomerDriverCommentsByBillToShipTo(int billTo, int shipTo)
        {
            using (var service = new CustomerService())
            {
                var response = await service.GetCustomerDriverCommentsByBillToShipTo(billTo, shipTo);
                return ResultForResponse(response, "Unable to Load Comments", "There was a problem loading the driver comments for this location. Please try again.");
            }
        }

        public async Task<LogicResult<List<SDPArtifact>>> GetCustomerDriverArtifactsByBillToShipTo(int centerNumber, int billTo, int shipTo)
        {
            using (var service = new CustomerService())
            {
                var response = await service.GetCustomerDriverArtifactsByBillToShipTo(centerNumber, billTo, shipTo);
                return ResultForResponse(response, "Unable to Load Notes", "There was a problem loading the notes for this location. Please try again.");
            }
        }

        /// <summary>
        /// The artifact type is sent along with the location keys, so each image kind is fetched
        /// with its own call.
        /// </summary>
        public async Task<LogicResult<List<ECMArtifactImages>>> GetCustomerArtifactThumbnailsByBillToShipToArtifactType(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId)
        {
            using (var service = new CustomerService())
            {
                var response = await service.GetCustomerArtifactThumbnailsByBillToShipToArtifactType(billTo, shipTo, driverArtifactTypeId);
                return ResultForResponse(response, "Unable to Load Images", "There was a problem loading the images for this location. Please try again.");
            }
        }

        /// <summary>
        /// Saves a note (PUT). Callers check StatusCode for OK.
        /// </summary>
        public async Task<LogicResult> UpdateCustomerArtifact(string driverArtifactId, SDPPutArtifact model)
        {
            using (var service = new CustomerService())
            {
                var response = await service.UpdateCustomerArtifact(driverArtifactId, model);
                return ResultForResponse(response, "Unable to Save Note", "There was a problem saving your note. Please try again.");
            }
        }

        public async Task<LogicResult> UpdateCustomerAddress(SDPCustomerUpdateAddressModel model)
        {
            using (var service = new CustomerService())
            {
                var response = await service.UpdateCustomerAddress(model);
                return ResultForResponse(response, "Unable to Update Location", "There was a problem sending the new location. Please try again.");
            }
        }

        #endregion
    } //CustomerManager

} // namespace evlabex._Logic
