using System.Collections.Generic;

/// <summary>
/// One channel of the transport: its waiting requests, in order, and the one request in flight.
/// </summary>
public class ServerTransportRequestQueue
{
	public ServerTransportQueueType queueType;
	public Queue<ServerTransportData> requests = new Queue<ServerTransportData>();
	public ServerTransportData currentRequestInFlight;

	public static ServerTransportRequestQueue Get(ServerTransportQueueType type)
	{
		ServerTransportRequestQueue queue = new ServerTransportRequestQueue();
		queue.queueType = type;
		return queue;
	}
}
