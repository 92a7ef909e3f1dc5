using Xunit;

// The engine stand-in is one static world (scene, time, random state), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
