using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using taltaVel.CeeWriter;
using System.Text.RegularExpressions;

namespace taltaVel.CeeWriter
{
    /// <summary>
    /// L2 Left Nav: Record the touch poiint info on user's clicking each item
    /// </summary>
    public class L2RecordTouchPointInfo
    {
        // UI Triggered Events
        public static void OnSelectionChanged(object sender, RoutedEventArgs e)
        {           
            // Get the current L2 operation
            ListView ceeView = sender as ListView;
            // The handler can be wired to any control, and anything that is not a ListView records
            // nothing.
            if (ceeView != null)
            {
                // Items are XmlElement only when the list is bound to XML data. Any other item
                // type leaves the text empty, but the click is still recorded.
                XmlElement ceeElement = ceeView.SelectedItem as XmlElement;
                string touchPointText = string.Empty;
                // Get correspond panel's comment of the selected item
                if (null != ceeElement && !string.IsNullOrEmpty(ceeElement.InnerXml))
                {
                    // Use regular expression to extract comment brace around Head label.
                    Regex regex = new Regex(
                        "<Header[^>]*>(.*?)</Header>",
                        RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

                    // InnerXml is matched, not InnerText, because the label is kept inside an XML
                    // comment within the Header element, which InnerText would drop.
                    Match match = regex.Match(ceeElement.InnerXml);
                    if (match.Success && null != match.Value)
                    {
                        touchPointText = match.Value;
                        // For "<Header><!--Label-->Text</Header>", splitting on the comment
                        // markers gives "<Header>", "Label" and "Text</Header>". The second piece
                        // is the comment body.
                        string[] ret = touchPointText.Split(new string[] { "<!--", "-->" }, System.StringSplitOptions.RemoveEmptyEntries);
                        if( (1 < ret.Length) && !string.IsNullOrEmpty(ret[1]))
                        {
                            touchPointText = ret[1];
                        }
                        else
                        {
                            // With no comment body, only the outer Header tags and comment markers
                            // are removed. A Header tag that has attributes keeps its opening tag.
                            touchPointText = touchPointText.Replace("<Header>", "");
                            touchPointText = touchPointText.Replace("</Header>", "");
                            touchPointText = touchPointText.Replace("<!--", "");
                            touchPointText = touchPointText.Replace("-->", "");
                        }
                    }
                }
               
                // Without a Tag there is no sub-feature to file the click under, so nothing is
                // recorded.
                if (null != ceeView.Tag)
                {
                    RecordTouchPointInfo(touchPointText, ceeView.Tag.ToString());
                }
            }
        }

        // Recordclicking info into TouchPoint
        private static void RecordTouchPointInfo(string touchPointText, string subFeature)
        {
            // A new element is built for every click, and the shared manager gets its Feature and
            // SubFeature set just before tracking. Both are stored on the manager, so they must be
            // set before TrackCeement.
            CTrackElementInfo element = new CTrackElementInfo();
            CeeManager ceeManager = CeeManager.GetInstance();

            // This fixed touch point name, together with the "L2 Left Pane Text" key, is what
            // separates left-pane clicks from launch-link clicks in the log.
            element.TouchPoint = "L2 Left Pane Navigation Item";
            element.Action = ActionType.Click;
            element.TrackTimestamp = DateTime.Now;
            element.ElementType = typeof(Window).Name;
            element.KeyValuePairs.Add("L2 Left Pane Text", touchPointText);

            ceeManager.Feature = "MainFrame";
            if (string.IsNullOrEmpty(subFeature))
            {
                // An empty sub-feature is stored as "None", so the log never holds an empty value.
                subFeature = "None";
            }
            ceeManager.SubFeature = subFeature;
            ceeManager.TrackCeement(element, false);
        }

        /// <summary>
        /// Track OEM / Morpheus touchpoint to track the start app, from ActionParm
        /// </summary>
        /// <param name="actionParm">ActionParm which stored in Morpheus or OEM (OEM need set it self)</param>
        /// <param name="feature">Gagdet feature: Printer, Filetransfer, Backup etc</param>
        /// <param name="subFeature">Current item's subfeature</param>
        public static void RecordTouchPointInfo(string actionParm, string feature, string subFeature)
        {
            CTrackElementInfo element = new CTrackElementInfo();
            CeeManager ceeManager = CeeManager.GetInstance();

            // This must run before the Feature check below, because it can replace the caller's
            // feature through the ref parameter.
            element.TouchPoint = GetLaunchPointWithActionParm(actionParm, ref feature);
            element.Action = ActionType.Click;
            element.TrackTimestamp = DateTime.Now;
            element.ElementType = typeof(Window).Name;

            if (string.IsNullOrEmpty(feature))
            {
                // Let it be Gadget, so we can see it in Gadget tab
                feature = "Gadget";
            }
            ceeManager.Feature = feature;

            // The comparison relies on GetLaunchPointWithActionParm returning exactly this string
            // for privacy links. Changing either string on its own breaks the rule.
            if (string.IsNullOrEmpty(subFeature) || "IXVEVO Online Privacy Statement" == element.TouchPoint)
            {
                // When no subFeature, set proposal be promotion
                // Alwasy set IXVEVO Privacy link to Promotion
                subFeature = "Promotion";
            }
            ceeManager.SubFeature = subFeature;
            ceeManager.TrackCeement(element, false);
        }

        /// <summary>
        /// Track OEM / Morpheus touchpoint to track the start app, from ActionParm
        /// </summary>
        /// <param name="actionParm">ActionParm which stored in Morpheus or OEM (OEM need set it self)</param>
        /// <param name="feature">Gagdet feature: Printer, Filetransfer, Backup etc</param>
        /// <param name="subFeature">Current item's subfeature</param>
        /// <param name="actionParmXml">Additional info of actionparm</param>
        public static void RecordTouchPointInfo(string actionParm, string feature, string subFeature, XmlElement actionParmXml)
        {
            CTrackElementInfo element = new CTrackElementInfo();
            CeeManager ceeManager = CeeManager.GetInstance();

            // Same ordering as the three-argument overload: the feature may be replaced here,
            // before the empty check.
            element.TouchPoint = GetLaunchPointWithActionParm(actionParm, ref feature);
            element.Action = ActionType.Click;
            element.TrackTimestamp = DateTime.Now;
            element.ElementType = typeof(Window).Name;
            // This entry is an empty string when the XML has no parent or no comment.
            element.KeyValuePairs.Add("Additional Info", ProcessActionParmXml(actionParmXml));
            element.KeyValuePairs.Add("TouchPoint Link", actionParm);

            if (string.IsNullOrEmpty(feature))
            {
                // Let it be Gadget, so we can see it in Gadget tab
                feature = "Gadget";
            }
            ceeManager.Feature = feature;

            if (string.IsNullOrEmpty(subFeature) || "IXVEVO Online Privacy Statement" == element.TouchPoint)
            {
                // When no subFeature, set proposal be promotion
                // Alwasy set IXVEVO Privacy link to Promotion
                subFeature = "Promotion";
            }
            ceeManager.SubFeature = subFeature;
            ceeManager.TrackCeement(element, false);
        }

        // Process the actionparm Xml. 
        // XmlDocument cannot contain more than one root element, so we have to use string to get the actionparm additional info
        // The ActionParm Additional Info as :
        /*
         * <System-Props>
         *  <!--Build the Common comment-->
         *  <ActionParm>
         *      <HP_DST_Comment></HP_DST_Comment>
         *      
         *      <Category>Common</Category>
         *      <GUID>{EDAB78B1-2DDB-47ce-B3FB-3E60E6B7E811}</GUID>
         *      <HP_ShowForModels>notebook</HP_ShowForModels>
		 *      <HP_SKU_ID>LL439AV;XN257AA</HP_SKU_ID>
         *      <Icon>icons/help.png</Icon>
         *     <Name >Get Assistance</Name>
         *     <Description >IXVEVO Help and Support</Description>
         *     <ActionParm >mshelp=, 266 , 177/HP_Support_Assistant_for_HP_ProtectTools.aspx</ActionParm>
         *     <HP_Order>2</HP_Order>
         * </ActionParm>
         * </System-Props>
         */
        private static string ProcessActionParmXml(XmlElement actionParmXml)
        {
            // The result is empty when the element is null, has no parent, or its parent holds no
            // comment or text.
            string keyvalue = string.Empty;

            // Use regular expression to extract comment brace around actionParm label.
            if (null != actionParmXml && null != actionParmXml.ParentNode)
            {
                // The pattern requires a '>' inside the comment before the captured part. A plain
                // comment such as "<!--Label-->" with no '>' in it does not match, and falls
                // through to the split below.
                Regex regex = new Regex(
                    "<!--[^>]*>(.*?)-->",
                    RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

                // The parent's InnerXml is searched because the comment is a sibling of the
                // ActionParm element, not a child of it.
                Match match = regex.Match(actionParmXml.ParentNode.InnerXml);
                if (match.Success && null != match.Value)
                {
                    keyvalue = match.Value;
                    // Comment markers are turned into square brackets, so "<!--x-->" becomes "[ x
                    // ]".
                    keyvalue = keyvalue.Replace("<!--", "[ ");
                    keyvalue = keyvalue.Replace("-->", " ]");
                }
                // Try another way to do this
                else if (!string.IsNullOrEmpty(actionParmXml.ParentNode.InnerXml))
                {
                    // <HP_DST_Comment><!--HP_Job_HelpAndSupport-->IXVEVO Support Assistant Provider Path</HP_DST_Comment>,
                    string[] ret = actionParmXml.ParentNode.InnerXml.Split(new string[] { "<!--", "-->" }, System.StringSplitOptions.RemoveEmptyEntries);
                    // Only the first piece is kept. When the parent's markup does not start with a
                    // comment, this piece is the leading markup, not a comment body.
                    if (0 < ret.Length && !string.IsNullOrEmpty(ret[0]))
                    {
                        keyvalue = "[ " + ret[0] + " ]";
                    }
                }
            }

            return keyvalue;
        }

        // Convert the raw actionparm to readable string
        private static string GetLaunchPointWithActionParm(string actionParm, ref string feature)
        {
            // Null or empty input gets a fixed placeholder, and the feature is left unchanged.
            if (string.IsNullOrEmpty(actionParm))
            {
                return "unable to determine touch point";
            }

            // Check known URLs to identify touchpoint 
            if (actionParm.ToLowerInvariant() == "morpheus.contentandofferupdates.popup.content.xml")
            {
                return "Provided by IXVEVO over the Internet"; // Default Partner 
            }
            if (actionParm.ToLowerInvariant().Contains("privacy.html") || actionParm.ToLowerInvariant().Contains("privacystatement"))
            {
                return "IXVEVO Online Privacy Statement";
            }
            if (actionParm.ToLowerInvariant().Contains("addprinter"))
            {
                feature = "Printer Gadget";
                return "Launch the Windows printers utility";
            }
            if (actionParm.ToLowerInvariant().Contains("migwiz.exe"))
            {
                feature = "FileTransfer Gadget";
                return "Get started transferring your files now";
            }
            if (actionParm.ToLowerInvariant().Contains("sdclt.exe"))
            {
                feature = "Backup Gadget";
                return "Launch Windows Backup";
            }
            if (actionParm.ToLowerInvariant().Contains("recoverymgr.exe") || actionParm.ToLowerInvariant().Contains("hprecoverymanager"))
            {
                feature = "Backup Gadget";
                return "Launch IXVEVO Recovery Manager";
            }
            if (actionParm.ToLowerInvariant().Contains("hpsf.exe") || actionParm.ToLowerInvariant().Contains("hpactivesupport"))
            {
                feature = "Get Assistance Gadget";
                return "Start IXVEVO Support Assistant";
            }
            if (actionParm.ToLowerInvariant().Contains("hp_support_assistant"))
            {
                feature = "Get Assistance Gadget";
                return "Learn more about IXVEVO Support Assistant";
            }
            if (actionParm.ToLowerInvariant().Contains("mode=getonline"))
            {
                feature = "Internet Gadget";
                return "Set up a connection";
            }

            // Anything not recognized is recorded as the raw action parameter, and the feature is
            // left unchanged.
            return actionParm;	// Use raw actionparm as TouchPoint
        }
    }
}
