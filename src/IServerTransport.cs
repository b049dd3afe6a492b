/*
 * Transport layer under the server contract: requests travel as ServerTransportData and answers
 * come back through ServerCallbacks. InitTransport returns a bool for success and takes a timeout
 * handler. It also reports queue sizes, latency and timing lag.
 */
using System;
using UnityEngine;

public interface IServerTransport
{
    bool InitTransport(ServerInitValues initValues, Action<TimeoutRequestModel> OnTimeout);
    void CloseTransport();
    void Reset();
    void Update();

    void ClearAuthCache();
    void EnqueueRequest(ServerTransportData data, ServerCallbacks confirmationCallback);
    void EnqueueRequestAbsolute(ServerTransportData data, ServerCallbacks confirmationCallback);
    void SendRequest(ServerTransportData data, ServerCallbacks callback, bool s3 = false, bool absolute = false);
    void SetDataReceivedCallback(ServerCallbacks callback);
    void SendAbsoluteRequest(ServerTransportData data, ServerCallbacks callback);

    void SendAnalyticsRequest(ServerTransportData data, ServerCallbacks callback);
    void SplunkLog(ServerTransportData data, ServerCallbacks callback);
    void SyncRequest(ServerTransportData data, ServerCallbacks callback);

    string GetErrorLog();
    string GetErrorType();

    float GetWallTimeBehind();
    float GetCPUTimeBehind();
    float GetSyncDelta();

    int GetQueueSize();
    /// <summary>
    /// Counts only the queue of the given ServerTransportQueueType.
    /// </summary>
    int GetQueueSize(ServerTransportQueueType type);

    int GetLastResponseTimeMilliseconds();
    double GetMedianLatency();
}
