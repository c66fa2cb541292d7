/*
 * Calls the mail web service over SOAP 1.1. The constructor reads the endpoint from the
 * appSettings key, and MailSendReplyTo sends its seven strings as one wrapped, literal request and
 * returns the single string the service answers.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace Long_Absentee.Mail_Service
{
    /// <summary>
    /// The web reference to the company's mail web service (SOAP 1.1). Its address is the setting
    /// Long_Absentee_Mail_Service_Mail_WebServices in App.config.
    /// </summary>
    [WebServiceBinding(Name = "Mail_WebServicesSoap", Namespace = "http://tempuri.org/")]
    public class Mail_WebServices : SoapHttpClientProtocol
    {
        public Mail_WebServices()
        {
            Url = ConfigurationManager.AppSettings["Long_Absentee_Mail_Service_Mail_WebServices"];
        }

        [SoapDocumentMethod("http://tempuri.org/MailSendReplyTo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string MailSendReplyTo(string from, string replyTo, string to, string cc, string bcc, string subject, string body)
        {
            // The array's order must match the method's parameters. Invoke returns the response's
            // values as an object array, and element 0 is the return value.
            return (string)Invoke("MailSendReplyTo", new object[] { from, replyTo, to, cc, bcc, subject, body })[0];
        }
    }
}
