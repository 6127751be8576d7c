using Xunit;

// The Windows Forms tests and the Windows API stand-in's one message queue are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
