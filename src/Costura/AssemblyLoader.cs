/*
 * Resolves assemblies the runtime cannot find by serving them from this assembly's embedded
 * resources, some of them Deflate-compressed. Attach hooks ResolveAssembly to the current
 * AppDomain's AssemblyResolve event. Each request checks, in order, a cache of names known to be
 * missing, the assemblies already loaded, and the assemblyNames map, which turns a lower-case key
 * into a manifest resource name. Resource bytes go to Assembly.Load, together with symbol bytes
 * when symbolNames has an entry. The dictionaries are static and shared by every call, and only
 * nullCache is locked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Maps a null culture to an empty string, so it compares equal to a neutral culture, whose
        /// Name is empty.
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
        /// Matches only simple name and culture, ignoring case and ignoring version and public key,
        /// so any loaded version satisfies a request; returns the first match, or null when none
        /// matches.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var loadedAssembly in loadedAssemblies)
            {
                var currentName = loadedAssembly.GetName();

                if (String.Equals(currentName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                    && String.Equals(CultureToString(currentName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return loadedAssembly;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Names ending in .compressed are inflated into a MemoryStream that is rewound to 0 so
        /// callers can read it and take its Length; the resource and Deflate streams are disposed
        /// here, and the returned stream belongs to the caller.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var manifestResourceStream = currentAssembly.GetManifestResourceStream(fullName))
                using(var deflateStream = new DeflateStream(manifestResourceStream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();

                    CopyTo(deflateStream, memStream);

                    memStream.Position = 0;
                    return memStream;
                }
            }

            return currentAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// A key with no entry gives null, which callers treat as not embedded.
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must report its length.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            var block = new byte[stream.Length];

            stream.Read(block, 0, block.Length);
            return block;
        }

        [PrePrepareMethod]
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Example: Newtonsoft.Json with a neutral culture gives the key newtonsoft.json, which
            // maps to costura.newtonsoft.json.dll.compressed; a non-neutral culture adds its name
            // and a dot in front.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;

            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // Symbols are optional and looked up under the same key; the static constructor adds
            // nothing to symbolNames.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Names that found no resource, so repeated requests return null at once; every access
        /// goes through nullCacheLock because resolve events can arrive on several threads.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);

            // Returning an already loaded match keeps a second copy of the same assembly from
            // being loaded.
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
                    nullCache[e.Name] = true;
                }

                // Check for retargetable assemblies. If the reference assembly has the Retargetable flag and if we can't find a more concrete version,
                // load the retargetable version of the assembly.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        private static int isAttached;
        private static object nullCacheLock = new object();
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
        }

        public static void Attach()
        {
            // Interlocked.Exchange lets only the first caller subscribe, even when several threads
            // call Attach.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
                return;

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
