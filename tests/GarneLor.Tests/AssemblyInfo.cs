using Xunit;

// The adapter tests share one radio file, and the stand-in air and the histories are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
