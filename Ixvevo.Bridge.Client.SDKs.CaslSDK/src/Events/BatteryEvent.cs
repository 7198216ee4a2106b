/*
 * Raises CaslEventHandler with the integer "eventData" of each JSON notification whose "eventId"
 * matches 24, the id set in the constructor. Malformed JSON, a missing field or a non-integer
 * value is dropped by the empty catch.
 */
using Newtonsoft.Json.Linq;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Events
{
    public class BatteryEvent : EventBase<int>
    {
        public BatteryEvent()
        {
            nEventId = 24;
        }

        protected override void WmiNotificationHandler(string szData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(szData);
                if ((null != jsonObject) && jsonObject.HasValues && ((jsonObject["eventId"]).ToString() == nEventId.ToString()))
                {
                    CaslEventHandler?.Invoke(this, new CaslEventArgs<int>(jsonObject["eventData"].ToObject<int>()));                
                }
            }
            catch
            {

            }
        }
    }
}
