/*
 * Exposes a BIOS event, received through WMIHelper, as a .NET event that carries a
 * CaslEventArgs<T> payload. Register adds the caller's handler and starts listening for the id in
 * nEventId, with WmiNotificationHandler as the callback. UnRegister removes a handler and stops
 * that listening. A derived class supplies nEventId and the handler for each string notification.
 */
using System;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WMISDK;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK
{
    /// <summary>
    /// CaslEventArgs
    /// </summary>
    public class CaslEventArgs<T> : EventArgs
    {
        public CaslEventArgs(T tData)
        {
            Data = tData;
        }

        public T Data { get; set; }
    }

    /// <summary>
    /// EventBase
    /// </summary>
    public abstract class EventBase<T>
    {
        protected EventHandler<CaslEventArgs<T>> CaslEventHandler = null;
        private bool bIsWmiEventRegistered = false;
        protected int nEventId = 0;

        public bool Register(EventHandler<CaslEventArgs<T>> eventHandler)
        {
            bool bRet = false;

            // A second Register before UnRegister returns false and does not add its handler, so
            // the flag makes the two calls alternate.
            if (!bIsWmiEventRegistered)
            {
                // The handler is added first, so an event that arrives as soon as listening starts
                // is not lost.
                CaslEventHandler += eventHandler;

                // The task is not awaited, so Register returns before listening has started, and
                // the helper's int result is dropped.
                Task.Run<int>(async () =>
                {
                    return await WMIHelper.StartBiosEventListeningAsync<int>(new RpcProgressCallback(WmiNotificationHandler), nEventId);
                });

                bIsWmiEventRegistered = true;
                bRet = true;
            }

            return bRet;
        }

        public bool UnRegister(EventHandler<CaslEventArgs<T>> eventHandler)
        {
            bool bRet = false;

            if (bIsWmiEventRegistered)
            {
                CaslEventHandler -= eventHandler;

                Task.Run<int>(async () =>
                {
                    return await WMIHelper.StopBiosEventListeningAsync<int>(nEventId);
                });

                bIsWmiEventRegistered = false;
                bRet = true;
            }

            return bRet;
        }

        protected abstract void WmiNotificationHandler(string szData);
    }
}
