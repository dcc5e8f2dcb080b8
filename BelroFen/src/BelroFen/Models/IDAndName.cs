/*
 * Plain Id/Name pair, used as the base class of DocumentInfo.
 */
using System;

namespace BelroFen.Models
{
    public class IDAndName
    {
        public Int32 Id { get; set; }
        public string Name { get; set; }
    }
}
