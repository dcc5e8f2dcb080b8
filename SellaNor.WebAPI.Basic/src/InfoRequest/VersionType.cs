using System;

namespace SellaNor.WebAPI.Basic.DTOs.InfoRequest
{
    /// <summary>
    /// Starts at 1, so a default (zero) value matches no defined member.
    /// </summary>
    public enum VersionType
    {
        /// <summary>
        /// Version de parametrización de la jerarquía
        /// </summary>
        Version10 = 1
    }
}
