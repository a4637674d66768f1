/*
 * Answers GET api/v1/attested-document/kerberos for callers authenticated through the Negotiate
 * scheme and returns the Kerberos attestation data held by the state service. It counts every
 * request that reaches the action and, separately, every one that receives data. While no data is
 * available it replies 503.
 */
using Syteto.AgentController.Business.Helpers.AgentControllerHealth;
using Syteto.AgentController.Business.Helpers.LogEvents.AgentController;
using Syteto.AgentController.Business.Services.StateService.Interfaces;
using Syteto.Common.DTO.API;
using Syteto.Common.DTO.EdgeController.Attestation.Kerberos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Syteto.AgentController.Controllers
{
    [Route("api/v1/attested-document")]
    public class AttestationController : ControllerBase
    {
        private IStateService              _stateService;
        private IProxyStatsTracker             _proxyStatsTracker;

        public AttestationController(IStateService stateService, IProxyStatsTracker proxyStatsTracker)
        {
            _stateService = stateService;
            _proxyStatsTracker = proxyStatsTracker;
        }

        [Route("kerberos")]
        [HttpGet]
        [Authorize(AuthenticationSchemes = Microsoft.AspNetCore.Authentication.Negotiate.NegotiateDefaults.AuthenticationScheme)]
        public IActionResult GetKerberosAttestationInfo()
        {
            _proxyStatsTracker.IncrementKerberosRequested();
            KerberosAttestationDTO? attestationInfo = _stateService.GetKerberosAttestationInfo();
            // A null result means no attestation is available yet; the caller gets 503 with a
            // failure message, and only the requested counter has moved.
            if (attestationInfo == null)
            {
                return StatusCode(StatusCodes.Status503ServiceUnavailable, new GenericResponseDTO()
                {
                    Success = false,
                    Message = "Agent Controller is not ready to attest yet."
                });
            }
            _proxyStatsTracker.IncrementKerberosAttested();
            return Ok(attestationInfo);
        }
    }
}
