/*
 * Describes a version as Major.Minor numbers with a type tag, where an odd Minor marks a
 * production release. The operators compare versions by Major, then Minor. The + operator adds to
 * Minor with a carry into Major at ten. IsCompatible rounds each side up to a production version
 * with +, then accepts the pair when they are equal or lie within NUMBER_OF_REAL_VERSIONS minor
 * steps of each other.
 */
using System;

namespace SellaNor.WebAPI.Basic.DTOs.InfoRequest
{
    public class DTOVersionInfo
    {

        public const int NUMBER_OF_VERSIONS = 2;
        private const int NUMBER_OF_REAL_VERSIONS = 4;

        public int Major { get; set; }

        public int Minor { get; set; }

        /// <summary>
        /// An even Minor counts as non-production, so 1.4 is false and 1.5 is true.
        /// </summary>
        public bool IsProduction
        {
            get
            {
                return Minor % 2 != 0;
            }
        }

        /// <summary>
        /// IsCompatible reads only the client's tag; with any value other than Version10 it returns
        /// false.
        /// </summary>
        public VersionType versionType { get; set; } = VersionType.Version10;

        public DTOVersionInfo(int Major, int Minor)
        {
            this.Major = Major;
            this.Minor = Minor;
        }

        public static bool IsCompatible(DTOVersionInfo clientVersion, DTOVersionInfo serverVersion)
        {
            switch (clientVersion.versionType)
            {
                case VersionType.Version10:
                    // Copies are taken because + changes its left operand in place, which would
                    // otherwise alter the caller's objects.
                    DTOVersionInfo currentClientVersion = new DTOVersionInfo(clientVersion.Major, clientVersion.Minor);
                    if (!currentClientVersion.IsProduction)
                    {
                        // Rounds an even Minor up to the next odd one, so 1.8 becomes 1.9 and 1.9
                        // stays as is.
                        currentClientVersion += 1;
                    }
                    DTOVersionInfo currentServerVersion = new DTOVersionInfo(serverVersion.Major, serverVersion.Minor);
                    if (!currentServerVersion.IsProduction)
                    {
                        currentServerVersion += 1;
                    }
                    // The window is four minor steps with carry, so 1.1 matches 1.3 and 1.5 but
                    // not 1.7, and 1.9 matches 2.3.
                    return currentClientVersion == currentServerVersion || (currentClientVersion < currentServerVersion && currentClientVersion + NUMBER_OF_REAL_VERSIONS >= currentServerVersion) || (currentClientVersion > currentServerVersion && currentServerVersion + NUMBER_OF_REAL_VERSIONS >= currentClientVersion);
            }
            return false;
        }
        
        /// <summary>
        /// Two null operands are equal, and a single null operand is unequal.
        /// </summary>
        public static bool operator ==(DTOVersionInfo left, DTOVersionInfo right)
        {
            if (IsNotNull(left, right))
            {
                return left.Major == right.Major && left.Minor == right.Minor;
            }
            return IsNull(left, right);
        }
        
        public static bool operator !=(DTOVersionInfo left, DTOVersionInfo right)
        {
            if (IsNotNull(left, right))
            {
                return left.Major != right.Major || left.Minor != right.Minor;
            }
            return !IsNull(left, right);
        }
        
        /// <summary>
        /// Returns false when either operand is null, so with nulls only the == part of &lt;= and
        /// &gt;= can hold.
        /// </summary>
        public static bool operator <(DTOVersionInfo left, DTOVersionInfo right)
        {
            if (IsNotNull(left, right))
            {
                return left.Major < right.Major || (left.Major == right.Major && left.Minor < right.Minor);
            }
            return false;
        }

        public static bool operator >(DTOVersionInfo left, DTOVersionInfo right)
        {
            if (IsNotNull(left, right))
            {
                return left.Major > right.Major || (left.Major == right.Major && left.Minor > right.Minor);
            }
            return false;
        }

        public static bool operator >=(DTOVersionInfo left, DTOVersionInfo right)
        {
            return left == right || left > right;
        }

        public static bool operator <=(DTOVersionInfo left, DTOVersionInfo right)
        {
            return left == right || left < right;
        }

        /// <summary>
        /// Changes left in place and returns that same object. A Minor of ten or more carries into
        /// Major, so 1.9 + 4 becomes 2.3.
        /// </summary>
        public static DTOVersionInfo operator +(DTOVersionInfo left, int right)
        {
            if (IsNotNull(left))
            {
                left.Minor += right;
                int more = left.Minor / 10;
                if (more > 0)
                {
                    left.Major += more;
                    left.Minor -= more * 10;
                }
                return left;
            }
            throw new NullReferenceException();
        }

        private static bool IsNotNull(DTOVersionInfo left, DTOVersionInfo right)
        {
            return !ReferenceEquals(left, null) && !ReferenceEquals(right, null);
        }

        private static bool IsNotNull(DTOVersionInfo left)
        {
            return !ReferenceEquals(left, null);
        }

        private static bool IsNull(DTOVersionInfo left, DTOVersionInfo right)
        {
            return ReferenceEquals(left, null) && ReferenceEquals(right, null);
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", this.Major, this.Minor);
        }
    }
}
