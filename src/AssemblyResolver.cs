/*
 * Loads assemblies that the runtime cannot find from resources embedded in the executing assembly.
 * Register attaches OnAssemblyResolve to the AppDomain's AssemblyResolve event. The handler first
 * rejects names that failed before, then reuses an already loaded assembly with the same simple
 * name and culture, and only then loads the bytes of the matching embedded resource, with symbol
 * bytes when a symbol entry exists. The static dictionaries map lower-case keys to resource names,
 * and failedNames is shared between threads under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

///<summary>Определитель сборок</summary>
internal static class AssemblyResolver
{
    ///<summary>Объект синхронизации</summary>
    private static readonly object syncRoot = new();
    ///<summary>Имена сборок, которые не удалось загрузить</summary>
    private static Dictionary<string, bool> failedNames = new();
    /// <summary>
    /// Maps lower-case assembly keys to manifest resource names; the static constructor fills it
    /// before any lookup can run.
    /// </summary>
    private static Dictionary<string, string> assemblyResources = new();
    /// <summary>
    /// Uses the same key scheme for symbol files; LoadEmbeddedAssembly passes symbol bytes to
    /// Assembly.Load only when a key is found here.
    /// </summary>
    private static Dictionary<string, string> symbolResources = new();
    ///<summary>Признак регистрации обработчика</summary>
    private static int registered;
    ///<summary>Вытащить название культуры</summary>
    private static string GetCultureName(CultureInfo culture)
    {
        // An empty name for a null culture makes it compare equal to the invariant culture, whose
        // Name is also empty.
        if (culture == null)
        {
            return "";
        }
        return culture.Name;
    }
    ///<summary>Получить загруженную сборку по имени</summary>
    private static Assembly FindLoadedAssembly(AssemblyName name)
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            AssemblyName loadedName = assembly.GetName();
            // The match uses only the simple name and the culture, case-insensitively, so a loaded
            // assembly satisfies the request whatever its version or public key token.
            if (string.Equals(loadedName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(GetCultureName(loadedName.CultureInfo), GetCultureName(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
            {
                return assembly;
            }
        }
        return null;
    }
    ///<summary>Передать поток данных в другой поток</summary>
    private static void CopyStream(Stream source, Stream target)
    {
        var buffer = new byte[81920];
        int read;
        while ((read = source.Read(buffer, offset: 0, buffer.Length)) != 0)
        {
            target.Write(buffer, offset: 0, read);
        }
    }
    ///<summary>Получить поток по имени</summary>
    ///<param name="resourceName">Имя ресурса сборки</param>
    private static Stream OpenResourceStream(string resourceName)
    {
        Assembly executing = Assembly.GetExecutingAssembly();
        // A ".compressed" resource is a deflate stream; it is fully inflated into a MemoryStream
        // so the caller gets a seekable stream with a Length, which ReadAllBytes needs.
        if (resourceName.EndsWith(".compressed"))
        {
            using Stream compressed = executing.GetManifestResourceStream(resourceName);
            using (var deflate = new DeflateStream(compressed, CompressionMode.Decompress))
            {
                var result = new MemoryStream();
                CopyStream(deflate, result);
                // Rewinds the stream so reading starts at the first decompressed byte.
                result.Position = 0L;
                return result;
            }
        }
        return executing.GetManifestResourceStream(resourceName);
    }
    ///<summary>Получить поток ресурса по ключу</summary>
    ///<param name="resources">Словарь имен ресурсов</param>
    ///<param name="key">Ключ сборки</param>
    private static Stream OpenResourceStream(Dictionary<string, string> resources, string key)
    {
        if (resources.TryGetValue(key, out string resourceName))
        {
            return OpenResourceStream(resourceName);
        }
        return null;
    }
    ///<summary>Получить из потока байтовый массив</summary>
    ///<param name="stream">Поток</param>
    private static byte[] ReadAllBytes(Stream stream)
    {
        var bytes = new byte[stream.Length];
        stream.Read(bytes, offset: 0, bytes.Length);
        return bytes;
    }
    ///<summary>Загрузка встроенной сборки</summary>
    private static Assembly LoadEmbeddedAssembly(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName assemblyName)
    {
        // Keys are lower-case simple names, prefixed by culture for satellites, e.g.
        // "ru.ixrelio.common"; they must match the keys added in the static constructor.
        string key = assemblyName.Name.ToLowerInvariant();
        // A satellite request such as Name "Ixrelio.Common" with culture "ru" gives the key
        // "ru.ixrelio.common", while a neutral culture leaves "ixrelio.common".
        if (assemblyName.CultureInfo != null && !string.IsNullOrEmpty(assemblyName.CultureInfo.Name))
        {
            key = assemblyName.CultureInfo.Name + "." + key;
        }
        byte[] assemblyBytes;
        using (Stream assemblyStream = OpenResourceStream(assemblyNames, key))
        {
            if (assemblyStream == null)
            {
                return null;
            }
            assemblyBytes = ReadAllBytes(assemblyStream);
        }
        using (Stream symbolStream = OpenResourceStream(symbolNames, key))
        {
            if (symbolStream != null)
            {
                byte[] symbolBytes = ReadAllBytes(symbolStream);
                return Assembly.Load(assemblyBytes, symbolBytes);
            }
        }
        return Assembly.Load(assemblyBytes);
    }
    ///<summary>Обработчик разрешения сборок</summary>
    ///<param name="sender">Источник события</param>
    ///<param name="args">Описание разрешения</param>
    public static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        lock (syncRoot)
        {
            // A name recorded as failed returns null at once, so repeated requests are not
            // searched or loaded again.
            if (failedNames.ContainsKey(args.Name))
            {
                return null;
            }
        }
        // args.Name is a full display name; parsing it gives the simple Name and CultureInfo used
        // for matching and for the key.
        var assembly = new AssemblyName(args.Name);
        var assembly2 = FindLoadedAssembly(assembly);
        if (assembly2 != null)
        {
            return assembly2;
        }
        assembly2 = LoadEmbeddedAssembly(assemblyResources, symbolResources, assembly);
        if (assembly2 == null)
        {
            lock (syncRoot)
            {
                // The failure is recorded before the retargetable fallback, so a later request
                // with the same name returns null even if that fallback succeeds.
                failedNames[args.Name] = true;
            }
            // A retargetable reference gets one load attempt through the runtime's normal binding.
            if ((assembly.Flags & AssemblyNameFlags.Retargetable) != 0)
            {
                assembly2 = Assembly.Load(assembly);
            }
        }
        return assembly2;
    }
    static AssemblyResolver()
    {
        // An entry has to exist here for an assembly to be resolved from embedded resources.
        assemblyResources.Add("ixrelio.common", "costura.ixrelio.common.dll");
        assemblyResources.Add("jaldenex.wpf.controls", "costura.jaldenex.wpf.controls.dll");
        assemblyResources.Add("jaldenex.wpf", "costura.jaldenex.wpf.dll");
        assemblyResources.Add("nanoaudio", "costura.nanoaudio.dll");
        assemblyResources.Add("nanojson", "costura.nanojson.dll");
        assemblyResources.Add("nanozip", "costura.nanozip.dll");
    }
    ///<summary>Регистрация обработчика разрешения сборок</summary>
    public static void Register()
    {
        // Only the first caller gets 0 back from Interlocked.Exchange and attaches the handler, so
        // concurrent or repeated calls never subscribe it twice.
        if (Interlocked.Exchange(ref registered, 1) == 1)
        {
            return;
        }
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }
}
