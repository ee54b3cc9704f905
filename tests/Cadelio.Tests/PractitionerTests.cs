/*
 * Database-backed xUnit tests for the practitioner calls of PodosatDataProvider: login lookup,
 * password reset, session tracing and saving. Each test seeds its own data first, through
 * CreatePractitioner or TraceSession, and then asserts on the provider's lookups. Passwords go
 * through PasswordEncyripter.CalculateMD5Hash before they are stored or looked up, so the tests
 * compare hashes, not plain passwords.
 */
using System;
using System.Linq;
using P7DataCenter;
using P7DataCenter.Helpers;
using Xunit;

namespace Cadelio.Tests
{
    public class PractitionerTests : DatabaseTest
    {
        /// <summary>
        /// CreatePractitioner reads the agency and headquarters from the practitioner with this ID,
        /// so that row must already exist in the test database.
        /// </summary>
        private const string CreatorID = "2CDD05B7-0421-49BA-AAAF-92FA8708105F";

        /// <summary>
        /// Creates the first practitioner as the creation form of the login window does.
        /// </summary>
        internal static Practitioner CreatePractitioner(string mail, string password, string lastName = "Martin")
        {
            // The result is used without a null check, so a missing creator row fails here.
            var creator = PodosatDataProvider.GetPractitionerByID(CreatorID);
            var prac = new Practitioner()
            {
                Prac_ID = Guid.NewGuid().ToString(),
                Prac_AgencyID = creator.Prac_AgencyID,
                Prac_HeadQuarterID = creator.Prac_HeadQuarterID,
                Prac_CreatedBy = CreatorID,
                Prac_CreatedDate = DateTime.Now,
                Prac_Type = "practitioner",
                Prac_FirstName = "Anne",
                Prac_LastName = lastName,
                Prac_FullName = "Anne " + lastName,
                Prac_Status = "actif",
                Prac_MailAddress = mail,
                Prac_Password = PasswordEncyripter.CalculateMD5Hash(password),
                Prac_ProfilID = "7F3C2A10-5B6E-4C1D-9A8F-0E2D4B6C8A01",
            };
            // The returned object keeps its Prac_ID, so saving it again later updates the same
            // row.
            PodosatDataProvider.SavePractitioner(prac);
            return prac;
        }

        [Fact]
        public void Login_MatchesMailWithoutCaseAndTheStoredHash()
        {
            CreatePractitioner("Anne.Martin@Example.fr", "secret");

            // The mail differs from the stored one only in letter case, and the hash is of the
            // same password, so a user is found.
            var user = PodosatDataProvider.GetUser("anne.martin@example.FR", PasswordEncyripter.CalculateMD5Hash("secret"));

            Assert.Equal("Anne Martin", user.Prac_FullName);
            Assert.Contains("home", PodosatDataProvider.GetScreenRightsOfProfil(user.Prac_ProfilID));
            // "Secret" hashes to a different value than "secret", so there is no match.
            Assert.Null(PodosatDataProvider.GetUser("anne.martin@example.fr", PasswordEncyripter.CalculateMD5Hash("Secret")));
            Assert.Null(PodosatDataProvider.GetUser("paul@example.fr", PasswordEncyripter.CalculateMD5Hash("secret")));
        }

        [Fact]
        public void LostPassword_TheNewPasswordLogsIn()
        {
            CreatePractitioner("Anne.Martin@Example.fr", "secret");
            // The mail check also ignores letter case.
            Assert.True(PodosatDataProvider.UserExists("ANNE.martin@example.fr"));
            Assert.False(PodosatDataProvider.UserExists("paul@example.fr"));

            // The new password is passed already hashed, as GetUser expects.
            PodosatDataProvider.UpdateClientPassword("anne.martin@example.fr", PasswordEncyripter.CalculateMD5Hash("n3wpass"));

            Assert.NotNull(PodosatDataProvider.GetUser("Anne.Martin@Example.fr", PasswordEncyripter.CalculateMD5Hash("n3wpass")));
            // The old hash no longer logs in.
            Assert.Null(PodosatDataProvider.GetUser("Anne.Martin@Example.fr", PasswordEncyripter.CalculateMD5Hash("secret")));
        }

        [Fact]
        public void LastSessions_ListsTheMailsOfOnePcLatestFirst()
        {
            PodosatDataProvider.TraceSession("anne@example.fr", "PC1");
            PodosatDataProvider.TraceSession("paul@example.fr", "PC1");
            PodosatDataProvider.TraceSession("marc@example.fr", "PC2");
            PodosatDataProvider.TraceSession("anne@example.fr", "PC1");

            // Anne was traced twice on PC1, yet she appears once and first, because her last
            // session is the latest. Marc's PC2 session is left out.
            Assert.Equal(new[] { "anne@example.fr", "paul@example.fr" }, PodosatDataProvider.LastSessions("PC1"));
            Assert.Equal(new[] { "marc@example.fr" }, PodosatDataProvider.LastSessions("PC2"));
        }

        [Fact]
        public void SavePractitioner_InsertsTheFirstPractitionerThenUpdatesIt()
        {
            // The database starts with no registered practitioner.
            Assert.Null(PodosatDataProvider.GetRegisteredPractitioner());

            var prac = CreatePractitioner("anne@example.fr", "secret");
            prac.Prac_LastName = "Durand";
            prac.Prac_FullName = "Anne Durand";
            prac.Prac_UpdatedBy = "2CDD05B7-0421-49BA-AAAF-92FA8708105F";
            PodosatDataProvider.SavePractitioner(prac);

            Assert.Equal("Durand", PodosatDataProvider.GetRegisteredPractitioner().Prac_LastName);
            var list = PodosatDataProvider.GetPractitioners(prac.Prac_AgencyID, "EN");
            // The list starts with a "none" entry, followed by the agency's practitioners keyed by
            // Prac_ID.
            Assert.Equal(new[] { "none", prac.Prac_ID }, list.Select(ro => ro.Value));
            Assert.Equal("Anne Durand", list[1].Display);
            // An agency with no practitioners still gets the "none" entry.
            Assert.Single(PodosatDataProvider.GetPractitioners("other agency", "EN"));
        }
    }
}
