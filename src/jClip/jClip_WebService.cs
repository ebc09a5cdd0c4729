/*
 * Calls the update web service over SOAP. Each method passes its arguments to Invoke under its own
 * method name. Invoke uses that name to find the method's SoapDocumentMethod attribute for the
 * action and namespaces, so the two must match. Each method returns the first item of the reply.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace jClip.jclip_WebService
{
    // SOAP client of the update web service; its address is the application setting
    // jClip_jclip_WebService_jClip_WebService.
    [WebServiceBinding(Name = "jClip_WebServiceSoap", Namespace = "http://tempuri.org/")]
    public class jClip_WebService : SoapHttpClientProtocol
    {
        public jClip_WebService()
        {
            // Each new client starts at the configured address, and callers can overwrite Url
            // afterwards.
            Url = global::jClip.Properties.Settings.Default.jClip_jclip_WebService_jClip_WebService;
        }

        [SoapDocumentMethod("http://tempuri.org/CheckForUpdates", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool CheckForUpdates(string version)
        {
            // A SOAP fault from the server surfaces here as a SoapException, and a network failure
            // as a WebException, rather than as a false result.
            return (bool)Invoke("CheckForUpdates", new object[] { version })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetLatestVersion", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetLatestVersion(string version)
        {
            return (string)Invoke("GetLatestVersion", new object[] { version })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetUpdateUrl", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetUpdateUrl(string version, string latestVersion)
        {
            return (string)Invoke("GetUpdateUrl", new object[] { version, latestVersion })[0];
        }
    }
}
