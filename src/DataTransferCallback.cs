/// <summary>
/// Delegate type for callbacks that receive one ServerTransportData and return nothing.
/// </summary>
public delegate void DataTransferCallback(ServerTransportData data);
