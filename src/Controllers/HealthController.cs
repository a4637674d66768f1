/*
 * Declares a controller routed at the site root that has no actions, so it handles no requests
 * itself.
 */
using Syteto.AgentController.Business.Helpers.LogEvents.AgentController;
using Syteto.AgentController.Business.Services.StateService.Interfaces;
using Microsoft.AspNetCore.Mvc;
using IHealthCheckService = Microsoft.Extensions.Diagnostics.HealthChecks.HealthCheckService;

namespace Syteto.AgentController.Controllers
{
    [Route("/")]
    public class HealthController : ControllerBase
    {
    }
}
