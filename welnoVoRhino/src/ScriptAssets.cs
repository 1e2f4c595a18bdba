/*
 * Reads an embedded text resource by file name, decodes it as UTF-8 and keeps the text in a
 * process-wide cache keyed case-insensitively. Later reads of the same name skip the resource
 * lookup.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Text;

namespace welnoVo.Rhino
{
    /// <summary>
    /// Reads embedded text assets from this assembly and caches them by file name.
    /// </summary>
    internal static class ScriptAssets
    {
        private static readonly ConcurrentDictionary<string, string> Cache =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string Read(string fileName)
        {
            // Under concurrent first calls for one name, GetOrAdd may run the factory more than
            // once, but only one result is stored. A thrown FileNotFoundException is not cached,
            // so a missing asset is looked up again on every call.
            return Cache.GetOrAdd(
                fileName,
                name =>
                {
                    var asm = Assembly.GetExecutingAssembly();
                    var names = asm.GetManifestResourceNames();
                    string found = null;
                    foreach (var n in names)
                    {
                        // Because the match is on "." plus the name, "a.js" matches
                        // "Root.dir.a.js" but not "Root.dira.js". The first matching resource in
                        // enumeration order wins.
                        if (n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase))
                        {
                            found = n;
                            break;
                        }
                    }

                    if (found == null)
                        throw new FileNotFoundException("Embedded script asset not found: " + name);
                    using (var stream = asm.GetManifestResourceStream(found))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                        return reader.ReadToEnd();
                }
            );
        }
    }
}
