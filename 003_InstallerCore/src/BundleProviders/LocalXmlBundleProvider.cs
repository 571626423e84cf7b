/*
 * Supplies bundle XML from a local file. The path must exist when the provider is built, and its
 * text is read only when the base class first loads the bundle.
 */
using System;
using System.IO;

namespace Installer.Core.BundleProviders
{
    public class LocalXmlBundleProvider : BundleProviderBase
    {
        readonly string _pathToXml;

        public LocalXmlBundleProvider(string pathToXml)
        {
            if (pathToXml == null)
                throw new ArgumentNullException(nameof(pathToXml));
            if (!File.Exists(pathToXml))
                throw new FileNotFoundException("Bundle file not found", pathToXml);

            _pathToXml = pathToXml;
        }

        protected override string GetBundleStringContent()
        {
            return File.ReadAllText(_pathToXml);
        }
    }

}
