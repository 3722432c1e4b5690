/*
 * Checks the text that ObjectDumper's Dumper produces for three small in-memory graphs: a node
 * that points at itself, a bag holding an array, a null string and a getter that throws, and a
 * chain of twelve objects linked only through private fields. Each test only looks for substrings
 * in the returned dump, so the layout around them is free to change.
 */
using System;
using ObjectDumper;
using Xunit;

namespace Almelio.Tests.Libraries
{
    public class DumperTests
    {
        class Node { public string Name { get; set; } public Node Next { get; set; } }

        class Bag
        {
            public int[] Items { get; set; }
            public string Missing { get; set; }
            /// <summary>
            /// The getter always throws, so the dump has to catch the error for this one property
            /// and still write the others.
            /// </summary>
            public int Broken { get { throw new InvalidOperationException(); } }
        }

        class Link { private Link next; public Link(Link next) { this.next = next; } }

        [Fact]
        public void DumpWritesEachPublicPropertyAndMarksCycles()
        {
            var a = new Node { Name = "a" };
            // The node now points at itself, so dumping Next reaches a again; the dump must print
            // the <already> marker there instead of recursing without end.
            a.Next = a;
            string dump = Dumper.Dump(a);
            Assert.Contains("Name = \"a\"", dump);
            Assert.Contains("<already>", dump);
        }

        [Fact]
        public void DumpListsItemsNullsAndGetterErrors()
        {
            string dump = Dumper.Dump(new Bag { Items = new[] { 7, 8 } });
            Assert.Contains("Items[1] = 8 (System.Int32)", dump);
            Assert.Contains("Missing = null (System.String)", dump);
            Assert.Contains("An error occured while dumping property Broken", dump);
        }

        [Fact]
        public void DumpPrivateFieldsStopsAtTheDepthLimit()
        {
            Link chain = null;
            // Each pass wraps the chain built so far, so twelve passes give twelve nested links,
            // deeper than the test expects the PrivateFields dump to follow before it prints
            // <more...>.
            for (int i = 0; i < 12; i++)
                chain = new Link(chain);
            string dump = Dumper.Dump(chain, Dumper.DumpStyle.PrivateFields);
            Assert.Contains(" | next (", dump);
            Assert.Contains("<more...>", dump);
        }
    }
}
