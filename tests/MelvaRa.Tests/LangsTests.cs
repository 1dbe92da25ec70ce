namespace MelvaRa.Tests
{
    using Microsoft.Win32;
    using Xunit;

    /// <summary>Language choice and texts</summary>
    public class LangsTests
    {
        [Fact]
        public void InitLang_TakesSavedLanguage_AndIgnoresOneOutsideTheList()
        {
            using (var scope = new TestScope())
            {
                // CreateKey records the key for removal on dispose. The second write below reuses
                // this key, so it can create it directly.
                using (var key = scope.CreateKey(Registry.CurrentUser, @"Software\LanleTro"))
                    key.SetValue("CurrentLanguage", "de-DE");

                Langs.InitLang();
                Assert.Equal("de-DE", Langs.LangName);

                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\LanleTro"))
                    key.SetValue("CurrentLanguage", "xx-XX");
                Langs.InitLang();
                // A saved code outside AllowedLanguages is not taken; some allowed language is
                // chosen instead.
                Assert.NotEqual("xx-XX", Langs.LangName);
                Assert.Contains(Langs.LangName, Langs.AllowedLanguages);
                // LangName is static, so it is reset here to keep the next test from inheriting
                // it.
                Langs.LangName = null;
            }
        }

        [Theory]
        [InlineData("de-DE", "Weiter")]
        [InlineData("be-BY", "Далее")]
        [InlineData(null, "Next")]
        public void GetLangValue_PicksDictionaryByCode(string code, string expected)
        {
            try
            {
                Langs.LangName = code;
                Assert.Equal(expected, Langs.GetLangValue("next"));
            }
            finally
            {
                Langs.LangName = null;
            }
        }

        [Theory]
        [InlineData("kk-KZ", true)]
        [InlineData("uz-Latn-UZ", true)]
        [InlineData("en-US", false)]
        public void IsCIS(string code, bool expected)
        {
            try
            {
                Langs.LangName = code;
                Assert.Equal(expected, Langs.IsCIS());
            }
            finally
            {
                Langs.LangName = null;
            }
        }
    }
}
