using Xunit;

// The Unity stand-in, the engine buffers and the symbol table are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
