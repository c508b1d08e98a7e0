/*
 * Turns on attribute routing and adds two message handlers, which Web API runs in the order added:
 * ApiHandler, then ZumoAuthHandler.
 */
using System.Web.Http;
using LansaLix.Handlers;

namespace LansaLix
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.MessageHandlers.Add(new ApiHandler());
            config.MessageHandlers.Add(new ZumoAuthHandler());
        }
    }
}
