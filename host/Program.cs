// Does ASP.NET's part for jSLAuthorizationServiceBase, which ASP.NET hosts with ASP.NET compatibility and
// which can't run here: at start what Global.asax does, then each line on standard input,
// "Operation arg1 arg2 ...", is one request to the service, with the cookies that earlier responses set.
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Web;
using System.Xml;
using solbeBex.Service.Security;

namespace solbeBex.Service.Host
{
    /// <summary>
    /// One instance stands for one client: its cookie jar carries over between requests, so the
    /// lines of one signed-in session must go through one instance.
    /// </summary>
    public class Program
    {
        readonly HttpCookieCollection _cookies = new HttpCookieCollection();

        public static void Main()
        {
            Start();
            new Program().Run(Console.In, Console.Out);
        }

        public static void Start()
        {
            // System.Web needs these before an HttpContext is built outside ASP.NET.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // As on .NET, the host's config may override the project's setting; Mono's settings don't read it.
            var configured = ConfigurationManager.ConnectionStrings["solbeBex.Service.Properties.Settings.jDatabaseConnectionString1"];
            jDatabaseSecurityManager.InitializejSLAuthorizationServiceBase(
                configured != null ? configured.ConnectionString : Properties.Settings.Default.jDatabaseConnectionString1);
        }

        public void Run(TextReader input, TextWriter output)
        {
            for (var line = input.ReadLine(); line != null; line = input.ReadLine())
                if (line.Trim().Length > 0) output.WriteLine(Request(line.Trim()));
        }

        public string Request(string line)
        {
            var words = line.Split(new[] { ' ' }, 2);
            var operation = typeof(jSLAuthorizationServiceBase).GetMethod(words[0]);
            // Only methods marked OperationContract can be called, so other public members of the
            // service stay out of reach.
            if (operation == null || !operation.IsDefined(typeof(OperationContractAttribute), false))
                return "Fault: no operation " + words[0];
            var parameters = operation.GetParameters();
            // Splits into no more pieces than there are parameters, so the last piece keeps its
            // spaces and can hold XML: for three parameters, "a b c d" gives "a", "b" and "c d".
            // Math.Max(..., 1) keeps the count above zero, so text given to a parameterless
            // operation stays one piece and fails the check below.
            var texts = words.Length > 1 ? words[1].Split(new[] { ' ' }, Math.Max(parameters.Length, 1)) : new string[0];
            if (texts.Length != parameters.Length)
                return string.Format("Fault: {0} takes {1} arguments", words[0], parameters.Length);
            // Set before the try, so the finally block always has a Response whose cookies it can
            // keep.
            HttpContext.Current = NewContext();
            try
            {
                var args = new object[parameters.Length];
                for (var i = 0; i < args.Length; i++) args[i] = Parse(texts[i], parameters[i].ParameterType);
                var result = operation.Invoke(new jSLAuthorizationServiceBase(), args);
                return operation.ReturnType == typeof(void) ? "OK" : Serialize(result, operation.ReturnType);
            }
            catch (Exception e)
            {
                // Invoke wraps what the operation throws in a TargetInvocationException, whose
                // inner exception carries the service's message; Parse failures land here too.
                return "Fault: " + (e is TargetInvocationException ? e.InnerException : e).Message;
            }
            finally
            {
                // Kept even when the call failed, so a cookie set before a fault still reaches the
                // next request.
                KeepCookies(HttpContext.Current.Response.Cookies);
                HttpContext.Current = null;
            }
        }

        HttpContext NewContext()
        {
            var request = new HttpRequest("", "http://localhost/", "");
            // Only name and value travel, as in a browser's Cookie header.
            foreach (var name in _cookies.AllKeys) request.Cookies.Add(new HttpCookie(name, _cookies[name].Value));
            return new HttpContext(request, new HttpResponse(TextWriter.Null));
        }

        void KeepCookies(HttpCookieCollection set)
        {
            foreach (var name in set.AllKeys)
            {
                var cookie = set[name];
                // An expired cookie, such as a sign-out sets, drops the stored one; one with no
                // expiry (DateTime.MinValue) or a future one replaces it.
                if (cookie.Expires != DateTime.MinValue && cookie.Expires < DateTime.Now) _cookies.Remove(name);
                else _cookies.Set(cookie);
            }
        }

        static object Parse(string text, Type type)
        {
            // Strings pass as they are, Guids go through Guid.Parse, and primitives such as int or
            // bool go through Convert.ChangeType in the current culture; any other type must be
            // written as its DataContract XML.
            if (type == typeof(string)) return text;
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type.IsPrimitive) return Convert.ChangeType(text, type);
            using (var reader = XmlReader.Create(new StringReader(text)))
                return new DataContractSerializer(type).ReadObject(reader);
        }

        static string Serialize(object result, Type type)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new DataContractSerializer(type).WriteObject(writer, result);
            return text.ToString();
        }
    }
}
