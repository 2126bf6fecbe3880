using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using Eldenix.settings;
using Eldenix.utils;
using Xunit;

namespace Tests {

    // Settings, ProxySettings and Lang share static state; their tests run one after another.
    [CollectionDefinition("static settings", DisableParallelization = true)]
    public class StaticSettings { }

    [Collection("static settings")]
    public class SettingsTests {
        static void Load() {
            typeof(Settings).GetMethod("load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void SavedSettingsAreLoadedBack() {
            Settings.username = "user@example";
            Settings.password = "p+ss/word=";
            Settings.lang = "de";
            Settings.autoconnect = true;
            Settings.showMainOnStart = false;
            Settings.protocol = Protocols.UDP;
            Settings.shutdownInterfaceId = "{guid}";
            Settings.sortCountriesByName = true;
            Settings.skippedUpdateVersionCode = 17;
            Settings.useCustomApiUrl = true;
            Settings.customApiUrl = "http://127.0.0.1:8642/";
            ProxySettings.setManualProxy("proxy.example", "3128", "pu", "pp");
            Settings.save();

            Settings.username = Settings.password = Settings.lang = Settings.customApiUrl = Settings.shutdownInterfaceId = null;
            Settings.autoconnect = Settings.sortCountriesByName = Settings.useCustomApiUrl = false;
            Settings.showMainOnStart = true;
            Settings.protocol = Protocols.TCP;
            Settings.skippedUpdateVersionCode = 0;
            ProxySettings.setDisabledProxy();
            Load();

            Assert.Equal("user@example", Settings.username);
            Assert.Equal("p+ss/word=", Settings.password);
            Assert.Equal("de", Settings.lang);
            Assert.True(Settings.autoconnect);
            Assert.False(Settings.showMainOnStart);
            Assert.Equal(Protocols.UDP, Settings.protocol);
            Assert.Equal("{guid}", Settings.shutdownInterfaceId);
            Assert.True(Settings.sortCountriesByName);
            Assert.Equal(17, Settings.skippedUpdateVersionCode);
            Assert.True(Settings.useCustomApiUrl);
            Assert.Equal("http://127.0.0.1:8642/", Settings.customApiUrl);
            Assert.Equal(ProxyState.MANUAL, Settings.proxyState);
            Assert.Equal(new System.Uri("http://proxy.example:3128/"), ProxySettings.getProxy.Address);
        }

        [Fact]
        public void AnUnreadableFileGivesTheDefaults() {
            File.WriteAllBytes(Paths.PREFERENCES, new byte[] { 1, 2, 3 });
            Settings.showMainOnStart = false;
            Settings.showNotifications = false;
            Settings.proxyState = ProxyState.DISABLED;

            Load();

            Assert.True(Settings.showMainOnStart);
            Assert.True(Settings.showNotifications);
            Assert.Equal(ProxyState.SYSTEM, Settings.proxyState);
        }

        [Fact]
        public void AManualProxyCarriesItsCredentialsAndABadPortDisablesIt() {
            ProxySettings.setManualProxy("proxy.example", "8080", "name", "secret");
            NetworkCredential credential = (NetworkCredential)ProxySettings.getProxy.Credentials;
            Assert.Equal("name", credential.UserName);
            Assert.Equal("secret", credential.Password);

            ProxySettings.setManualProxy("proxy.example", "port", "name", "secret");
            Assert.Null(ProxySettings.getProxy);
            Assert.Equal(ProxyState.DISABLED, Settings.proxyState);
            Assert.Equal("", Settings.proxyHost);
            Assert.Equal("", Settings.proxyPassword);
        }
    }

    [Collection("static settings")]
    public class LangTests {
        [Fact]
        public void LoadingALanguageSetsItAndTellsTheListeners() {
            int changes = 0;
            LanguageChangedHandler listener = () => changes++;
            Lang.LanguageChanged += listener;
            try {
                Lang.load(Lang.DE);
            } finally {
                Lang.LanguageChanged -= listener;
            }

            Assert.Equal("de", Lang.current.lang_code);
            Assert.Equal("de", Settings.lang);
            Assert.Equal(1, changes);
            Assert.Equal("Select country or server", Lang.current.select_country_or_server);
        }

        [Fact]
        public void AnUnknownCodeFallsBackToEnglishAndNoCodeToTheSavedOneOrTheSystemOne() {
            Lang.load("xx");
            Assert.Equal("en", Lang.current.lang_code);

            Settings.lang = Lang.RU;
            Lang.load();
            Assert.Equal("ru", Lang.current.lang_code);

            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
            try {
                Settings.lang = null;
                Lang.load();
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(Lang.CH, Lang.current.lang_code);
        }

        [Theory]
        [InlineData(1, "1 hour")]
        [InlineData(3, "3 hours23")]
        [InlineData(12, "12 hours")]
        [InlineData(21, "21 hour")]
        [InlineData(25, "25 hours")]
        public void HoursTakeTheirPluralForm(int count, string expected) {
            Lang.load(Lang.EN);
            Lang.current.hours23 = "hours23";
            Assert.Equal(expected, Time.toHours(count));
        }
    }
}
