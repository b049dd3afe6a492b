/// <summary>
/// Names the transport queues. NULL is zero and so is the default value.
/// </summary>
public enum ServerTransportQueueType
{
	NULL,
	CHAT,
	SYNC,
	GAME_ACTIONS,
};
