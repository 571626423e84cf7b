/*
 * Lazily loads a bundle by deserializing XML text that a subclass supplies, then caches it, and
 * lets callers replace the cached bundle or write it out. GetBundle, UpdateBundle and SaveBundleTo
 * take the same lock. The first GetBundle therefore performs one load, and later calls return the
 * cached instance until UpdateBundle swaps it. Subclasses decide only where the XML text comes
 * from.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Installer.Core.Helpers.Log;
using Installer.Core.XmlContracts;

namespace Installer.Core.BundleProviders
{
    public abstract class BundleProviderBase : IBundleProvider
    {
        /// <summary>
        /// One serializer per provider instance is used both to read and to write the cached
        /// bundle.
        /// </summary>
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(Bundle));

        /// <summary>
        /// Stays null until a load succeeds or UpdateBundle is called. A failed load leaves it
        /// null, so the next GetBundle tries to load again.
        /// </summary>
        private Bundle _currentBundle;

        private readonly object _sync = new object();

        protected ILogger _logger;

        protected BundleProviderBase()
        {
            _logger = LogManager.GetCurrentClassLogger(GetType());
        }
        public bool CanLoadBundle
        {
            get
            {
                try
                {
                    // The check goes through GetBundle, so a successful probe also loads and
                    // caches the bundle. Any failure, including malformed XML, is reported as
                    // false.
                    return GetBundle() != null;
                }
                catch
                {
                    return false;
                }
            }
        }

        
        public Bundle GetBundle()
        {
            lock (_sync)
            {
                if (_currentBundle == null)
                {
                    LoadBundle();
                }

                return _currentBundle;
            }
        }

        public void UpdateBundle(Bundle newBundle)
        {
            if (newBundle == null)
            {
                throw new ArgumentNullException(nameof(newBundle));
            }

            lock (_sync)
            {
                _currentBundle = newBundle;
            }
        }

        public void SaveBundleTo(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(path));
            }

            lock (_sync)
            {
                try
                {
                    using (var xmlTextWriter = new XmlTextWriter(path, Encoding.UTF8))
                    {
                        // Nothing triggers a load here, so GetBundle or UpdateBundle must have run
                        // first for a bundle to be written. Otherwise the serializer receives
                        // null.
                        _serializer.Serialize(xmlTextWriter, _currentBundle);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                    throw;
                }
            }
        }

        protected abstract string GetBundleStringContent();

        private void LoadBundle()
        {
            string bundleXmlString;

            try
            {
                bundleXmlString = GetBundleStringContent();
            }
            catch (Exception ex)
            {
                const string errorMessage = "Failed to load bundle string content."; // actual exception message is too common
                _logger.Error(ex, errorMessage);
                throw;
            }

            using (var reader = new StringReader(bundleXmlString))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                try
                {
                    _currentBundle = (Bundle)_serializer.Deserialize(xmlReader);
                }
                catch (InvalidOperationException exception)
                {
                    _logger.Error(exception, "Invalid bundle xml format!");
                    throw;
                }
            }
        }
    }
}
