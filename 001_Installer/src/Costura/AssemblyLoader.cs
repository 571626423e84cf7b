/*
 * Serves assembly-load requests that the runtime cannot satisfy, using DLLs embedded as
 * deflate-compressed manifest resources in the executing assembly. The static constructor fills
 * two maps from lowercase short names to resource names: one for assemblies, and one for the
 * optional symbol files. Attach hooks ResolveAssembly into the current AppDomain once. For each
 * request, the resolver checks a cache of names that failed before. It then reuses an already
 * loaded assembly with the same name and culture. Otherwise it inflates and loads the embedded
 * bytes, with symbols when a matching entry exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        private static readonly object nullCacheLock;        
        /// <summary>
        /// Keys are full requested names as given in e.Name, and each failed lookup adds one; only
        /// the keys matter, since every value stored is true.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache;

        /// <summary>
        /// Maps a lowercase short name, prefixed with the culture name for satellite assemblies, to
        /// the manifest resource name that holds its compressed bytes.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames;
        /// <summary>
        /// Uses the same keys as assemblyNames but has entries for only some of them; an assembly
        /// with no entry here is loaded without symbols.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames;

        /// <summary>
        /// Stays 0 until Attach first runs, then is 1; it is an int so Interlocked.Exchange can
        /// swap it.
        /// </summary>
        private static int isAttached;

        static AssemblyLoader()
        {
            nullCacheLock = new object();
            nullCache = new Dictionary<string, bool>();

            assemblyNames = new Dictionary<string, string>();
            symbolNames = new Dictionary<string, string>();

            isAttached = 0;

            // Keys must be lowercase because ReadFromEmbeddedResources lowercases the requested
            // name before lookup, e.g. a request for "Newtonsoft.Json" looks up "newtonsoft.json".
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("fastjson", "costura.fastjson.dll.compressed");
            assemblyNames.Add("installer.core", "costura.installer.core.dll.compressed");
            symbolNames.Add("installer.core", "costura.installer.core.pdb.compressed");
            assemblyNames.Add("installmanager", "costura.installmanager.dll.compressed");
            assemblyNames.Add("localizationhelpers", "costura.localizationhelpers.dll.compressed");
            symbolNames.Add("localizationhelpers", "costura.localizationhelpers.pdb.compressed");
            assemblyNames.Add("microsoft.bcl.async", "costura.microsoft.bcl.async.dll.compressed");
            symbolNames.Add("microsoft.bcl.async", "costura.microsoft.bcl.async.pdb.compressed");
            assemblyNames.Add("microsoft.deployment.windowsinstaller", "costura.microsoft.deployment.windowsinstaller.dll.compressed");
            assemblyNames.Add("microsoft.windowsapicodepack", "costura.microsoft.windowsapicodepack.dll.compressed");
            assemblyNames.Add("microsoft.windowsapicodepack.shell", "costura.microsoft.windowsapicodepack.shell.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("sharpraven", "costura.sharpraven.dll.compressed");
        }

        public static void Attach()
        {
            // Exchange stores 1 and returns the previous value atomically, so only the first
            // caller subscribes, and the handler is never added twice even under concurrent calls.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>
        /// Mapping null to an empty string makes a missing culture compare equal to the invariant
        /// culture, whose Name is empty.
        /// </summary>
        private static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Scans every loaded assembly and matches on simple name and culture name, ignoring case;
        /// version and public key are not compared, so any loaded version satisfies the request.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase)  && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            // Copies in 81920-byte chunks until Read returns 0 at end of stream.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullname)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            // Resources ending in ".compressed" are inflated fully into memory and rewound to
            // position 0 so callers read from the start; the resource and deflate streams are
            // disposed on leaving the block, while the returned MemoryStream stays open.
            if (fullname.EndsWith(".compressed"))
            {
                using (var compressedStream = currentAssembly.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(compressedStream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }
            return currentAssembly.GetManifestResourceStream(fullname);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            // Returns null when the name has no entry; callers treat null as not embedded.
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from stream.Length and fills it with a single Read, so the stream
            // must report its length, as the MemoryStream from LoadStream does.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyShortName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                // Satellite requests get a culture prefix, e.g. "Foo.resources" with culture "de"
                // becomes the key "de.foo.resources".
                assemblyShortName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyShortName);
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyShortName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }
            // The symbol stream is optional; when present, both byte arrays go to Assembly.Load so
            // debug information is available.
            using (var stream = LoadStream(symbolNames, assemblyShortName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // A name that failed before returns null immediately, with no scan of loaded
            // assemblies and no inflating.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            // Returning an already loaded match avoids loading the same assembly a second time
            // from bytes.
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The failure is recorded before the fallback load, so if Assembly.Load below
                    // raises AssemblyResolve for the same name, that nested call returns null
                    // instead of recursing.
                    nullCache[e.Name] = true;
                }
                // Falls back to a normal load by name only when Flags is exactly Retargetable;
                // otherwise null is returned and the runtime's load fails or another handler
                // answers.
                if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }
            return assembly;
        }
    }
}
