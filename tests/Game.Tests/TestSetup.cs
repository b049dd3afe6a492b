using Xunit;

// The engine stand-in keeps its objects, time and frames in statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
