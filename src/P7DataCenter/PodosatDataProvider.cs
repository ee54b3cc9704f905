using Dapper;
using Npgsql;
using P7DataCenter.CustomClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace P7DataCenter
{
    /// <summary>
    /// Reads and writes the practice's base, on its PostgreSQL server.
    /// </summary>
    public static class PodosatDataProvider
    {
        private static readonly object schemaLock = new object();
        private static string checkedBase;

        /// <summary>
        /// The connection to the practice's base, given by the settings.
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// The server of the practice's base.
        /// </summary>
        public static string ServerAddress
        {
            get { return new NpgsqlConnectionStringBuilder(ConnectionString).Host; }
        }

        #region Connection

        /// <summary>
        /// Opens the base, and lays its tables and first rows where it has none.
        /// </summary>
        private static NpgsqlConnection Open()
        {
            var conn = new NpgsqlConnection(ConnectionString);
            conn.Open();
            lock (schemaLock)
            {
                if (checkedBase != ConnectionString)
                {
                    if (conn.ExecuteScalar<string>("select to_regclass('practitioner')::text") == null)
                    {
                        using (var reader = new StreamReader(typeof(PodosatDataProvider).Assembly.GetManifestResourceStream("P7DataCenter.Schema.sql")))
                        {
                            conn.Execute(reader.ReadToEnd());
                        }
                    }
                    checkedBase = ConnectionString;
                }
            }
            return conn;
        }

        private static List<T> Query<T>(string sql, object param = null)
        {
            using (var conn = Open())
            {
                return conn.Query<T>(sql, param).ToList();
            }
        }

        private static T QueryFirst<T>(string sql, object param = null)
        {
            using (var conn = Open())
            {
                return conn.QueryFirstOrDefault<T>(sql, param);
            }
        }

        private static void Execute(string sql, object param = null)
        {
            using (var conn = Open())
            {
                conn.Execute(sql, param);
            }
        }

        /// <summary>
        /// Inserts the row of an entity, or updates it where the key is taken: its columns are its properties.
        /// </summary>
        private static void Save<T>(string table, string key, T item)
        {
            var columns = typeof(T).GetProperties().Select(ro => ro.Name).ToList();
            Execute("insert into " + table + " (" + string.Join(",", columns) + ") values (" + string.Join(",", columns.Select(ro => "@" + ro)) + ")"
                + " on conflict (" + key + ") do update set " + string.Join(",", columns.Select(ro => ro + "=excluded." + ro)), item);
        }

        private static List<CustomItem> WithPlaceholder(List<CustomItem> list, string lang, string code)
        {
            list.Insert(0, new CustomItem() { Value = "none", Display = GetCaptionByFamilyAndCode(lang, "display", code) });
            return list;
        }

        #endregion

        #region Captions

        /// <summary>
        /// The caption of a family and code in a language; the code itself where there is none.
        /// </summary>
        public static string GetCaptionByFamilyAndCode(string lang, string family, string code)
        {
            return QueryFirst<string>("select capt_display from caption where capt_language=@lang and capt_family=@family and capt_code=@code", new { lang, family, code }) ?? code;
        }

        /// <summary>
        /// All captions of a language.
        /// </summary>
        public static List<CaptionVM> GetCurrentContent(string lang)
        {
            return Query<CaptionVM>("select capt_family as Family, capt_code as Code, capt_display as Display from caption where capt_language=@lang order by capt_family, capt_code", new { lang });
        }

        /// <summary>
        /// The languages the program is offered in.
        /// </summary>
        public static List<CustomItem> GetAvailableLanguages()
        {
            return Query<CustomItem>("select lang_code as Value, lang_name as Display from language order by lang_code desc");
        }

        #endregion

        #region Installation

        /// <summary>
        /// This practice's registered installation, null before registration.
        /// </summary>
        public static PodosatVersions GetWorkShopClient()
        {
            return QueryFirst<PodosatVersions>("select * from podosatversions order by vers_installationdate limit 1");
        }

        /// <summary>
        /// Registers the installation of a computer for a client account.
        /// </summary>
        public static void InsertVersion(PodosatVersions vers)
        {
            Save("podosatversions", "vers_accountnumber, vers_computername", vers);
        }

        public static void UpdateVersion(PodosatVersions vers)
        {
            Save("podosatversions", "vers_id", vers);
        }

        public static PodosatVersions GetVersion(string accountNumber, string computerName)
        {
            return QueryFirst<PodosatVersions>("select * from podosatversions where vers_accountnumber=@accountNumber and vers_computername=@computerName", new { accountNumber, computerName });
        }

        /// <summary>
        /// The client account a computer is registered for, null where it is not.
        /// </summary>
        public static string GetAccountNumber(string computerName)
        {
            return QueryFirst<string>("select vers_accountnumber from podosatversions where vers_computername=@computerName", new { computerName });
        }

        /// <summary>
        /// Records whether the practice's account is blacklisted.
        /// </summary>
        public static void UpdateBlackListInfo(bool blackListed)
        {
            Execute("update podosatversions set vers_blacklisted=@blackListed", new { blackListed });
        }

        public static bool IsBlackListed()
        {
            return QueryFirst<bool>("select coalesce(bool_or(vers_blacklisted), false) from podosatversions");
        }

        #endregion

        #region Users

        /// <summary>
        /// The practitioner of this mail and password hash, null where none matches.
        /// </summary>
        public static Practitioner GetUser(string mail, string passwordHash)
        {
            return QueryFirst<Practitioner>("select * from practitioner where lower(prac_mailaddress)=lower(@mail) and prac_password=@passwordHash", new { mail, passwordHash });
        }

        public static bool UserExists(string mail)
        {
            return QueryFirst<bool>("select exists(select 1 from practitioner where lower(prac_mailaddress)=lower(@mail))", new { mail });
        }

        public static void UpdateClientPassword(string mail, string passwordHash)
        {
            Execute("update practitioner set prac_password=@passwordHash where lower(prac_mailaddress)=lower(@mail)", new { mail, passwordHash });
        }

        /// <summary>
        /// Records a login on a PC.
        /// </summary>
        public static void TraceSession(string mail, string pcName)
        {
            Execute("insert into session (sess_mailaddress, sess_pcname, sess_date) values (@mail, @pcName, clock_timestamp())", new { mail, pcName });
        }

        /// <summary>
        /// The mails that logged in on a PC, latest first.
        /// </summary>
        public static List<string> LastSessions(string pcName)
        {
            return Query<string>("select sess_mailaddress from session where sess_pcname=@pcName group by sess_mailaddress order by max(sess_date) desc", new { pcName });
        }

        /// <summary>
        /// The screens a profile may open.
        /// </summary>
        public static List<string> GetScreenRightsOfProfil(string profilID)
        {
            return Query<string>("select right_screen from profilright where right_profilid=@profilID", new { profilID });
        }

        public static Practitioner GetPractitionerByID(string id)
        {
            return QueryFirst<Practitioner>("select * from practitioner where prac_id=@id", new { id });
        }

        public static void SavePractitioner(Practitioner prac)
        {
            Save("practitioner", "prac_id", prac);
        }

        /// <summary>
        /// The practice's first practitioner, null before one is created.
        /// </summary>
        public static Practitioner GetRegisteredPractitioner()
        {
            return QueryFirst<Practitioner>("select * from practitioner where prac_type='practitioner' order by prac_createddate limit 1");
        }

        /// <summary>
        /// The practitioners of an agency, after a placeholder.
        /// </summary>
        public static List<CustomItem> GetPractitioners(string agencyID, string lang)
        {
            return WithPlaceholder(Query<CustomItem>("select prac_id as Value, prac_fullname as Display from practitioner where prac_agencyid=@agencyID and prac_type='practitioner' order by prac_fullname", new { agencyID }), lang, "select-practitioner");
        }

        #endregion

        #region Places

        /// <summary>
        /// The cities whose postcode starts with the text.
        /// </summary>
        public static List<CustomItem> GetCitiesByPostcode(string postcode)
        {
            return Query<CustomItem>("select city_id as Value, city_name as Display, city_postcode as Tag from city where city_postcode like @postcode || '%' order by city_name", new { postcode });
        }

        #endregion

        #region Agenda

        /// <summary>
        /// The appointment types, after a placeholder; each tagged with its duration in minutes.
        /// </summary>
        public static List<CustomItem> GetAppoinmentTypes(string lang)
        {
            return WithPlaceholder(Query<CustomItem>("select t.appt_id as Value, coalesce(c.capt_display, t.appt_id) as Display, t.appt_duration::text as Tag from appointmenttype t left join caption c on c.capt_family='Appo_Type' and c.capt_code=t.appt_id and c.capt_language=@lang order by t.appt_duration, t.appt_id", new { lang }), lang, "select-type");
        }

        /// <summary>
        /// The appointments of a practitioner between two dates; of one patient where one is given, of one status where it is not "none".
        /// </summary>
        public static List<VAppointment> GetAppointmentList(DateTime from, DateTime to, string practitionerID, string patientID, string status)
        {
            return Query<VAppointment>("select * from vappointment where appo_startdate >= @from and appo_startdate < @to and appo_practicionnerid=@practitionerID and (@patientID='' or appo_patientid=@patientID) and (@status='none' or statusid=@status) order by appo_startdate", new { from, to, practitionerID, patientID, status });
        }

        /// <summary>
        /// Inserts or updates an appointment: "success", or the error in the language.
        /// </summary>
        public static string SaveAppointment(Appointment app, string lang)
        {
            try
            {
                Save("appointment", "appo_id", app);
                return "success";
            }
            catch (NpgsqlException)
            {
                return GetCaptionByFamilyAndCode(lang, "message", "save-error");
            }
        }

        public static string DeleteAppointment(Appointment app, string lang)
        {
            try
            {
                Execute("delete from appointment where appo_id=@Appo_ID", app);
                return "success";
            }
            catch (NpgsqlException)
            {
                return GetCaptionByFamilyAndCode(lang, "message", "delete-error");
            }
        }

        public static VAppointment GetVAppointmentByID(string id)
        {
            return QueryFirst<VAppointment>("select * from vappointment where appo_id=@id", new { id });
        }

        public static Patient GetPatientByID(string id)
        {
            return QueryFirst<Patient>("select * from patient where pati_id=@id", new { id });
        }

        /// <summary>
        /// The patients whose last or first name holds the text.
        /// </summary>
        public static List<PatientVM> GetPatientsByFilter(string text)
        {
            return Query<PatientVM>("select pati_id, pati_firstname, pati_lastname, pati_birthdate from patient where pati_lastname || ' ' || pati_firstname ilike '%' || @text || '%' or pati_firstname || ' ' || pati_lastname ilike '%' || @text || '%' order by pati_lastname, pati_firstname", new { text });
        }

        /// <summary>
        /// What the other PCs have open for the same practitioner.
        /// </summary>
        public static List<CurrentSelection> GetOtherPCSelection(string pcName, string practitionerID)
        {
            using (var conn = Open())
            {
                return conn.Query<CurrentSelection, Patient, Appointment, CurrentSelection>(
                    "select s.select_pcname, s.select_location, p.*, a.* from currentselection s left join patient p on p.pati_id=s.select_patientid left join appointment a on a.appo_id=s.select_appointmentid where s.select_practitionerid=@practitionerID and s.select_pcname<>@pcName order by s.select_pcname",
                    (selection, patient, appointment) =>
                    {
                        selection.Patient = patient;
                        selection.Appointment = appointment;
                        return selection;
                    },
                    new { pcName, practitionerID }, splitOn: "pati_id,appo_id").ToList();
            }
        }

        #endregion
    }
}
