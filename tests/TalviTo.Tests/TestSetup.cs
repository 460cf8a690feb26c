using Xunit;

// The tests share Mono's registry and the current folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
