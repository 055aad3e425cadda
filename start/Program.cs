// Console start of the kiosk, joined as the full product's window joins ApplicationService: it
// prints the link on every new session and the other application states as they come, prints each
// command the phone sends, and runs until standard input ends or Ctrl+C.
using System;
using System.IO;
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Services;
using Newtonsoft.Json;

// The services find Configs/ in the working folder.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
var application = ApplicationService.Instance;
application.StateChangeEvent += async (sender, state) =>
{
    if (state == ApplicationState.NewSessionStart)
        Console.WriteLine($"Link: {await application.GetCurrentUrl()}");
    else
        Console.WriteLine($"State: {state}");
};
application.ReceivedCommandEvent += (sender, e) => Console.WriteLine($"Command: {JsonConvert.SerializeObject(e.Command)}");

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (sender, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};
_ = Task.Run(() =>
{
    while (Console.ReadLine() != null)
    {
    }
    stopped.TrySetResult();
});

await application.Initialize();
await application.Start();
await stopped.Task;
await application.Stop();
