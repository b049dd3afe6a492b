/*
 * Tracks one batch of splash downloads started through BundleDownloader, reports readiness and
 * bytes still to fetch, and hands callers a finished job or queues a callback for it. Download
 * aborts and waits out any earlier batch before starting a new one and setting the initialized
 * flag. Until then, most queries return false or zero. The success handler updates counters with
 * Interlocked and, under a lock on the callback dictionary, posts each callback registered for
 * that URL to MainThreadQueue. GetJob takes the same lock when it checks for completion and
 * registers a callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;

public class SplashManager
{
    private string[] splashUrls;
    private long[] splashSizes;
    private BundleDownloader.Job[] splashJobs;
    private BundleDownloader.DownloadControl downloadControl;
    private Dictionary<string, List<Action<string, BundleDownloader.Job>>> callbacks;
    private int total;
    private int progress;
    private bool hasPermission;
    private string downloadFolder;
    private bool isInitialized;

    public SplashManager(string downloadFolder)
    {
        this.downloadFolder = downloadFolder;
    }

    public bool IsReady()
    {
        if (!isInitialized)
            return false;

        // A file that already existed lowers total rather than raising progress. For example, with
        // 3 URLs where 1 already exists and 2 download, total and progress both end at 2.
        return progress == total;
    }

    public bool IsInitialized()
    {
        return isInitialized;
    }

    public long GetDownloadSize()
    {
        if (!isInitialized)
            return 0;

        long result = 0;
        // Adds up the sizes of jobs not yet complete, which relies on sizes being index-aligned
        // with the URLs.
        for (int i = 0; i < splashJobs.Length; i++)
        {
            if (!splashJobs[i].IsComplete)
                result += splashSizes[i];
        }

        return result;
    }

    public void ChangePermission(bool permission)
    {
        hasPermission = permission;

        // The flag is always stored so the next Download applies it, but it is only pushed into
        // the permission array once a control exists.
        if (isInitialized)
        {
            for (int i = 0; i < downloadControl.Permissions.Length; i++)
                downloadControl.Permissions[i] = permission;
        }
    }

    public void Download(string[] urls, long[] sizes)
    {
        // Aborts and waits until no thread of the previous batch is running before the fields are
        // replaced.
        Terminate();
        WaitForTermination();

        splashUrls = urls;
        splashSizes = sizes;
        total = splashUrls.Length;
        progress = 0;
        downloadControl = new BundleDownloader.DownloadControl(1, OnSplashDownloaded, OnSplashFailed, new bool[splashUrls.Length]);
        // A new permission array starts all false, so it is only filled when permission was
        // already granted.
        if (hasPermission)
        {
            for (int i = 0; i < splashUrls.Length; i++)
                downloadControl.Permissions[i] = hasPermission;
        }

        splashJobs = BundleDownloader.Start(downloadFolder, splashUrls, downloadControl);
        isInitialized = true;
    }

    private void OnSplashDownloaded(int index, bool preexisting)
    {
        // An already present file is taken off the total instead of being counted as progress.
        if (preexisting)
            Interlocked.Decrement(ref total);
        else
            Interlocked.Increment(ref progress);

        if (callbacks == null)
            return;

        lock (callbacks)
        {
            string url = splashUrls[index];

            if (callbacks.ContainsKey(url))
            {
                List<Action<string, BundleDownloader.Job>> callbackList = callbacks[url];
                foreach (Action<string, BundleDownloader.Job> callback in callbackList)
                {
                    MainThreadQueue.Enqueue(() =>
                    {
                        callback(url, splashJobs[index]);
                    });
                }
                // Clearing the list after queuing means each registered callback fires only once.
                callbackList.Clear();
            }
        }
    }

    private void OnSplashFailed(int index, Exception ex)
    {
        DBG.Log("Failed to download splash at " + splashUrls[index], DBG.LogSeverity.ERROR);
        // One failed URL aborts the whole batch.
        downloadControl.Abort();
    }

    public bool GetJob(string url, Action<string, BundleDownloader.Job> onComplete, out BundleDownloader.Job job)
    {
        job = null;
        // The index is -1 when there is no batch or the URL is not in it. The callback is still
        // stored under the URL, so a later batch containing that URL will fire it.
        int index = splashUrls != null ? Array.IndexOf(splashUrls, url) : -1;
        if (callbacks == null)
            callbacks = new Dictionary<string, List<Action<string, BundleDownloader.Job>>>();

        lock (callbacks)
        {
            if (splashJobs != null && index >= 0 && splashJobs.Length > index && splashJobs[index] != null && splashJobs[index].IsComplete)
            {
                job = splashJobs[index];
                return true;
            }
            else
            {
                List<Action<string, BundleDownloader.Job>> callbackList;
                if (callbacks.ContainsKey(url))
                {
                    callbackList = callbacks[url];
                }
                else
                {
                    callbackList = new List<Action<string, BundleDownloader.Job>>();
                    callbacks[url] = callbackList;
                }

                // Skips null and duplicate delegates, but an empty list is still created for the
                // URL.
                if (onComplete != null && !callbackList.Contains(onComplete))
                    callbackList.Add(onComplete);
            }
        }

        return false;
    }

    public void Terminate()
    {
        if (!isInitialized)
            return;

        downloadControl.Abort();
    }

    private void WaitForTermination()
    {
        if (!isInitialized)
            return;

        // Polls every 10 ms with no timeout.
        while (downloadControl.RunningThreads > 0)
        {
            Thread.Sleep(10);
        }
    }
}
