using Xunit;

// Several tests write the same HKLM keys, and the Logger's file is shared, so they run one at a
// time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
