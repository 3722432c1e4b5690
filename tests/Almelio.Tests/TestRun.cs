using Xunit;

// The tests share process-wide state (SimpleIoc.Default, the app's settings, the registry under the run's HOME),
// so their collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
