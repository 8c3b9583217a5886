/*
 * Reads named system settings from the SystemProperties table and keeps each looked-up value in a
 * static dictionary, so later reads of the same name skip the database. The bool and int readers
 * both go through the string lookup. Each synchronous method blocks on its async counterpart.
 * Listing names always queries the database and neither reads nor fills the cache.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace AeosDatabase
{
    public class AeosSystemPropertyService
    {
        private readonly AeosDbContext _context;

        /// <summary>
        /// Static, so one cache serves every service instance and every context. Nothing in this
        /// class removes or refreshes entries. A name with no row is cached as null and stays null.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> SystemProperties =
            new();

        public AeosSystemPropertyService(AeosDbContext context)
        {
            _context = context;
        }

        public string GetSystemPropertyString(string name)
        {
            return GetSystemPropertyStringAsync(name, CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<string> GetSystemPropertyStringAsync(string name, CancellationToken ct = default)
        {
            if (!SystemProperties.TryGetValue(name, out var value))
            {
                value = await _context.SystemProperties
                    .Where(p => p.KeyName == name)
                    .Select(p => p.Value)
                    .FirstOrDefaultAsync(ct);

                // If two callers miss at the same time, both query the database, and TryAdd keeps
                // whichever value was added first.
                SystemProperties.TryAdd(name, value);
            }

            return value;
        }

        public bool GetSystemPropertyBool(string name)
        {
            return GetSystemPropertyBoolAsync(name, CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<bool> GetSystemPropertyBoolAsync(string name, CancellationToken ct = default)
        {
            var value = await GetSystemPropertyStringAsync(name, ct);
            // The comparison ignores case, so "TRUE" gives true, while null, "1" or "yes" give
            // false.
            return string.Compare(value, "true", System.StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        public int GetSystemPropertyInt(string name)
        {
            return GetSystemPropertyIntAsync(name, CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<int> GetSystemPropertyIntAsync(string name, CancellationToken ct = default)
        {
            var value = await GetSystemPropertyStringAsync(name, ct);
            // A missing row or text that won't parse, such as "abc", yields 0, so it can't be told
            // apart from a stored zero.
            if (int.TryParse(value, out var result))
            {
                return result;
            }

            return 0;
        }

        public string[] GetAllSystemPropertyNames()
        {
            return GetAllSystemPropertyNamesAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<string[]> GetAllSystemPropertyNamesAsync(CancellationToken ct = default)
        {
            return await _context.SystemProperties
                .Where(p => p.KeyName != null)
                .Select(p => p.KeyName)
                .Distinct()
                .ToArrayAsync(ct);
        }
    }
}
