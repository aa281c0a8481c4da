/*
 * Calls the person-info web service through the WCF client in WebService1. Uri and Method come from
 * webapi.xml (<Uri>, <Method>); Execute sends one record to that operation at that address.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DaltaTix
{
    public static class WebService
    {
        public static string Uri;
        public static string Method = "sfz";

        /// <summary>
        /// Sends id, zjh, jsbh, xm and dz as arg0..arg4 to operation Method at Uri and returns the
        /// service's answer ("1" when it took the record), or the message of the error that stopped
        /// the call.
        /// </summary>
        public static string Execute(Dictionary<string, string> param)
        {
            WebService1.WebServiceClient client = null;
            try
            {
                client = new WebService1.WebServiceClient(new BasicHttpBinding(), new EndpointAddress(Uri));
                var operation = typeof(WebService1.WebService).GetMethod(Method);
                object request = Activator.CreateInstance(operation.GetParameters()[0].ParameterType,
                    param["id"], param["zjh"], param["jsbh"], param["xm"], param["dz"]);
                object response = operation.Invoke(client, new[] { request });
                return (string)response.GetType().GetField("return").GetValue(response);
            }
            catch (Exception ex)
            {
                return ex.GetBaseException().Message;
            }
            finally
            {
                client?.Abort();
            }
        }
    }
}
