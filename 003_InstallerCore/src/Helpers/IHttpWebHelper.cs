/*
 * HTTP GET that returns the response body as a string, optionally decoded with a given encoding.
 * The throwWebException flag, off by default, decides whether failures surface as WebException.
 */
using System.Xml.Serialization;
using Microsoft.Win32;
using Installer.Core.Helpers.Log;
using System.Text;
using Installer.Core.Helpers.Registry;
using Installer.Core.XmlContracts;
using Newtonsoft.Json;

namespace Installer.Core.Helpers
{
    public interface IHttpWebHelper
    {
        string GetData(string url, bool throwWebException = false);
        string GetData(string url, Encoding responseEncoding, bool throwWebException = false);
    }
}
