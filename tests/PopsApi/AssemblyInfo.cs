using Xunit;

// The wrapper keeps its pending tasks in a static table and the engine stand-in is one process-wide
// world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
