/*
 * Checks model and string-helper rules directly, with no app session. They cover route-stage
 * labels, the file share for a center code, and email, PIN and phone-number handling, including
 * null input.
 */
using evlabex._Helpers;
using evlabex._Models;
using Xunit;

namespace evlabex.Tests
{
    /// <summary>
    /// Rules of the app's models and string helpers that the route, files and login jobs rest on.
    /// </summary>
    public class ModelRulesTests
    {
        #region SDPRoute stage names (route cards)

        [Fact]
        public void RouteStage_AppendsSubStatus()
        {
            var route = new SDPRoute { RouteStage = 5, RouteStageStatus = "On Time" };

            // Stage 5 is labelled Delivering, and a non-empty status is joined to it with " - ".
            Assert.Equal("Delivering - On Time", route.GetNameForRouteStage());
        }

        [Fact]
        public void RouteStageFour_SplitsPickAndLoad()
        {
            var route = new SDPRoute { RouteStage = 4, RouteStageStatus = "3 / 5" };

            // At stage 4 the two halves of a status split on "/" fill the pick and load counts, so
            // "3 / 5" gives Pick 3 and Load 5.
            Assert.Equal("Pick 3 / Load 5", route.GetNameForRouteStage());
        }

        [Fact]
        public void RouteStageFour_WithoutStatus_IsPlainPickLoad()
        {
            // Without a status, stage 4 falls back to the plain label.
            Assert.Equal("Pick/Load", new SDPRoute { RouteStage = 4 }.GetNameForRouteStage());
        }

        [Fact]
        public void RouteStage_OutsideOneToNine_HasNoLabel()
        {
            // Stage 10 gets an empty label even when a status is present.
            Assert.Equal("", new SDPRoute { RouteStage = 10, RouteStageStatus = "x" }.GetNameForRouteStage());
        }

        #endregion

        #region SDPFile share paths (files tab)

        [Fact]
        public void FilePath_MappedCenter_GivesItsShare()
        {
            // Center code 22 maps to a share whose last folder is 086, so the folder number is not
            // the center code.
            Assert.Equal("//fileserver.example//DriverWebSite//086", SDPFile.GetFilePathForCenter("22"));
        }

        [Fact]
        public void FilePath_UnmappedCenter_IsEmpty()
        {
            // A center with no mapping gets an empty path rather than an exception.
            Assert.Equal("", SDPFile.GetFilePathForCenter("1"));
        }

        #endregion

        #region SDPStringSugar (registration, recover PIN, login, phone labels)

        [Theory]
        [InlineData("driver.one@example.com", true)]
        [InlineData("driver+routes@fleet.example.info", true)]
        [InlineData("driver@example", false)]
        [InlineData(null, false)]
        public void Email_MustHaveNameAtDomainDotSuffix(string email, bool valid)
        {
            // IsValidEmail is an extension method, so it is called on a null string too and
            // returns false. A domain with no dot suffix also fails.
            Assert.Equal(valid, email.IsValidEmail());
        }

        [Theory]
        [InlineData("1234", true)]
        [InlineData("12a4", false)]
        [InlineData(null, false)]
        public void Pin_MustBeDigitsOnly(string pin, bool valid)
        {
            // Any non-digit character fails the PIN, and so does null.
            Assert.Equal(valid, pin.IsDigitsOnly());
        }

        [Theory]
        [InlineData("1-555-123-4567", "(555) 123-4567")]
        [InlineData("55512", "(555) 12")]
        [InlineData(null, "")]
        public void Phone_IsMaskedWithoutLeadingOne(string raw, string shown)
        {
            // A leading 1 and the dashes are dropped before the mask is applied, so
            // "1-555-123-4567" gives "(555) 123-4567". A short number fills the mask only as far
            // as its digits go, so "55512" gives "(555) 12", and null gives "".
            Assert.Equal(shown, SDPStringSugar.PhoneNumberFormatter(raw));
        }

        #endregion
    }
}
