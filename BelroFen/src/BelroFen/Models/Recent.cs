/*
 * Recent search entry that is not an SQLite entity and has no key attribute; two entries are equal
 * when their search texts match.
 */
using System;

using SMFramework.ViewModels;
using SMFramework.Entities;
using SQLite;

namespace BelroFen.Models
{
    public class Recent
    {
        public String searchText { get; set; }

        public Boolean isRemoveRecentsItem { get; set; }

        public Int32 TimesAsRecent { get; set; }

        public Recent()
        {

        }
        public Recent(String _searchText)
        {
            this.searchText = _searchText;
        }
        public override bool Equals(object obj)
        {
            if (obj is Recent)
                return ((this.searchText == ((Recent)obj).searchText));
            else
                return false;
        }
    }
}
