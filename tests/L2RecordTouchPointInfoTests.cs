/*
 * Reaches the private static helpers of L2RecordTouchPointInfo by reflection. It checks how a
 * launch string maps to a touch-point text and a feature, and how the comment placed before an
 * ActionParm element becomes extra info.
 */
using System.Reflection;
using System.Xml;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    /// <summary>
    /// The rules beneath RecordTouchPointInfo, which itself needs a running WPF Application.
    /// </summary>
    public class L2RecordTouchPointInfoTests
    {
        private static object CallPrivate(string name, object[] args)
        {
            MethodInfo method = typeof(L2RecordTouchPointInfo).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, args);
        }

        private static string[] LaunchPoint(string actionParm, string feature)
        {
            object[] args = new object[] { actionParm, feature };
            // The feature is read back from args[1], where Invoke leaves the value that a ref or
            // out parameter received.
            string touchPoint = (string)CallPrivate("GetLaunchPointWithActionParm", args);
            return new string[] { touchPoint, (string)args[1] };
        }

        [Fact]
        public void ActionParmMapsToTouchPointAndFeature()
        {
            // Matching ignores case, since "AddPrinter" maps here just as a lowercase form does.
            // The printer match also replaces the given feature.
            Assert.Equal(new[] { "Launch the Windows printers utility", "Printer Gadget" }, LaunchPoint("control.exe AddPrinter", "Gadget"));
            // The privacy text is what RecordTouchPointInfo compares to file the link under Promotion.
            Assert.Equal(new[] { "IXVEVO Online Privacy Statement", "Help" }, LaunchPoint("help/Privacy.html", "Help"));
            // An unrecognized string becomes the touch point itself and the feature is kept. An
            // empty string gives a fixed text and leaves a null feature null.
            Assert.Equal(new[] { "notepad.exe", "Help" }, LaunchPoint("notepad.exe", "Help"));
            Assert.Equal(new[] { "unable to determine touch point", null }, LaunchPoint("", null));
        }

        [Fact]
        public void AdditionalInfoIsTheCommentBesideTheActionParm()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<System-Props><!--Build the Common comment--><ActionParm><Name>Get Assistance</Name></ActionParm></System-Props>");
            XmlElement actionParm = (XmlElement)doc.DocumentElement.SelectSingleNode("ActionParm");

            // The sibling comment comes back wrapped in "[ " and " ]", and a null element gives an
            // empty string.
            Assert.Equal("[ Build the Common comment ]", CallPrivate("ProcessActionParmXml", new object[] { actionParm }));
            Assert.Equal(string.Empty, CallPrivate("ProcessActionParmXml", new object[] { null }));
        }
    }
}
