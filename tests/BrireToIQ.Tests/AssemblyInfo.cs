using Xunit;

// The tests share the board stand-in's pty, the app's static settings and one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
