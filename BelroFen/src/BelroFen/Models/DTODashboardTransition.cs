/*
 * One dashboard entry in a transition sequence. A separate auto-increment key lets several rows
 * share the indexed dashboard Id, and rows are placed by the indexed Order. Each row carries
 * animation type, duration and transition time.
 */
using SellaNor.Enums.Transitions;
using SMFramework.Entities;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroFen.Models
{
    public class DTODashboardTransition : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id_AutoIncrement { get; set; }

        [Indexed]
        public int Id { get; set; }   //Id del dashboard

        [Indexed]
        public int Order { get; set; }      //Orden del dashboard para mostrarlo

        /// <summary>
        /// CascadeOperation.All makes SQLiteNetExtensions write, read and delete these child
        /// elements together with this row.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<ElementoDashboard> DashboardElements { get; set; }  

        public AnimationType AnimationType { get; set; }

        public AnimDuration AnimDuration { get; set; }

        public Int32 TransitionTime { get; set; }

    }
}
