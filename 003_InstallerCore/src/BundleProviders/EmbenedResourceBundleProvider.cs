/*
 * Reads the bundle XML from a WPF pack-URI resource named default_bundle.xml. The resource is
 * taken from a given assembly, or from the entry assembly when no name is supplied.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Installer.Core.BundleProviders
{
    public class EmbenedResourceBundleProvider : BundleProviderBase
    {
        private string _assemblyName;

        public EmbenedResourceBundleProvider(string assemblyName)
        {
            if (string.IsNullOrEmpty(assemblyName))
                throw new ArgumentException("Value cannot be null or empty.", nameof(assemblyName));

            _assemblyName = assemblyName;
        }

        public EmbenedResourceBundleProvider()
        {
        }

        protected override string GetBundleStringContent()
        {
            using (Stream filestream = GetResourceFileStream(DefaultBundleName))
            {
                using (StreamReader streamReader = new StreamReader(filestream, Encoding.UTF8))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        private Stream GetResourceFileStream(string fileName)
        {
            if (string.IsNullOrEmpty(_assemblyName))
            {
                // The entry assembly's name is resolved on the first read and stored, so later
                // reads reuse it.
                _assemblyName = Assembly.GetEntryAssembly().GetName().Name;
            }

            return System.Windows.Application.GetResourceStream(new Uri($"pack://application:,,,/{_assemblyName};component//{fileName}")).Stream;
        }

        const string DefaultBundleName = "default_bundle.xml";
    }
}
