/*
 * Tests the installation records. Each InsertVersion registers one computer of an account; the
 * tests then read the workshop's account, the account of a computer, a version with its remind
 * date, and the blacklisted flag.
 */
using System;
using P7DataCenter;
using Xunit;

namespace Cadelio.Tests
{
    public class InstallationTests : DatabaseTest
    {
        /// <summary>
        /// Leaves Vers_RemindDate unset, so it reads back null.
        /// </summary>
        private static PodosatVersions Register(string account, string computer)
        {
            var vers = new PodosatVersions()
            {
                Vers_ID = Guid.NewGuid().ToString(),
                Vers_AccountNumber = account,
                Vers_ComputerName = computer,
                Vers_InstallationDate = DateTime.Now,
                Vers_Number = "7.1.0.0",
                Vers_ReleaseDate = DateTime.Now,
            };
            PodosatDataProvider.InsertVersion(vers);
            return vers;
        }

        [Fact]
        public void InsertVersion_RegistersThePracticeAndItsComputer()
        {
            // A new base has no installation, so there is no workshop client.
            Assert.Null(PodosatDataProvider.GetWorkShopClient());

            Register("C123456", "BOARD-1");
            Register("C123456", "BOARD-2");

            // With two computers on one account, the workshop client carries that account.
            Assert.Equal("C123456", PodosatDataProvider.GetWorkShopClient().Vers_AccountNumber);
            Assert.Equal("C123456", PodosatDataProvider.GetAccountNumber("BOARD-2"));
            // A computer never registered has no account.
            Assert.Null(PodosatDataProvider.GetAccountNumber("BOARD-3"));
        }

        [Fact]
        public void UpdateVersion_KeepsTheRemindDate()
        {
            Register("C123456", "BOARD-1");
            var vers = PodosatDataProvider.GetVersion("C123456", "BOARD-1");
            Assert.Null(vers.Vers_RemindDate);
            // A whole date seven days on, so the value read back can be compared exactly.
            var remind = DateTime.Now.Date.AddDays(7);

            vers.Vers_RemindDate = remind;
            PodosatDataProvider.UpdateVersion(vers);

            Assert.Equal(remind, PodosatDataProvider.GetVersion("C123456", "BOARD-1").Vers_RemindDate);
            // The lookup takes the account and the computer; BOARD-2 is not registered in this
            // test.
            Assert.Null(PodosatDataProvider.GetVersion("C123456", "BOARD-2"));
        }

        [Fact]
        public void UpdateBlackListInfo_SetsAndClearsTheFlag()
        {
            Register("C123456", "BOARD-1");
            // The flag takes no account and starts false after registration.
            Assert.False(PodosatDataProvider.IsBlackListed());

            PodosatDataProvider.UpdateBlackListInfo(true);
            Assert.True(PodosatDataProvider.IsBlackListed());

            PodosatDataProvider.UpdateBlackListInfo(false);
            Assert.False(PodosatDataProvider.IsBlackListed());
        }
    }
}
