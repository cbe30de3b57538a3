using Xunit;

// Every test server is the one program in this process, so the collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
