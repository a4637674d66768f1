/*
 * Serves token requests from agent proxies at POST api/token. The action asks the state service
 * for an agent token. On either outcome it updates the proxy stats tracker and increments a
 * Prometheus counter labelled with the controller id read from value storage and the result. It
 * logs failures and passes a non-OK status code and error body back to the caller.
 */
using Syteto.AgentController.Business.Helpers;
using Syteto.AgentController.Business.Helpers.AgentControllerHealth;
using Syteto.AgentController.Business.Helpers.LogEvents.AgentController;
using Syteto.AgentController.Business.Services.StateService.Interfaces;
using Syteto.AgentController.Business.Services.Storage.Interfaces;
using Syteto.Common.DTO.Agent;
using Microsoft.AspNetCore.Mvc;
using Prometheus;
using Swashbuckle.AspNetCore.Annotations;
using ApiControllerLogEvents = Syteto.AgentController.Business.Helpers.LogEvents.AgentController.ApiController;

namespace Syteto.AgentController.Controllers
{
    [Route("api")]
    public class ApiController : ControllerBase
    {
        /// <summary>
        /// Static, so one counter is shared by every controller instance; each increment must
        /// supply two label values in order, the stored controller id and then "success" or
        /// "failure".
        /// </summary>
        public static readonly Counter MetricCounterTokenRequest = Metrics.CreateCounter(
            "selrara_proxy_token_requests_total", "Number of Agent Controller token requests received.",
            new[] { "AgentControllerId", "Result" });

        /// <summary>
        /// Precompiled Error-level log delegate whose arguments fill Endpoint then Message; the
        /// final exception argument is passed as null by the action.
        /// </summary>
        private static readonly Action<ILogger, string, string, Exception> LogError = LoggerMessage.Define<string, string>(
            LogLevel.Error, EventIdGenerator.Generate(ApiControllerLogEvents.Failure),
            "Failed to invoke {Endpoint}; {Message}"
        );

        private IStateService               _stateService;
        private ILogger<ApiController>      _logger;
        private IValueStorage               _storage;
        private IProxyStatsTracker              _proxyStatsTracker;

        public ApiController(IStateService stateService, ILogger<ApiController> logger, IValueStorage storage, IProxyStatsTracker proxyStatsTracker)
        {
            _stateService = stateService;
            _logger             = logger;
            _storage            = storage;
            _proxyStatsTracker  = proxyStatsTracker;
        }

        [HttpPost]
        [Route("token")]
        [SwaggerOperation(
            "AgentToken",
            Summary = "Obtain an access_token for the corresponding AgentProxy",
            Description = "Obtains a token for the corressponding AgentProxy. If AgentController is in Unregistered state, this endpoint returns ServiceUnavailable response."
        )]
        public async Task<IActionResult> GetTokenForAgent([FromHeader(Name = "X-Syteto-AgentProxy")] string agentProxy)
        {
            // A missing or empty proxy header returns 400 before the state service, tracker or
            // metric is touched, so such calls are not counted anywhere.
            if (String.IsNullOrEmpty(agentProxy))
            {
                return BadRequest();
            }
            var response = await _stateService.GetAgentToken();
            // Any status other than 200 is a failure, and its code and ErrorResult are returned
            // unchanged, so a 503 from the state service reaches the caller as 503.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
               _proxyStatsTracker.IncrementTokensRequested();
                ApiController.MetricCounterTokenRequest.WithLabels(_storage.GetSensitiveValue("agent_controller_id"), "failure").Inc();
                // ErrorResult may be null; the null-conditional then logs a null message instead
                // of throwing.
                LogError(_logger, "api/token", response.ErrorResult?.Message, null);
                return StatusCode((int)response.StatusCode, response.ErrorResult);
            }
            // Requested moves on both paths but served only here, so requested minus served equals
            // the failed token calls that passed header validation.
            _proxyStatsTracker.IncrementTokensRequested();
            _proxyStatsTracker.IncrementTokensServed();
           ApiController.MetricCounterTokenRequest.WithLabels(_storage.GetSensitiveValue("agent_controller_id"), "success").Inc();
            return new JsonResult(response.Result);
        }
    }
}
