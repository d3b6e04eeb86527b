using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace km_balance_c.Handler
{
    public class CorsHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Headers.Contains("Origin") && IsCorsAllowed(request.Headers.GetValues("Origin").FirstOrDefault()))
            {
                return base.SendAsync(request, cancellationToken).ContinueWith(task =>
                {
                    var response = task.Result;
                    response.Headers.Add("Access-Control-Allow-Origin", "*");
                    response.Headers.Add("Access-Control-Allow-Methods", "*");
                    response.Headers.Add("Access-Control-Allow-Headers", "*");
                    response.Headers.Add("Access-Control-Max-Age", "3600");
                    return response;
                });
            }
            else
            {
                return base.SendAsync(request, cancellationToken);
            }
        }

        private bool IsCorsAllowed(string origin)
        {
            //return true是支持跨域
            return true;
        }
    }
}
