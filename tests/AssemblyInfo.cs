using Xunit;

// The SQLite files and the stand-in are shared: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
