/*
 * Reads center lookup data from the gateway: the concepts and the phone numbers of one center.
 * Both calls append the center number unescaped onto the URL template and return the
 * ServiceResponse from GetRequest as is.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._API.Authentication;
using evlabex._Models;

namespace evlabex._API.APIServices
{
    public class LookupService : BaseService, ILookupService
    {
        #region constructor

        public LookupService(HttpClient httpClient, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, tokenClient, retryClient, connectivity)
        {
        }

        public LookupService(HttpClient httpClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, connectivity)
        {
        }

        public LookupService()
            : base()
        {
        }

        #endregion

        public async Task<ServiceResponse<List<SDPConcept>>> GetConceptsByCenter(string centerNumber)
        {
            // No separator is added, so the template must end where the number goes. An empty
            // string requests the bare template.
            var url = UrlStringForCall("GetAllConceptsForCenter") + centerNumber;
            var result = await GetRequest<List<SDPConcept>>(url);

            return result;
        }

        public async Task<ServiceResponse<List<SDPCenterPhoneNumber>>> GetCenterPhoneTypeByCenterNumber(string centerNumber)
        {
            var url = UrlStringForCall("GetCenterPhoneTypes") + centerNumber;
            var result = await GetRequest<List<SDPCenterPhoneNumber>>(url);

            return result;
        }
    } //LookupService

} // namespace evlabex._API.APIServices
