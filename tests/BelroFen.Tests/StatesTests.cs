/*
 * Checks the bit-mask state helpers in SellaNor.States: testing one flag in a status code,
 * checking whether a code holds every bit of a mask, and picking states from a list of
 * StatusPoint. The static points share one list, and its order decides which state wins. Several
 * tests reuse the code 16|32|256, which holds all the bits of both Invalid and High.
 */
#pragma warning disable CS0618 // SellaNor.States marks Estados obsolete; ComprobarEstado still takes it
using System.Collections.Generic;
using SellaNor.States;
using SellaNor.States.Models;
using Xunit;

namespace BelroFen.Tests
{
    public class StatesTests
    {
        /// <summary>
        /// Invalid's mask has two bits, so a code holding only one of them does not match it.
        /// </summary>
        static readonly StatusPoint Invalid = new StatusPoint { Mascara = 16 | 32, Nombre = "Invalid" };
        static readonly StatusPoint High = new StatusPoint { Mascara = 256, Nombre = "High" };
        static readonly StatusPoint Normal = new StatusPoint { Mascara = 0, Nombre = "Normal" };
        /// <summary>
        /// The list order is the priority order: Invalid is checked before High, and High before
        /// Normal.
        /// </summary>
        static readonly List<StatusPoint> ByPriority = new List<StatusPoint> { Invalid, High, Normal };

        [Fact]
        public void PointStateByMask()
        {
            // The flags are combined and then cast to int, the form in which ComprobarEstado takes
            // a code.
            int code = (int)(Estados.HighLimit | Estados.Invalid);
            Assert.True(States.ComprobarEstado(code, Estados.HighLimit));
            Assert.False(States.ComprobarEstado(code, Estados.LowLimit));
            Assert.True(States.ComprobarEstado(int.MinValue | 256, Estados.Sincrono));
        }

        [Fact]
        public void ComprendeNeedsEveryBitOfTheMask()
        {
            // 6 is 110b and 2 is 010b, so every bit of the mask is in the code; 9 is 1001b, and
            // its bits 8 and 1 are missing from 6.
            Assert.True(States.Comprende(6, 2));
            Assert.False(States.Comprende(6, 9));
        }

        [Fact]
        public void PriorityStateIsTheFirstMatchInListOrder()
        {
            // Both Invalid and High match this code, and Invalid wins because it comes first in
            // the list.
            Assert.Same(Invalid, States.PriorityState(16 | 32 | 256, ByPriority));
            // Bit 32 is missing, so Invalid's mask is not fully present and High becomes the first
            // match.
            Assert.Same(High, States.PriorityState(256 | 16, ByPriority));
        }

        [Fact]
        public void NormalStateMatchesOnlyCodeZero()
        {
            Assert.Same(Normal, States.PriorityState(0, ByPriority));
            // Code 1 matches no mask in the list, so the result is null rather than Normal.
            Assert.Null(States.PriorityState(1, ByPriority));
        }

        [Fact]
        public void PriorityStateOfAnEmptyOrMissingListIsNull()
        {
            Assert.Null(States.PriorityState(256, new List<StatusPoint>()));
            Assert.Null(States.PriorityState(256, null));
        }

        [Fact]
        public void AllStatesOfACodeLeaveNormalOutUnlessAsked()
        {
            Assert.Equal(new[] { Invalid, High }, States.AllStates(16 | 32 | 256, ByPriority));
            // With includeNormal, the zero mask is listed even though the code is not zero.
            Assert.Equal(new[] { Invalid, High, Normal }, States.AllStates(16 | 32 | 256, ByPriority, includeNormal: true));
            Assert.Empty(States.AllStates(0, new List<StatusPoint>()));
        }

        [Fact]
        public void AllStatesStopAtAnItemThatIsNoStatusPoint()
        {
            var items = new List<object> { High, "not a state", Invalid };
            // Walking the list ends at the string, so Invalid after it is never reached even
            // though its bits are set.
            Assert.Equal(new object[] { High }, States.AllStates(16 | 32 | 256, items));
        }
    }
}
