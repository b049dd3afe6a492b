/*
 * Checks the ordering and priority changes of PriorityQueue and TrackingPool's cycle of handing
 * out, resetting and reusing objects.
 */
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
		// Lowering wall from 9 to 0 puts it ahead of town hall at 1, so it is dequeued first.
		queue.ChangePriority("wall", 0);

		Assert.Equal("wall", queue.Dequeue());
		Assert.Equal("town hall", queue.Dequeue());
		Assert.Equal(5, queue.PriorityOf("barracks"));
		queue.Clear();
		Assert.True(queue.Empty);
		// An empty queue gives null from Dequeue rather than throwing.
		Assert.Null(queue.Dequeue());
	}

	[Fact]
	public void TrackingPoolResetsAndReusesReturnedObjects()
	{
		int resets = 0;
		TrackingPool<System.Text.StringBuilder> pool = new TrackingPool<System.Text.StringBuilder>(
			() => new System.Text.StringBuilder(), sb => { sb.Clear(); resets++; });
		System.Text.StringBuilder first = pool.Acquire();
		first.Append("used");
		pool.Acquire();
		Assert.Equal(2, pool.UsedCount);

		pool.Return(first);
		Assert.Equal(1, resets);
		// The returned builder is handed out again, already emptied by the reset.
		Assert.Same(first, pool.Acquire());
		Assert.Equal(0, first.Length);

		pool.ReturnAll();
		Assert.Equal(0, pool.UsedCount);
		// ReturnAll brings both acquired builders back, leaving none in use and two available.
		Assert.Equal(2, pool.AvailableCount);
	}
}
