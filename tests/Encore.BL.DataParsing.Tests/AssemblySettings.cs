using Xunit;

// The database stand-in is one shared store, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
