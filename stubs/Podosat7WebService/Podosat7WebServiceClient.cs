// Stand-in for the vendor's web service Podosat7WebService, a server that can't be had here.
// It answers from an XML file (client accounts, blacklisted flag, last version) and records in it
// the traces, reset-password mails and activation requests it is sent. Activation requests go to
// the licence server, which always refuses them.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PodosatControls.Podosat7WebService
{
    /// <summary>
    /// A client account of the vendor.
    /// </summary>
    public class abwebcli
    {
        public string CompteClient { get; set; }
        public string CodeClient { get; set; }
        public string NomClient { get; set; }
        public string N1erePartieAdresse3 { get; set; }
        public string N2emePartieAdresse3 { get; set; }
        public string CodePostal3 { get; set; }
        public string Ville3 { get; set; }
        public string Pays3 { get; set; }
        public string Telephone { get; set; }
        public string Telecopie { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// The last version of Cadélio that the vendor offers.
    /// </summary>
    public class VersionInfo
    {
        public string VersionNumber { get; set; }
        public DateTime ReleaseDate { get; set; }
        public bool BetaVersion { get; set; }
        public string RelaseNotesUrl { get; set; }
    }

    /// <summary>
    /// A request for the licence of a computer.
    /// </summary>
    public class ActivationRequestVM
    {
        public byte[] FingerPrint { get; set; }
        public string CompteClient { get; set; }
        public string CodeClient { get; set; }
        public string Contact { get; set; }
        public string Gender { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string ComputerName { get; set; }
    }

    /// <summary>
    /// The client of the web service, on the file that stands for it.
    /// </summary>
    public class Podosat7WebServiceClient
    {
        private static readonly object fileLock = new object();
        private readonly string file;

        public Podosat7WebServiceClient(string file)
        {
            this.file = file;
        }

        private XDocument Load()
        {
            lock (fileLock)
            {
                return XDocument.Load(file);
            }
        }

        private XElement Account(XDocument doc, string accountNumber)
        {
            return doc.Root.Elements("client").FirstOrDefault(ro => (string)ro.Attribute("CompteClient") == accountNumber);
        }

        /// <summary>
        /// Adds a record of what the service was sent: one attribute for each property of the values.
        /// </summary>
        private void Record(string name, object values)
        {
            var record = new XElement(name, new XAttribute("date", DateTime.Now));
            foreach (var property in values.GetType().GetProperties())
            {
                object value = property.GetValue(values);
                record.Add(new XAttribute(property.Name, value is byte[] bytes ? Convert.ToBase64String(bytes) : value ?? ""));
            }
            lock (fileLock)
            {
                var doc = XDocument.Load(file);
                doc.Root.Add(record);
                doc.Save(file);
            }
        }

        /// <summary>
        /// The account of this number, null where the vendor has none.
        /// </summary>
        public abwebcli GetclientInformations(string accountNumber)
        {
            var account = Account(Load(), accountNumber);
            if (account == null)
            {
                return null;
            }
            var client = new abwebcli();
            foreach (var property in typeof(abwebcli).GetProperties())
            {
                property.SetValue(client, (string)account.Attribute(property.Name));
            }
            return client;
        }

        public Task<abwebcli> GetclientInformationsAsync(string accountNumber)
        {
            return Task.Run(() => GetclientInformations(accountNumber));
        }

        public bool IsBlackListed(string accountNumber)
        {
            return (bool?)Account(Load(), accountNumber)?.Attribute("BlackListed") == true;
        }

        /// <summary>
        /// The last version offered to an account, null for an unknown account.
        /// </summary>
        public VersionInfo GetLastDisponibleVersion(string accountNumber)
        {
            var doc = Load();
            var version = doc.Root.Element("version");
            if (Account(doc, accountNumber) == null || version == null)
            {
                return null;
            }
            return new VersionInfo()
            {
                VersionNumber = (string)version.Attribute("number"),
                ReleaseDate = (DateTime)version.Attribute("releaseDate"),
                BetaVersion = (bool)version.Attribute("beta"),
                RelaseNotesUrl = (string)version.Attribute("notes"),
            };
        }

        public Task TraceLoginInfoAsync(string accountNumber, string mailAddress, string computerName)
        {
            return Task.Run(() => Record("loginTrace", new { accountNumber, mailAddress, computerName }));
        }

        public Task TraceActivationAsync(string accountNumber, int activation, string version, string computerName)
        {
            return Task.Run(() => Record("activationTrace", new { accountNumber, activation, version, computerName }));
        }

        /// <summary>
        /// Sends the new password by mail: the mail is recorded in the file.
        /// </summary>
        public bool SendResetPassword(string mailAddress, string newPassword, string language)
        {
            Record("resetPasswordMail", new { mailAddress, newPassword, language });
            return true;
        }

        /// <summary>
        /// Hands the request on to the licence server, which refuses it.
        /// </summary>
        public string SendActivationRequest(ActivationRequestVM request)
        {
            Record("activationRequest", request);
            return "refused";
        }
    }
}
