// Stand-in for the EmbedIO web server library (not served here): Web API controllers, routed by
// verb and path, with [QueryField] parameters bound by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using EmbedIO.Routing;

namespace EmbedIO.WebApi
{
    public abstract class WebApiController
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class QueryFieldAttribute : Attribute
    {
    }

    public class WebApiModule
    {
        private readonly string _baseRoute;
        private readonly List<Type> _controllers = new List<Type>();

        internal WebApiModule(string baseRoute)
        {
            _baseRoute = baseRoute.TrimEnd('/');
        }

        public WebApiModule RegisterController<TController>() where TController : WebApiController, new()
        {
            _controllers.Add(typeof(TController));
            return this;
        }

        internal async Task<bool> TryHandleAsync(HttpListenerRequest request)
        {
            foreach (var controller in _controllers)
            {
                foreach (var method in controller.GetMethods())
                {
                    var route = method.GetCustomAttribute<RouteAttribute>();
                    // The path must equal base route + route text exactly. Unlike EmbedIO, this
                    // stub matches no "{name}" route parameters.
                    if (route == null || _baseRoute + route.Route != request.Url.AbsolutePath ||
                        !route.Verb.ToString().Equals(request.HttpMethod, StringComparison.OrdinalIgnoreCase))
                        continue;

                    var arguments = method.GetParameters().Select(p => Bind(p, request)).ToArray();
                    if (method.Invoke(Activator.CreateInstance(controller), arguments) is Task task)
                        await task;
                    return true;
                }
            }

            return false;
        }

        private static object Bind(ParameterInfo parameter, HttpListenerRequest request)
        {
            var value = parameter.GetCustomAttribute<QueryFieldAttribute>() == null ? null : request.QueryString[parameter.Name];
            if (value != null)
                return Convert.ChangeType(value, parameter.ParameterType);
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }
    }
}
