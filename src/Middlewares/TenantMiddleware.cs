/*
 * Tags each request's log entries with the tenant id from IAgentControllerHelper. When no tenant
 * id is set, it answers with a 503 JSON error, except on a few exact paths. After the rest of the
 * pipeline runs, a 401 or 404 whose response has not started gets a JSON body. Any exception is
 * logged, with a TLS hint for OpenSSL failures, and becomes a 500 JSON error if the response can
 * still change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Syteto.AgentController.Business.Helpers;
using Syteto.AgentController.Business.Helpers.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog.Context;
using TenantMiddlewareLogEvent = Syteto.AgentController.Business.Helpers.LogEvents.AgentController.TenantMiddleware;

namespace Syteto.AgentController.Middlewares
{
    public class TenantMiddleware
    {
        private readonly IAgentControllerHelper _agentControllerHelper;
        private readonly ILogger<TenantMiddleware> _logger;
        private readonly RequestDelegate _next;
        /// <summary>
        /// Each entry must equal the whole request path, not just a prefix, so a path such as
        /// /api/agents still gets the 503 when no tenant id is set.
        /// </summary>
        private static readonly List<string> _excludedPaths =
                new List<string>
                {
                    "/api",
                    "/Account/Tenant",
                    "/signin-oidc",
                    "/signout-callback-oidc"
                };

        public TenantMiddleware(
            IAgentControllerHelper agentControllerHelper,
            ILogger<TenantMiddleware> logger,
            RequestDelegate next)
        {
            _agentControllerHelper = agentControllerHelper;
            _logger = logger;
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            // Declared before the try so the catch block can still tag its log entry, with an
            // empty id if GetTenantId itself threw.
            var tenantId = string.Empty;

            try
            {
                tenantId = _agentControllerHelper.GetTenantId();

                // Setup tenant logging
                using (LogContext.PushProperty("TenantId", tenantId))
                {
                    if (string.IsNullOrEmpty(tenantId))
                    {
                        if (!_excludedPaths.Any(x => context.Request.Path.Equals(x)))
                        {
                            // Returns without calling _next, so the request goes no further down
                            // the pipeline.
                            await GenerateErrorOutput(context, StatusCodes.Status503ServiceUnavailable, "Not Available.");
                            return;
                        }
                    }

                    await _next(context);

                    // Status and body can only be replaced while the headers are unsent. For
                    // example, a 404 set with no body written becomes a JSON body with Message
                    // "Content Not Found.", but a 404 already streaming a body is left alone.
                    if (!context.Response.HasStarted)
                    {
                        switch (context.Response.StatusCode)
                        {
                            case StatusCodes.Status401Unauthorized:
                                await GenerateErrorOutput(context, StatusCodes.Status401Unauthorized, "Not Authorized.");
                                break;
                            case StatusCodes.Status404NotFound:
                                await GenerateErrorOutput(context, StatusCodes.Status404NotFound, "Content Not Found.");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The scope pushed inside the try is already disposed when the catch runs, so the
                // tenant id is pushed again for this entry.
                using (LogContext.PushProperty("TenantId", tenantId))
                {
                    LogInvokeFailed(_logger, ex);
                }

                // Matched by full type name, so these interop exception types need no reference;
                // such failures get a TLS hint on top of the general error entry.
                if (ex.GetType().FullName == "Interop+OpenSsl+SslException" || ex.GetType().FullName == "Interop+Crypto+OpenSslCryptographicException")

                {
                    LogSSLException(_logger, ex);
                }

                if (!context.Response.HasStarted)
                {
                    await GenerateErrorOutput(context, StatusCodes.Status500InternalServerError, "Exception thrown.");
                }
            }
        }

        /// <summary>
        /// Content type and status are set before writing because both go out with the headers on
        /// the first write. Default serializer options keep the property casing, so status 503
        /// gives {"StatusCode":503,"Message":"Not Available."}. The write is cancelled if the
        /// client aborts.
        /// </summary>
        private static async Task GenerateErrorOutput(HttpContext context, int statusCode, string message)
        {
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = statusCode;

            await context.Response.WriteAsync(JsonSerializer.Serialize(new { StatusCode = statusCode, Message = message }), context.RequestAborted);
        }

        // Message Constants for Logging
        private static readonly Action<ILogger, Exception> LogInvokeFailed = LoggerMessage.Define(
            LogLevel.Error,
            EventIdGenerator.Generate(TenantMiddlewareLogEvent.InvokeFailed),
            "Failed to Invoke TenantMiddleware due to exception: ");
        private static readonly Action<ILogger, Exception> LogSSLException = LoggerMessage.Define(
            LogLevel.Error,
            EventIdGenerator.Generate(TenantMiddlewareLogEvent.SSLExceptionOccurred),
            "Please check the TLS configuration for the Agent Controller and Agent Proxy. The following exception occurred:");

    }
}
