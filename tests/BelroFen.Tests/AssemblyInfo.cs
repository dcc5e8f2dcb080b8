using Xunit;

// Tests point HOME (the personal folder that settings and databases live in) at their own
// folder, and the process has one HOME: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
