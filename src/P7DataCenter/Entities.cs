using System;

namespace P7DataCenter
{
    /// <summary>
    /// A practitioner of the practice, who logs in to Cadélio.
    /// </summary>
    public class Practitioner
    {
        public string Prac_ID { get; set; }
        public string Prac_AgencyID { get; set; }
        public string Prac_HeadQuarterID { get; set; }
        public string Prac_Type { get; set; }
        public string Prac_ProfilID { get; set; }
        public string Prac_ClientAccountNumber { get; set; }
        public string Prac_Title { get; set; }
        public string Prac_FirstName { get; set; }
        public string Prac_LastName { get; set; }
        public string Prac_FullName { get; set; }
        public string Prac_Gender { get; set; }
        public string Prac_Language { get; set; }
        public string Prac_Speciality { get; set; }
        public string Prac_Status { get; set; }
        public string Prac_Address1 { get; set; }
        public string Prac_PostCode { get; set; }
        public string Prac_CityID { get; set; }
        public string Prac_Country { get; set; }
        public string Prac_PhoneNumber { get; set; }
        public string Prac_MobileNumber { get; set; }
        public string Prac_MailAddress { get; set; }
        public string Prac_Password { get; set; }
        public string Prac_RPPSNumber { get; set; }
        public string Prac_IDNumber { get; set; }
        public string Prac_CreatedBy { get; set; }
        public DateTime? Prac_CreatedDate { get; set; }
        public string Prac_UpdatedBy { get; set; }
        public DateTime? Prac_UpdatedDate { get; set; }
    }

    /// <summary>
    /// The installation of Cadélio on a computer of the practice, with the client account it is activated for.
    /// </summary>
    public class PodosatVersions
    {
        public string Vers_ID { get; set; }
        public string Vers_AccountNumber { get; set; }
        public string Vers_ComputerName { get; set; }
        public string Vers_Number { get; set; }
        public bool Vers_IsBeta { get; set; }
        public DateTime? Vers_ReleaseDate { get; set; }
        public DateTime? Vers_InstallationDate { get; set; }
        public DateTime? Vers_RemindDate { get; set; }
    }

    /// <summary>
    /// An appointment of a patient with a practitioner.
    /// </summary>
    public class Appointment
    {
        public string Appo_ID { get; set; }
        public string Appo_PatientID { get; set; }
        public string Appo_PracticionnerID { get; set; }
        public DateTime Appo_StartDate { get; set; }
        public int Appo_Duration { get; set; }
        public string Appo_Subject { get; set; }
        public string Appo_TypeID { get; set; }
        public string Appo_Room { get; set; }
        public string Appo_Status { get; set; }
        public string Appo_UpdatedBy { get; set; }
        public DateTime? Appo_UpdatedDate { get; set; }
    }

    /// <summary>
    /// An appointment as the agenda reads it, with its room and status.
    /// </summary>
    public class VAppointment : Appointment
    {
        public string RoomID { get; set; }
        public string StatusID { get; set; }
    }

    /// <summary>
    /// A patient of the practice.
    /// </summary>
    public class Patient
    {
        public string Pati_ID { get; set; }
        public string Pati_FirstName { get; set; }
        public string Pati_LastName { get; set; }
        public DateTime? Pati_BirthDate { get; set; }
        public string Pati_Gender { get; set; }
        public decimal? Pati_FootSize { get; set; }
    }

    /// <summary>
    /// What a PC of the practice has open: the patient, the appointment and where in the program.
    /// </summary>
    public class CurrentSelection
    {
        public string Select_PCName { get; set; }
        public int? Select_Location { get; set; }
        public Patient Patient { get; set; }
        public Appointment Appointment { get; set; }
    }
}
