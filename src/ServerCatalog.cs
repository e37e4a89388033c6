/*
 * The game's server pools, in display order, with the IPv4 addresses that a pool's firewall rule
 * blocks. The addresses are placeholders from the documentation ranges (192.0.2.0/24,
 * 198.51.100.0/24 and 203.0.113.0/24): the real ones are not known here, and nothing connects to
 * them.
 */
using System.Linq;

namespace BELDERIA
{
    internal static class ServerCatalog
    {
        static readonly string[][] Pools =
        {
            new[] { "Москва", "192.0.2.10,192.0.2.11,192.0.2.12,192.0.2.13,192.0.2.14,192.0.2.15" },
            new[] { "Санкт-Петербург", "192.0.2.40,192.0.2.41,192.0.2.42" },
            new[] { "Екатеринбург", "198.51.100.7,198.51.100.8" },
            new[] { "Новосибирск", "198.51.100.60" },
            new[] { "Франкфурт", "203.0.113.20,203.0.113.21,203.0.113.22,203.0.113.23,203.0.113.24" },
            new[] { "Амстердам", "203.0.113.90,203.0.113.91,203.0.113.92,203.0.113.93" }
        };

        internal static readonly string[] Names = Pools.Select(pool => pool[0]).ToArray();

        // The comma-separated addresses of one pool; an unknown name throws.
        internal static string Addresses(string name)
        {
            return Pools.First(pool => pool[0] == name)[1];
        }
    }
}
