/*
 * Declares disposable async lookups that fetch a center's concepts and phone-number entries by
 * center number, each wrapped in a ServiceResponse.
 */
using evlabex._Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace evlabex._API.APIServices
{
    public interface ILookupService : IDisposable
    {
        Task<ServiceResponse<List<SDPConcept>>> GetConceptsByCenter(string centerNumber);

        Task<ServiceResponse<List<SDPCenterPhoneNumber>>> GetCenterPhoneTypeByCenterNumber(string centerNumber);
    }
}
