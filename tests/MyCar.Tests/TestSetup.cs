using Xunit;

// The phone and the app hold process-wide state (Application.Current, Device.PlatformServices, the dialogs).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
