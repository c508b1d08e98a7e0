/*
 * A message handler that logs each request it handles. Before passing the request on, it records
 * the URL and the caller's IP. When the response comes back, it stamps the time and status code
 * and saves the record through a database context it creates itself.
 */
using System;
using Microsoft.Azure.Mobile.Server.Config;
using LansaLix.Models;
using System.Net.Http;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;

namespace LansaLix.Handlers
{
    public class ApiHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            IxdevikReceiptsContext db = new IxdevikReceiptsContext();
            APILogRecord record = GetRecordFromRequest(request);
            record.RequestIPAddress = GetRequestIp(request);

            // The continuation runs after the rest of the pipeline has produced a response; if the
            // inner handler fails, task.Result rethrows and no record is saved.
            return await base.SendAsync(request, cancellationToken).ContinueWith(task =>
            {
                var response = task.Result;
                // DateTime.Now is local server time, taken when the response is ready rather than
                // when the request arrived.
                record.RequestTime = DateTime.Now;
                record.ResponseStatusCode = (int)response.StatusCode;

                db.APILogRecords.Add(record);
                db.SaveChanges();
                return response;
            }, cancellationToken);
        }

        /// <summary>
        /// Tries three hosts in turn: classic ASP.NET through HttpContext, WCF self-hosting through
        /// the remote endpoint property, then OWIN. It returns null when none is present, so the
        /// logged IP can be null.
        /// </summary>
        private string GetRequestIp(HttpRequestMessage request)
        {
            const string HttpContext = "MS_HttpContext";
            const string RemoteEndpointMessage = "System.ServiceModel.Channels.RemoteEndpointMessageProperty";
            const string OwinContext = "MS_OwinContext";

            if (request.Properties.ContainsKey(HttpContext))
            {
                HttpContextWrapper ctx = (HttpContextWrapper)request.Properties[HttpContext];
                if (ctx != null)
                {
                    return ctx.Request.UserHostAddress;
                }
            }
            if (request.Properties.ContainsKey(RemoteEndpointMessage))
            {
                RemoteEndpointMessageProperty remoteEndpoint = (RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessage];
                if (remoteEndpoint != null)
                {
                    return remoteEndpoint.Address;
                }
            }
            if (request.Properties.ContainsKey(OwinContext))
            {
                Microsoft.Owin.OwinContext owinContext = (Microsoft.Owin.OwinContext)request.Properties[OwinContext];
                if (owinContext != null)
                {
                    return owinContext.Request.RemoteIpAddress;
                }
            }

            return null;
        }

        private APILogRecord GetRecordFromRequest(HttpRequestMessage request)
        {
            return new APILogRecord
            {
                RequestURL = request.RequestUri.ToString()
            };
        }
    }
}
