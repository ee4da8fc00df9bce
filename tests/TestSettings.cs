using Xunit;

// The parts keep their state in static classes (timers, cached connection strings, settings),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
