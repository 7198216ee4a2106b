/*
 * Turns JSON notifications whose "eventId" equals 20 into an XML string and raises
 * CaslEventHandler with it. WmiNotificationHandler parses the JSON, reads "eventData" as a 64-bit
 * value and hands it to ConvertEventDataToXml, which splits out three byte fields. The event is
 * raised only when that conversion succeeds, and every parse or conversion error is swallowed.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Events
{
    public class PrivacyPanelEvent : EventBase<string>
    {
        public PrivacyPanelEvent()
        {
            nEventId = 20;
        }

        /// <summary>
        /// Builds a PrivacyPaneEventOutput document with State, Visibility and Control under
        /// Output/Data. szEventData is written only on success, so on false it keeps its prior
        /// value.
        /// </summary>
        bool ConvertEventDataToXml(UInt64 ulEventData, ref string szEventData)
        {
            bool bResult = true;
            try
            {
                // Bits 0-7 hold the state, bits 8-15 the visibility and bits 16-23 the control
                // flag, and higher bits are ignored. For 0xFF01FE the state is 254 ("On"), the
                // visibility is 1 and the control is 0xFF ("Invoke").
                UInt64 ulState = ulEventData & 0xFF;
                UInt64 ulVisibility = (ulEventData >> 8) & 0xFF;
                UInt64 ulControl = (ulEventData >> 16) & 0xFF;

                XmlDocument xmlDocioOutput = new XmlDocument();
                XmlNode rootNode = xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocioOutput.AppendChild(rootNode);

                XmlNode docNode = xmlDocioOutput.CreateElement("PrivacyPaneEventOutput", "schemas-hp-com.casl");
                xmlDocioOutput.AppendChild(docNode);
                XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                docNode.AppendChild(outputNode);

                XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                outputNode.AppendChild(dataNode);

                XmlNode node = xmlDocioOutput.CreateElement("State");
                node.InnerText = CaslSdkHelper.ConvertPrivacyPanelStateToString((int)ulState);
                dataNode.AppendChild(node);

                node = xmlDocioOutput.CreateElement("Visibility");
                node.InnerText = ulVisibility.ToString();
                dataNode.AppendChild(node);

                node = xmlDocioOutput.CreateElement("Control");
                // Only the exact value 0xFF maps to Invoke; every other control byte, including 0,
                // is reported as None.
                if (ulControl == 0xFF)
                {
                    node.InnerText = "Invoke";
                }
                else
                {
                    node.InnerText = "None";
                }
                dataNode.AppendChild(node);

                szEventData = xmlDocioOutput.OuterXml;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        protected override void WmiNotificationHandler(string szData)
        {
            try
            {
                JObject jsonObject = JObject.Parse(szData);
                if ((null != jsonObject) && jsonObject.HasValues && ((jsonObject["eventId"]).ToString() == nEventId.ToString()))
                {
                    string szNotificationData = string.Empty;
                    if (ConvertEventDataToXml(jsonObject["eventData"].ToObject<UInt64>(), ref szNotificationData))
                    {
                        CaslEventHandler?.Invoke(this, new CaslEventArgs<string>(szNotificationData));
                    }
                }
            }
            catch
            {

            }
        }
    }
}
