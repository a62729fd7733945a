using Xunit;

// The program keeps its state in statics (the signed-in account, the server address),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
