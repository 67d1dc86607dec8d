/*
 * Resolves assemblies the runtime cannot find by loading copies embedded as manifest resources in
 * the executing assembly. Once Attach hooks ResolveAssembly into the current domain's
 * AssemblyResolve event, each request first checks a cache of names already known to be missing.
 * It then looks for an assembly already loaded under the same name and culture, and only then at
 * the embedded tables filled by the static constructor. Resources ending in ".compressed" are
 * Deflate-inflated into memory before loading, and a matching symbol resource, when listed, is
 * loaded alongside. Names that fail are cached so later requests for them return null at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Costura
{
	internal static class AssemblyLoader
	{
		/// <summary>
		/// Maps a null culture to an empty string so culture comparisons and resource prefixes
		/// never dereference null; the invariant culture also yields an empty Name.
		/// </summary>
		private static string CultureToString(System.Globalization.CultureInfo culture)
		{
			if (culture == null)
			{
				return string.Empty;
			}
			return culture.Name;
		}

		/// <summary>
		/// Returns the first loaded assembly whose simple name and culture name both match
		/// case-insensitively; version and public key are not compared, so any loaded version
		/// satisfies the request.
		/// </summary>
		private static Assembly ReadExistingAssembly(AssemblyName name)
		{
			AppDomain currentDomain = AppDomain.CurrentDomain;
			Assembly[] assemblies;

			assemblies = currentDomain.GetAssemblies();

			foreach (var assembly in assemblies)
			{
				AssemblyName assemblyName = assembly.GetName();

				if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
					string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
				{
					return assembly;
				}
			}

			return null;
		}

		/// <summary>
		/// Builds the lookup key for the embedded tables: the lower-cased simple name, prefixed
		/// with "culture." for culture-specific requests, e.g. Foo.Resources with culture de gives
		/// "de.foo.resources".
		/// </summary>
		private static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
		{
			var resourceName = requestedAssemblyName.Name.ToLowerInvariant();

			if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
			{
				resourceName = (CultureToString(requestedAssemblyName.CultureInfo) + "." + resourceName).ToLowerInvariant();
			}

			return resourceName;
		}

		private static void CopyTo(Stream source, Stream destination)
		{
			var buffer = new byte[81920];
			int read;

			// Read returning zero marks the end of the source, so the loop copies the stream to
			// completion in buffer-sized chunks.
			while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
			{
				destination.Write(buffer, 0, read);
			}
		}

		/// <summary>
		/// A compressed resource is fully inflated into a MemoryStream rewound to position 0, so
		/// the caller gets a seekable stream with a known Length, which ReadStream depends on.
		/// </summary>
		private static Stream LoadStream(string fullName)
		{
			var executingAssembly = Assembly.GetExecutingAssembly();

			if (fullName.EndsWith(".compressed"))
			{
				// The using blocks dispose the resource and inflater streams; only the in-memory
				// copy outlives them.
				using (Stream stream = executingAssembly.GetManifestResourceStream(fullName))
				{
					using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
					{
						var memoryStream = new MemoryStream();
						CopyTo(compressStream, memoryStream);
						memoryStream.Position = 0;
						return memoryStream;
					}
				}
			}

			// Uncompressed resources are returned as is, or null when no resource has this name.
			return executingAssembly.GetManifestResourceStream(fullName);
		}

		/// <summary>
		/// Keys absent from the table give null, which callers treat as "not embedded".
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
		/// Sizes the buffer from the stream's Length and fills it with a single Read call, so it
		/// needs a stream that reports its length.
		/// </summary>
		private static byte[] ReadStream(Stream stream)
		{
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, buffer.Length);
			return buffer;
		}

		private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
		{
			var resourceName = GetAssemblyResourceName(requestedAssemblyName);

			byte[] assemblyBytes;

			// A using statement accepts a null resource, so the null check inside the block is
			// reached when the key is not in the table.
			using (var assemblyStream = LoadStream(assemblyNames, resourceName))
			{
				if (assemblyStream == null)
				{
					return null;
				}

				assemblyBytes = ReadStream(assemblyStream);
			}

			// Symbols are loaded only when the symbol table lists the same key; otherwise the
			// assembly bytes load alone.
			using (var symbolsStream = LoadStream(symbolNames, resourceName))
			{
				if (symbolsStream != null)
				{
					var symbolsBytes = ReadStream(symbolsStream);
					return Assembly.Load(assemblyBytes, symbolsBytes);
				}
			}

			return Assembly.Load(assemblyBytes);
		}

		
		/// <summary>
		/// Full display names that neither a loaded assembly nor a resource satisfied;
		/// nullCacheLock guards it against concurrent resolve calls.
		/// </summary>
		static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
		static object nullCacheLock = new object();
		/// <summary>
		/// Both tables map a key from GetAssemblyResourceName to a manifest resource name;
		/// symbolNames lists only keys that have embedded symbols.
		/// </summary>
		static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
		static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

		/// <summary>
		/// Every entry added here is compressed; the one culture-prefixed key matches a satellite
		/// request for that culture.
		/// </summary>
		static AssemblyLoader()
		{
			assemblyNames.Add("controlzex", "costura.controlzex.dll.compressed");
            symbolNames.Add("controlzex", "costura.controlzex.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("de.mahapps.metro.resources", "costura.de.mahapps.metro.resources.dll.compressed");
            assemblyNames.Add("mahapps.metro", "costura.mahapps.metro.dll.compressed");
            symbolNames.Add("mahapps.metro", "costura.mahapps.metro.pdb.compressed");
            assemblyNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.dll.compressed");
            symbolNames.Add("microsoft.xaml.behaviors", "costura.microsoft.xaml.behaviors.pdb.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("toggleswitch", "costura.toggleswitch.dll.compressed");
		}

		public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
		{
			var unresolvedAssemblyName = e.Name;
			var requestedAssemblyName = new AssemblyName(unresolvedAssemblyName);

			// The cache check runs before the loaded-assembly scan, so repeated misses skip both
			// the scan and the resource lookup.
			lock(nullCacheLock)
			{
				if (nullCache.ContainsKey(unresolvedAssemblyName))
				{
					return null;
				}
			}

			Assembly existing = ReadExistingAssembly(requestedAssemblyName);

			if (existing != null)
			{
				return existing;
			}	

			var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
	
			if (assembly == null)
			{
				lock (nullCacheLock)
				{
					nullCache[unresolvedAssemblyName] = true;
				}

				// The name is cached as missing before this Load, so a nested resolve for the same
				// name returns null instead of recursing.
				if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
				{
					assembly = Assembly.Load(requestedAssemblyName);
				}
			}

			return assembly;
		}

		/// <summary>
		/// 0 until the first Attach call, then 1 for the rest of the process.
		/// </summary>
		static int isAttached;

		public static void Attach(bool subscribe)
		{
			// Only the first call goes on, even under concurrent calls; if that call passed false,
			// later calls with true still never subscribe.
			if (Interlocked.Exchange(ref isAttached, 1) == 1)
			{
				return;
			}

			if (subscribe)
			{
				var currentDomain = AppDomain.CurrentDomain;
				currentDomain.AssemblyResolve += ResolveAssembly;
			}
		}
	}
}
