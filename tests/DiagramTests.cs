using Xunit;

// The Unity stand-in, the engine buffers and the symbol table are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace asi.Tests
{
	public class DiagramTests
	{
		[Fact]
		public void AddObjectCreatesEachNamedObjectWithItsSize()
		{
			lorvenor.asi a = new lorvenor.asi();
			byte[] none = null;
			uint[] num = new uint[128];
			uint n = 0;
			Assert.True(a.AddObject(Designs.oneobject("coil.aco"), ref none, ref num, ref n, false, false));
			Assert.True(a.AddObject(Designs.oneobject("contact.aco"), ref none, ref num, ref n, false, false));
			Assert.Equal(2, a.GetObjectNumber());
			Assert.Equal("asi_coil", a.asiobjs[0].GetType().Name);
			Assert.Equal("asi_contact", a.asiobjs[1].GetType().Name);
			uint dx = 0, dy = 0;
			Assert.True(a.GetObjectSize(0, ref dx, ref dy));
			Assert.Equal((70u, 70u), (dx, dy));
			Assert.True(a.GetObjectSize(1, ref dx, ref dy));
			Assert.Equal((70u, 40u), (dx, dy));
		}
	}
}
