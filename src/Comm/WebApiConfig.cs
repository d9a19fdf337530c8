/*
 * Registers attribute routes first, then a fallback api/{controller}/{action} route with no
 * defaults, so both segments must be present.
 */
using System.Web.Http;

namespace ZenviTo.Comm
{
    /// <summary>
    /// Web API 路由：屬性路由，其餘為 api/{controller}/{action}
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{action}");
        }
    }
}
