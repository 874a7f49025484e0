using Xunit;

// The tests start the suite's programs and load its plug-in assemblies, which Mono does not do
// safely from several test threads at once: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
