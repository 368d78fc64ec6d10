/*
 * Sends data inserts to a big-data service in the background. Each Insert call only queues a
 * BigDataMessage stamped with this provider's and service's ids. Execute takes one message at a
 * time and sends it as an insertData control through a Subscriber that the constructor connects.
 * Nothing is taken off the queue until StartUp starts the thread. An error reply is logged, and
 * the message is not re-queued.
 */
using System.Collections.Concurrent;

using MelreLio.Logging;
using MelreLio.JsonLib;
using MelreLio.Threads;

namespace MelreLio.ESB
{
    internal class BigData : IntervalThread
    {
        BlockingCollection<BigDataMessage>
            bigDataMessages;

        Subscriber bigDataSubscriber = null;

        string instanceId = "";
        string serviceId = "";

        public BigData(string bigDataServiceName) : base("BigData")
        {
            // The ids are read once here, so every queued message carries the values that were
            // current at construction.
            instanceId = LoginDetails.Get().GetProviderId();
            serviceId = LoginDetails.Get().GetServiceId();
            SetInterval(0);
            bigDataMessages = new BlockingCollection<BigDataMessage>();

            bigDataSubscriber = new Subscriber(null);
            bigDataSubscriber.SetServiceName(bigDataServiceName);
            bigDataSubscriber.Connect();
        }

        public void StartUp()
        {
            StartThread();
        }

        public bool IsConnected()
        {
            return bigDataSubscriber.Connected();
        }

        public override void Execute()
        {
            // Waits up to two seconds for a message; when none arrives, the call returns without
            // sending anything.
            if (bigDataMessages.TryTake(out BigDataMessage bdm, 2000))
            {
                EsbMessage r = bigDataSubscriber.SendControl("insertData", bdm.GetAsJson());
                // A null reply is not logged; only a reply whose params status is something other
                // than ok is reported.
                if (r != null && r.IsError())
                {
                    string reason = r.GetParams().GetString("reason");
                    Log.LogError("error sending data to bigDataService, reason=" + reason);
                }
            }
        }

        /// <summary>
        /// This is the version 1 overload, so BigDataMessage writes id and value keys rather than
        /// objectPath and data.
        /// </summary>
        public void Insert(string table, string id, JsonObject data)
        {
            bigDataMessages.Add(new BigDataMessage(table, id, data, 1, instanceId, serviceId, null));
        }

        public void Insert(string table, string id, JsonObject data, int version)
        {
            bigDataMessages.Add(new BigDataMessage(table, id, data, version, instanceId, serviceId, null));
        }

        public void Insert(string table, string id, JsonObject data, int version, string exactTime)
        {
            bigDataMessages.Add(new BigDataMessage(table, id, data, version, instanceId, serviceId, exactTime));
        }

        /// <summary>
        /// The subscriber connection is closed after the base class tidy-up has run.
        /// </summary>
        public override void TidyUp()
        {
            base.TidyUp();
            bigDataSubscriber.TidyUp();
        }
    }
}
