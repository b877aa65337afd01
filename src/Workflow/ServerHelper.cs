/*
 * Static helpers for the web service. They invoke a parameterless method by reflection, re-encode
 * image bytes as PNG, read the application's physical path, and set, remove and read cookies on
 * the current HTTP exchange. The image helpers chain together: bytes are decoded with ToBitmap,
 * optionally scaled into a new Bitmap, and written back out as PNG by ToByteArray. The cookie and
 * path members read HttpContext.Current, so they work only inside an ASP.NET request.
 */
namespace solbeBex.Service.Workflow
{
    using System;
    using System.Linq;
    using System.Web;
    using System.ServiceModel;

    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Collections.Generic;

    using System.Reflection;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Imaging;

    public static class ServerHelper
    {
        public static void SimpleInvokeMethod (this object obj, string methodName)
        {
            // GetMethod(string) finds public methods by name only. An unknown name leaves mi null,
            // and several overloads with that name raise AmbiguousMatchException. The target must
            // take no parameters, since null is passed as the argument list.
            MethodInfo mi = obj.GetType().GetMethod(methodName);
            mi.Invoke(obj, null);
        }
        public static byte[] ConvertImageToPng(this byte[] source)
        {
            // Decodes once just to read the original size, then the overload decodes again and
            // redraws at that size. The result is the same image re-encoded as PNG.
            using (Bitmap bmp = source.ToBitmap())
                return source.ConvertImageToPng(bmp.Width, bmp.Height);
        }
        public static byte[] ConvertImageToPng(this byte[] source, int width, int height)
        {
            using (Bitmap bmp = source.ToBitmap())
            using (Bitmap bmpNew = new Bitmap(bmp, width, height))
                return bmpNew.ToByteArray();
        }
        public static byte[] ToByteArray(this Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            byte[] bytes = ms.ToArray();
            ms.Close();

            return bytes;
        }
        public static Bitmap ToBitmap(this byte[] bs)
        {
            // The stream stays open: the bitmap reads from it for as long as it lives.
            MemoryStream ms = new MemoryStream(bs);
            return new Bitmap(ms);
        }
        public static string CurrentWebApplicationPhysycalPath
        {
            get
            {
                return HttpContext.Current.Request.PhysicalApplicationPath;
            }
        }
        public static void SetCookie(string name, string value)
        {
            SetCookie(name, value, false);
        }
        public static void SetCookie(string name, string value, bool notOnlyHttp)
        {
            HttpCookie cookie = HttpContext.Current.Response.Cookies.Get(name);
            if (cookie != null)
            {
                if (notOnlyHttp)
                {
                    // This form stores each UTF-8 byte as a decimal number followed by a bar, so
                    // "Hi" becomes "72|105|".
                    byte[] bs = System.Text.Encoding.UTF8.GetBytes(value);
                    string str = string.Empty;
                    foreach (byte b in bs)
                        str += b.ToString() + "|";
                    cookie.Value = str;
                }
                else
                    cookie.Value = value;

                // HttpOnly is only ever switched on here. With notOnlyHttp set, the cookie keeps
                // whatever flag it already had.
                if (!notOnlyHttp)
                    cookie.HttpOnly = true;
            }
            else
                ThrowNoCookie();
        }
        static void ThrowNoCookie()
        {
            throw new System.Security.SecurityException("Не удалось создать Cookie");
        }
        public static void RemoveCookie(string name)
        {
            // Expiring works by sending the cookie back in the response with a past date. A fresh
            // cookie of the same name is used when the request did not carry one.
            HttpCookie cookie = HttpContext.Current.Request.Cookies.Get(name) ?? new HttpCookie(name);
            cookie.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Request.Cookies.Remove(name);
            HttpContext.Current.Response.Cookies.Add(cookie);
        }
        public static string GetCookie(string name)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies.Get(name);
            if (cookie != null)
            {
                // A past expiry counts only when one was set. A cookie whose Expires is still the
                // default DateTime is treated as unexpired.
                if (cookie.Expires < DateTime.Now)
                    if (cookie.Expires != default(DateTime))
                        return null;
                if (!string.IsNullOrEmpty(cookie.Value))
                    return cookie.Value;
                else
                {
                    // An empty value is removed from the request collection, so later reads in the
                    // same request also find nothing.
                    HttpContext.Current.Request.Cookies.Remove(name);
                    return null;
                }
            }
            return null;
        }
    }
}
