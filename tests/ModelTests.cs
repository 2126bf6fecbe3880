using System.Xml;
using Eldenix.help.utils;
using Eldenix.payment.models;
using Eldenix.updates.models;
using Eldenix.utils;
using Xunit;

namespace Tests {

    [Collection("static settings")]
    public class ModelTests {
        [Fact]
        public void AnUpdateDescriptionIsReadFromItsElements() {
            var document = new XmlDocument();
            document.LoadXml("<api code=\"OK\"><update><versionCode>17</versionCode><versionName>1.7</versionName>"
                + "<downloadUrl>http://updates.example/setup.exe</downloadUrl><changelog>Fixes</changelog></update></api>");

            UpdatesDetails details = UpdatesDetails.fromXML(document);

            Assert.Equal(17, details.versionCode);
            Assert.Equal("1.7", details.versionName);
            Assert.Equal("http://updates.example/setup.exe", details.downloadUrl);
            Assert.Equal("Fixes", details.changelog);
        }

        [Fact]
        public void TimedAndHourPlansAreNamedByTheirLength() {
            Assert.Equal("1 " + Lang.current.week, new Subscription(Subscription.ID_1_WEEK, "5", SubscriptionType.SIMPLE).ToString());
            Assert.Equal("6 " + Lang.current.months, new Subscription(Subscription.ID_6_MONTHS, "25", SubscriptionType.SIMPLE).ToString());
            Assert.Equal("10 " + Lang.current.hours, new Subscription("10", "3", SubscriptionType.PACKET).ToString());
        }

        [Fact]
        public void AnUnknownSupportCommandIsReportedAsNotDefined() {
            Assert.EndsWith("Command \"format_c\" not defined", CommandProcessor.process("format_c"));
        }
    }
}
