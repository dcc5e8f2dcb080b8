/*
 * Checks SVG_Parser's static string-rewriting helpers. Each test passes a small SVG fragment and
 * compares the exact text returned, including any leftover spaces. The tests share no state and
 * need no call order.
 */
using System.Collections.Generic;
using SellaNor.SvgValidator;
using Xunit;

namespace BelroFen.Tests
{
    public class SvgParserTests
    {
        [Fact]
        public void EliminarContenidoRemovesEachPairInTurn()
        {
            // Pairs are applied in list order, and each one removes every block from its start
            // marker to its end marker. Both script blocks and the comment go, leaving
            // "<svg><rect/></svg>".
            var pairs = new List<string[]> { new[] { "<script", "</script>" }, new[] { "<!--", "-->" } };
            Assert.Equal("<svg><rect/></svg>",
                SVG_Parser.EliminarContenido(pairs, "<svg><script>a()</script><!-- c --><rect/><script>b()</script></svg>"));
        }

        [Fact]
        public void EliminarContenidoKeepsThePairsDoneBeforeABadOne()
        {
            // The middle entry has only a start marker. The expected text shows the first pair's
            // block removed while "<b>" and "<c>" stay, so work stops at that entry and the result
            // so far is returned.
            var pairs = new List<string[]> { new[] { "<a>", "</a>" }, new[] { "<b>" }, new[] { "<c>", "</c>" } };
            Assert.Equal("<b>2</b><c>3</c>", SVG_Parser.EliminarContenido(pairs, "<a>1</a><b>2</b><c>3</c>"));
        }

        [Fact]
        public void EliminarComandoRemovesBackToBackBlocksAndLeavesAStartWithNoEnd()
        {
            // The two adjacent complete blocks are removed, leaving "ab". The final "<s>3" has no
            // end marker and stays as it is.
            Assert.Equal("ab<s>3", SVG_Parser.EliminarComando("<s>", "</s>", "a<s>1</s><s>2</s>b<s>3"));
        }

        [Fact]
        public void EliminarDobleCabeceraKeepsOnlyTheFirstHeaderAndOneClosingTag()
        {
            // The first svg header keeps its attributes, and the nested header is dropped together
            // with one of the two closing tags.
            Assert.Equal("<?xml?><svg a>x</svg>", SVG_Parser.EliminarDobleCabecera("<?xml?><svg a><svg b>x</svg></svg>"));
            // With three nested headers, two are dropped along with two of the three closing tags.
            Assert.Equal("<svg a>x</svg>", SVG_Parser.EliminarDobleCabecera("<svg a><svg b><svg c>x</svg></svg></svg>"));
        }

        [Fact]
        public void FormatearComillasUnquotesEveryUrl()
        {
            // Every url("…") loses its inner quotes, not just the first.
            Assert.Equal("<a f='url(#g)'/><b f='url(#g)'/>", SVG_Parser.FormatearComillas("<a f='url(\"#g\")'/><b f='url(\"#g\")'/>"));
        }

        [Fact]
        public void FormatearComillasReturnsTheInputWhenAUrlIsNotClosed()
        {
            // The second url is never closed, so the whole input comes back unchanged, including
            // the first url that was well-formed.
            const string svg = "<a f='url(\"#g\")'/><c f='url(\"#h'/>";
            Assert.Equal(svg, SVG_Parser.FormatearComillas(svg));
        }

        [Fact]
        public void ComprobarContenedoresWrapsTheContentInOneGroup()
        {
            // With no group present, one is opened with a "Layer 1" title. An existing group is
            // replaced by a bare "<g>" without its id, and no title is added.
            Assert.Equal("<svg a><g><title>Layer 1</title><rect/></g></svg>", SVG_Parser.ComprobarContenedoresYTamanios("<svg a><rect/></svg>"));
            Assert.Equal("<svg a><g><rect/></g></svg>", SVG_Parser.ComprobarContenedoresYTamanios("<svg a><g id=\"x\"><rect/></g></svg>"));
        }

        [Fact]
        public void ComprobarContenedoresWithNoClosingTagOnlyOpensTheGroup()
        {
            // Without "</svg>" there is no place to add "</g>", so the group is left open.
            Assert.Equal("<svg a><g><title>Layer 1</title><rect/>", SVG_Parser.ComprobarContenedoresYTamanios("<svg a><rect/>"));
        }

        [Fact]
        public void EliminarStyleTurnsInlineStylesIntoAttributes()
        {
            // 1.5em becomes 18px, which is 12px per em. Each ";"-separated declaration becomes an
            // attribute, and the "-inkscape-" one is dropped.
            Assert.Equal("<text font-size=\"18px\" fill=\"red\"  />",
                SVG_Parser.EliminarStyle("<text style=\"font-size:1.5em;fill:red;-inkscape-font:x\"/>"));
        }

        [Fact]
        public void EliminarStyleCopiesAClassRuleToTheElementWithThatClass()
        {
            const string style = "<style type=\"text/css\">.cls-1 {fill:red}</style>";
            // The style block stays in place. The class rule's fill is added before the element's
            // class attribute.
            Assert.Equal(style + "<rect  fill=\"red\"  class=\"cls-1\"/>", SVG_Parser.EliminarStyle(style + "<rect class=\"cls-1\"/>"));
        }

        [Fact]
        public void EliminarStyleReadsAStyleTagWithNoAttributes()
        {
            const string style = "<style>.cls-1 {fill:red}</style>";
            Assert.Equal(style + "<rect  fill=\"red\"  class=\"cls-1\"/>", SVG_Parser.EliminarStyle(style + "<rect class=\"cls-1\"/>"));
        }

        [Fact]
        public void EliminarStyleCopiesAClassRuleToEveryElementWithThatClass()
        {
            const string style = "<style type=\"text/css\">.cls-1 {fill:red}</style>";
            Assert.Equal(style + "<rect  fill=\"red\"  class=\"cls-1\"/><circle  fill=\"red\"  class=\"cls-1\"/>",
                SVG_Parser.EliminarStyle(style + "<rect class=\"cls-1\"/><circle class=\"cls-1\"/>"));
        }

        [Fact]
        public void ListarPidsCollectsEachPidOnce()
        {
            // Ids come from pid, from "|"-split pids, and from "[#…]" text. Each id appears once,
            // in order of first appearance.
            Assert.Equal(new[] { "P-1", "P-2", "P-3", "P-4" },
                SVG_Parser.ListarPids("<rect pid=\"P-1\"/><g pids=\"P-2|P-3\"/><text>[#P-1 | P-4]</text>"));
            Assert.Empty(SVG_Parser.ListarPids("<rect/>"));
            // Empty input gives null rather than an empty list.
            Assert.Null(SVG_Parser.ListarPids(""));
        }

        [Fact]
        public void QuitarViewBoxRemovesTheAttribute()
        {
            // The viewBox attribute is removed, but the spaces on both sides of it remain.
            Assert.Equal("<svg  width=\"1\">", SVG_Parser.Quitar_ViewBox("<svg viewBox=\"0 0 100.5 50\" width=\"1\">"));
        }
    }
}
