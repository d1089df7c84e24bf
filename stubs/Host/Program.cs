// Stand-in for the Android head's main activity: it starts the headless platform (stubs/Platform),
// hands the app its config through App.MyConfigStr, creates App and runs it until standard input
// closes, printing each page shown, the description its view model receives, and each alert with
// the answer given. The config is KnowYourCustomer/MyConfig.json unless a path is given.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using KnowYourCustomer;
using KnowYourCustomer.Stubs.Platform;
using Xamarin.Forms;

var configPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "MyConfig.json");
var platform = HeadlessPlatform.Init(typeof(App).Assembly, typeof(Common.XamarinForms.Platform.Toolkit).Assembly);
var dispatcher = platform.Dispatcher;
dispatcher.VirtualTime = false;
dispatcher.IdleTimeout = Timeout.InfiniteTimeSpan;
dispatcher.MaxVirtualAdvance = Timeout.InfiniteTimeSpan;

platform.PageShown += page =>
{
    Console.WriteLine($"Page: {page.GetType().Name} \"{page.Title}\"");
    if (page.BindingContext is INotifyPropertyChanged viewModel)
    {
        viewModel.PropertyChanged += (sender, e) =>
        {
            if (e.PropertyName == "Description")
            {
                Console.WriteLine($"  {page.GetType().Name} description: {sender.GetType().GetProperty("Description")?.GetValue(sender)}");
            }
        };
    }
};
platform.DialogShown += dialog => Console.WriteLine($"Alert: {dialog.Title}: {dialog.Message}");
platform.DialogAnswered += dialog => Console.WriteLine($"  answered: {dialog.Answer}");

// Input is read on a thread of its own, so that it never holds the dispatcher.
var inputClosed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
new Thread(() =>
{
    while (Console.In.ReadLine() != null)
    {
    }
    inputClosed.TrySetResult(true);
}) { IsBackground = true }.Start();

dispatcher.Run(async () =>
{
    App.MyConfigStr = File.ReadAllText(configPath);
    platform.LoadApplication(new App());
    await inputClosed.Task;
});
