/*
 * Reads and writes the privacy panel state through BIOS source 59. GetState reads four bytes,
 * names byte 0 with CaslSdkHelper.ConvertPrivacyPanelStateToString and wraps the name in a small
 * XML document. SetState looks for the code whose name matches and writes it. GetState gives false
 * on a failed command or any exception and leaves szState untouched.
 */
using System;
using System.Xml;
using Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Commands
{
    public class PrivacyPanel
    {
        /// <summary>
        /// Returns XML whose root holds Output/Data/State, the state named as
        /// ConvertPrivacyPanelStateToString names it.
        /// </summary>
        public bool GetState(ref string szState)
        {
            bool status = false;
            byte[] outdata;

            try
            {
                // Only byte 0, the state, is used; the visibility and control bytes are read but
                // dropped.
                if (BiosCommand.Execute(Constants.BIOS_COMMAND_READ, Constants.BIOS_SOURCE_PRIVACY_PANEL, null, 4, out outdata))
                {
                    XmlDocument xmlDocioOutput = new XmlDocument();
                    xmlDocioOutput.AppendChild(xmlDocioOutput.CreateXmlDeclaration("1.0", "UTF-8", null));

                    // The root is in a namespace while the children are created without one, so
                    // they serialize with xmlns="" and match by plain name.
                    XmlNode root = xmlDocioOutput.CreateElement("GetPrivacyPanelStateOutput", "schemas-hp-com.casl");
                    xmlDocioOutput.AppendChild(root);
                    XmlNode outputNode = xmlDocioOutput.CreateElement("Output");
                    root.AppendChild(outputNode);
                    XmlNode dataNode = xmlDocioOutput.CreateElement("Data");
                    outputNode.AppendChild(dataNode);

                    XmlNode node = xmlDocioOutput.CreateElement("State");
                    node.InnerText = CaslSdkHelper.ConvertPrivacyPanelStateToString(outdata[0]);
                    dataNode.AppendChild(node);

                    szState = xmlDocioOutput.OuterXml;
                    status = true;
                }
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// Writes the state code whose name (as GetState gives it, in any case) is szState; false
        /// for a name no state code has, such as "Invalid".
        /// </summary>
        public bool SetState(string szState)
        {
            // Tries codes 0 to 255 in order and writes the first whose name matches, so when two
            // codes share a name the lower one wins.
            for (int nState = 0; nState <= 0xFF; nState++)
            {
                string szName = CaslSdkHelper.ConvertPrivacyPanelStateToString(nState);
                if (szName != "Invalid" && string.Equals(szName, szState, StringComparison.OrdinalIgnoreCase))
                {
                    byte[] inbuffer = new byte[4];
                    CaslSdkHelper.ConvertWordToBytes((ulong)nState, inbuffer);

                    byte[] outdata;
                    // An output size of 0: only the command's success is returned.
                    return BiosCommand.Execute(Constants.BIOS_COMMAND_WRITE, Constants.BIOS_SOURCE_PRIVACY_PANEL, inbuffer, 0, out outdata);
                }
            }

            return false;
        }
    }
}
