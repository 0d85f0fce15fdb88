using Xunit;

// The game keeps static state (singletons, authorities, loaders): every test runs in one collection, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
