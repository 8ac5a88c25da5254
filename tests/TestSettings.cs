using Xunit;

// The tests share one printer (its writable sysLocation), the install folder and, later, UDP 161/162.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
