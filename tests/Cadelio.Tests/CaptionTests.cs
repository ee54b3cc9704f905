/*
 * Checks the captions and lookup lists the base comes with: a caption read by language, family and
 * code, the login content of a language, the available languages in order, and cities found by the
 * start of a postcode.
 */
using System.Linq;
using P7DataCenter;
using Xunit;

namespace Cadelio.Tests
{
    public class CaptionTests : DatabaseTest
    {
        [Fact]
        public void Captions_AreReadByLanguageFamilyAndCode()
        {
            Assert.Equal("Voulez-vous fermer Cadélio ?", PodosatDataProvider.GetCaptionByFamilyAndCode("FR", "messages", "sure-to-close"));
            Assert.Equal("Do you want to close Cadélio?", PodosatDataProvider.GetCaptionByFamilyAndCode("EN", "messages", "sure-to-close"));
            // An unknown code comes back as the code itself.
            Assert.Equal("no-such-code", PodosatDataProvider.GetCaptionByFamilyAndCode("EN", "messages", "no-such-code"));

            var content = PodosatDataProvider.GetCurrentContent("EN");
            Assert.Equal("Log in", content.Single(ro => ro.Family == "Login" && ro.Code == "connect").Display);
            Assert.Equal(new[] { "Français", "English" }, PodosatDataProvider.GetAvailableLanguages().Select(ro => ro.Display));
            Assert.Equal(new[] { "FR", "EN" }, PodosatDataProvider.GetAvailableLanguages().Select(ro => ro.Value));
        }

        [Fact]
        public void GetCitiesByPostcode_FindsTheCitiesOfAPostcodeStart()
        {
            // "690" is a start that both postcodes share; the tag holds each full postcode.
            var cities = PodosatDataProvider.GetCitiesByPostcode("690");

            Assert.Equal(new[] { "Lyon", "Lyon 7e" }, cities.Select(ro => ro.Display));
            Assert.Equal(new[] { "69001", "69007" }, cities.Select(ro => ro.Tag));
            Assert.Empty(PodosatDataProvider.GetCitiesByPostcode("999"));
        }
    }
}
