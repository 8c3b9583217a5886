/*
 * Shared EF Core value converters that map bool properties onto database columns.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace AeosDatabase
{
    static class Helpers
    {
        /// <summary>
        /// Maps false to "N" and true to "Y".
        /// </summary>
        public static readonly BoolToStringConverter BoolToCharConverter =
            new ("N", "Y");
        
        public static readonly BoolToZeroOneConverter<int> BoolToIntConverter =
            new ();

        public static readonly BoolToZeroOneConverter<int?> BoolToNullableIntConverter =
            new ();
    }
}
