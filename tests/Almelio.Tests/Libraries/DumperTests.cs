using ObjectDumper;
using Xunit;

namespace Almelio.Tests.Libraries
{
    public class DumperTests
    {
        class Node { public string Name { get; set; } public Node Next { get; set; } }

        [Fact]
        public void DumpWritesEachPublicPropertyAndMarksCycles()
        {
            var a = new Node { Name = "a" };
            a.Next = a;
            string dump = Dumper.Dump(a);
            Assert.Contains("Name = \"a\"", dump);
            Assert.Contains("<already>", dump);
        }
    }
}
