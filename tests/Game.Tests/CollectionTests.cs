using Xunit;

public class CollectionTests
{
	[Fact]
	public void PriorityQueueHandsOutTheLowestPriorityFirst()
	{
		PriorityQueue<string, int> queue = new PriorityQueue<string, int>();
		queue.Enqueue("barracks", 5);
		queue.Enqueue("town hall", 1);
		queue.Enqueue("wall", 9);
		queue.ChangePriority("wall", 0);

		Assert.Equal("wall", queue.Dequeue());
		Assert.Equal("town hall", queue.Dequeue());
		Assert.Equal(5, queue.PriorityOf("barracks"));
		queue.Clear();
		Assert.True(queue.Empty);
		Assert.Null(queue.Dequeue());
	}
}
