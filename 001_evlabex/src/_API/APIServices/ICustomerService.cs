using evlabex._Logic;
using evlabex._Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evlabex._API.APIServices
{
    /// <summary>
    /// Customer locations with their driver comments, notes (artifacts) and note images.
    /// </summary>
    public interface ICustomerService : IDisposable
    {
        /// <summary>
        /// Any value may be null or empty, which leaves it out of the search.
        /// </summary>
        Task<ServiceResponse<List<SDPLocation>>> GetCustomersBySearch(string centerNumber, string concept, string billTo, string shipTo, string customerNumber, string storeNumber, string customerName, string city, string state, string zip);

        Task<ServiceResponse<SDPLocation>> GetCustomerByBillToShipTo(int centerNumber, int billTo, int shipTo);

        Task<ServiceResponse<List<SDPDriverComment>>> GetCustomerDriverCommentsByBillToShipTo(int billTo, int shipTo);

        Task<ServiceResponse<List<SDPArtifact>>> GetCustomerDriverArtifactsByBillToShipTo(int centerNumber, int billTo, int shipTo);

        Task<ServiceResponse<List<ECMArtifactImages>>> GetCustomerArtifactThumbnailsByBillToShipToArtifactType(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId);

        Task<ServiceResponse<bool>> UpdateCustomerArtifact(string driverArtifactId, SDPPutArtifact model);

        Task<ServiceResponse<bool>> UpdateCustomerAddress(SDPCustomerUpdateAddressModel model);
    }
}
