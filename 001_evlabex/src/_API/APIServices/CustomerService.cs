/*
 * Customer location calls against the gateway. Each method gets a URL template by name from the
 * inherited UrlStringForCall and appends its values in the form that template expects. It then
 * hands the URL to GetRequest, PutRequest or PostRequest and returns that ServiceResponse
 * untouched. The class keeps no state of its own. The two constructors with arguments pass them
 * straight to BaseService, and the parameterless one leaves the HTTP clients and connectivity
 * check to the base.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using evlabex._API.Authentication;
using evlabex._Logic;
using evlabex._Models;

namespace evlabex._API.APIServices
{
    public class CustomerService : BaseService, ICustomerService
    {
        #region constructor

        public CustomerService(HttpClient httpClient, HttpClient tokenClient, HttpClient retryClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, tokenClient, retryClient, connectivity)
        {
        }

        public CustomerService(HttpClient httpClient, ICrossConnectivityWrapper connectivity)
            : base(httpClient, connectivity)
        {
        }

        public CustomerService()
            : base()
        {
        }

        #endregion

        public async Task<ServiceResponse<List<SDPLocation>>> GetCustomersBySearch(string centerNumber, string concept, string billTo, string shipTo, string customerNumber, string storeNumber, string customerName, string city, string state, string zip)
        {
            // The template must end in "?", since QueryStringBuilder adds none. Blank values drop
            // out and the rest are escaped: centerNumber "12" and customerName "A&B", with all
            // else null, give "centerNumber=12&customerName=A%26B". With every value blank, the
            // bare template is requested.
            var url = UrlStringForCall("LocationSearch");
            url = url + QueryStringBuilder.Join(
                ("centerNumber", centerNumber),
                ("concept", concept),
                ("billTo", billTo),
                ("shipTo", shipTo),
                ("customerNumber", customerNumber),
                ("storeNumber", storeNumber),
                ("customerName", customerName),
                ("city", city),
                ("state", state),
                ("zip", zip));
            var result = await GetRequest<List<SDPLocation>>(url);

            return result;
        }

        public async Task<ServiceResponse<SDPLocation>> GetCustomerByBillToShipTo(int centerNumber, int billTo, int shipTo)
        {
            // The three ints become path segments: center 5, bill-to 100 and ship-to 2 append
            // "5/100/2", so the template must end just before the center number.
            var url = UrlStringForCall("LocationDetails") + centerNumber + "/" + billTo + "/" + shipTo;
            var result = await GetRequest<SDPLocation>(url);

            return result;
        }

        public async Task<ServiceResponse<List<SDPDriverComment>>> GetCustomerDriverCommentsByBillToShipTo(int billTo, int shipTo)
        {
            // Here the "?" is added in code, so this template must hold no query of its own.
            var url = UrlStringForCall("GetRouteStopDriverComments") + "?billTo=" + billTo + "&shipTo=" + shipTo;
            var result = await GetRequest<List<SDPDriverComment>>(url);

            return result;
        }

        /// <summary>
        /// The template already ends in "?centerNumber=", so the center comes first.
        /// </summary>
        public async Task<ServiceResponse<List<SDPArtifact>>> GetCustomerDriverArtifactsByBillToShipTo(int centerNumber, int billTo, int shipTo)
        {
            var url = UrlStringForCall("DriverArtifacts") + centerNumber + "&billTo=" + billTo + "&shipTo=" + shipTo;
            var result = await GetRequest<List<SDPArtifact>>(url);

            return result;
        }

        public async Task<ServiceResponse<List<ECMArtifactImages>>> GetCustomerArtifactThumbnailsByBillToShipToArtifactType(int billTo, int shipTo, DriverArtifactTypes driverArtifactTypeId)
        {
            // Nothing is put before "billTo=", so the template must already end in "?" or "&". The
            // artifact type travels as its numeric value.
            var url = UrlStringForCall("GetDriverImageThumbArtifacts") + "billTo=" + billTo + "&shipTo=" + shipTo + "&driverArtifactTypeId=" + (int)driverArtifactTypeId;
            var result = await GetRequest<List<ECMArtifactImages>>(url);

            return result;
        }

        /// <summary>
        /// The artifact id alone names the record; the model carries the new note.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateCustomerArtifact(string driverArtifactId, SDPPutArtifact model)
        {
            // The string id is handed to UrlStringForCall rather than appended, so where it lands
            // in the URL is up to that template.
            var url = UrlStringForCall("UpdateDriverArtifacts", driverArtifactId);
            var result = await PutRequest<SDPPutArtifact, bool>(url, model);

            return result;
        }

        public async Task<ServiceResponse<bool>> UpdateCustomerAddress(SDPCustomerUpdateAddressModel model)
        {
            var url = UrlStringForCall("UpdateCustomerAddress");
            // A false Model counts as a failure in BaseManager.ResultForResponse even when Error
            // is null.
            var result = await PostRequest<SDPCustomerUpdateAddressModel, bool>(url, model);

            return result;
        }
    } //CustomerService

} // namespace evlabex._API.APIServices
