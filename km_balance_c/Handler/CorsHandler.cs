/*
 * Checks the Origin header before a request reaches the controllers. A request without Origin
 * passes through unchanged. A request from an allowed origin passes through and gets CORS headers
 * on its response. Any other origin gets 403 Forbidden, and the inner handler never runs.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using km_balance_c.Common;

namespace km_balance_c.Handler
{
    public class CorsHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only the first Origin value is checked.
            if (request.Headers.Contains("Origin") && IsCorsAllowed(request.Headers.GetValues("Origin").FirstOrDefault()))
            {
                return base.SendAsync(request, cancellationToken).ContinueWith(task =>
                {
                    var response = task.Result;
                    // The caller's own origin is echoed back rather than a wildcard, and the
                    // headers are added in a continuation after the inner pipeline has produced
                    // the response.
                    response.Headers.Add("Access-Control-Allow-Origin", request.Headers.GetValues("Origin").FirstOrDefault());
                    response.Headers.Add("Access-Control-Allow-Methods", "*");
                    response.Headers.Add("Access-Control-Allow-Headers", "*");
                    response.Headers.Add("Access-Control-Max-Age", "3600");
                    return response;
                });
            }
            else if (request.Headers.Contains("Origin"))
            {
                //其他网页的跨域请求拒绝
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Forbidden) { RequestMessage = request });
            }
            else
            {
                return base.SendAsync(request, cancellationToken);
            }
        }

        private bool IsCorsAllowed(string origin)
        {
            //只支持本服务自己的地址跨域
            return string.Equals(origin, "http://localhost:" + Km_BalanceParm.ApiPort, StringComparison.OrdinalIgnoreCase)
                || string.Equals(origin, "http://" + CommonHelper.GetLocalIP() + ":" + Km_BalanceParm.ApiPort, StringComparison.OrdinalIgnoreCase);
        }
    }
}
