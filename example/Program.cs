// MelreLio's example: a provider of "exampleService" goes active, answers a control request and
// the console, and sends a status; a GenericSubscriber of that service sends both and receives
// the status. Needs the broker and the directory stand-in that stubs/start.sh starts.
using System;
using System.Threading;
using MelreLio.ESB;
using MelreLio.JsonLib;
using MelreLio.Subscribers;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            LoginDetails.Set("localhost", "guest", "guest", "exampleProvider");

            Provider provider = new Provider(request =>
            {
                JsonObject answer = new JsonObject();
                answer.AddString("greeting", "hello " + request.GetParams().GetString("name"));
                return EsbMessage.MakeControlReply("exampleProvider", request, answer);
            });
            Console.WriteLine("provider active: " + provider.TryActive());

            ManualResetEventSlim statusArrived = new ManualResetEventSlim();
            GenericSubscriber subscriber = new GenericSubscriber("exampleService", status =>
            {
                Console.WriteLine("status " + status.GetMessageName() + ": " + status.GetParams());
                statusArrived.Set();
            });
            subscriber.Connect();

            JsonObject request = new JsonObject();
            request.AddString("name", "world");
            Console.WriteLine("reply: " + subscriber.Send("hello", request).GetResult());

            JsonObject command = new JsonObject();
            command.AddString("commandLine", "?");
            Console.WriteLine("console:");
            foreach (string line in subscriber.Send("qqCliCommand", command).GetResult().GetStringArray("result"))
            {
                Console.WriteLine(line);
            }

            JsonObject status = new JsonObject();
            status.AddString("state", "running");
            provider.SendStatusEvent("exampleStatus", status);
            statusArrived.Wait(10000);

            // The library's threads are foreground threads, so the example ends the process.
            Environment.Exit(0);
        }
    }
}
