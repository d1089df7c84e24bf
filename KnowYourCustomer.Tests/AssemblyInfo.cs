using Xunit;

// The app and Xamarin.Forms keep their state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
