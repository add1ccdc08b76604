/*
 * Defines the permission key strings and a check that tells whether a user's permission text
 * grants a given key.
 */
using System;

namespace GaldaTia.ViewModels
{
    /// <summary>
    /// Permission keys stored as a comma-separated string on each user.
    /// </summary>
    public static class Perm
    {
        public const string Admin      = "admin";
        public const string Clients    = "clients";
        public const string Properties = "properties";
        public const string Contracts  = "contracts";
        public const string Treasury   = "treasury";
        public const string Social     = "social";
        public const string Print      = "print";
        public const string Delete     = "delete";

        // Admin implies every other permission
        public static bool Has(string permissions, string key)
        {
            if (string.IsNullOrWhiteSpace(permissions))
                return false;
            // Example: "clients,admin" grants "print" through this early return.
            if (permissions.Contains(Admin, StringComparison.OrdinalIgnoreCase))
                return true;
            // The whole text is searched case-insensitively as a substring and is not split on
            // commas first.
            return permissions.Contains(key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
