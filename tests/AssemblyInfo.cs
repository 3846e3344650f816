// The tests share one service stack, farm and directory: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
