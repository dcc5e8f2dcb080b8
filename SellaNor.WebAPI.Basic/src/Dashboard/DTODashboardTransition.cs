/*
 * Groups dashboard elements into one ordered transition step with its animation settings and
 * transition time.
 */
using System.Collections.Generic;
using SellaNor.Enums.Transitions;

namespace SellaNor.WebAPI.Basic.DTOs.Dashboard
{
    public class DTODashboardTransition
    {
        public int Order { get; set; }
        /// <summary>
        /// This class never creates the list, so it stays null until it is assigned.
        /// </summary>
        public List<DTODashboardElement> DashboardElements { get; set; }
        public AnimationType AnimationType { get; set; }
        public AnimDuration AnimDuration { get; set; }
        public int TransitionTime { get; set; }
    }
}
