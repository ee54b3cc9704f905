/*
 * Tests the agenda's data calls on PodosatDataProvider, each on the new base that DatabaseTest
 * creates. Every test starts with one practitioner and two patients, P1 and P2, where P2 has no
 * birth date and no foot size. Tests save appointments filled by NewAppointment and read them back
 * through the appointment list, the appointment by ID, patient search and the selections of other
 * computers. Saves answer with a caption in the language passed, "success" when the row is
 * written.
 */
using System;
using System.Linq;
using P7DataCenter;
using Xunit;

namespace Cadelio.Tests
{
    public class AgendaTests : DatabaseTest
    {
        /// <summary>
        /// Owner of every appointment NewAppointment fills; created again for each test, since
        /// xUnit builds a new instance per test.
        /// </summary>
        private readonly Practitioner prac;
        /// <summary>
        /// Read once per instance, so every offset in a test counts from the same midnight:
        /// today.AddHours(9) is 9:00 today.
        /// </summary>
        private readonly DateTime today = DateTime.Today;

        public AgendaTests()
        {
            prac = PractitionerTests.CreatePractitioner("anne@example.fr", "secret");
            // P2's null birth date and foot size exercise rows with missing values.
            Sql("insert into patient (pati_id, pati_firstname, pati_lastname, pati_birthdate, pati_gender, pati_footsize) values "
                + "('P1', 'Jean', 'Marchand', '1960-04-02', 'M', 42.5), ('P2', 'Lucie', 'Bernard', null, 'F', null)");
        }

        /// <summary>
        /// Fills an appointment as the consultation list of the navigation does before it saves.
        /// </summary>
        private Appointment NewAppointment(string patientID, DateTime start)
        {
            // A new Guid on each call, so two calls give two rows; the 30-minute duration matches
            // the "followup" type's tag checked in GetAppoinmentTypes.
            return new Appointment()
            {
                Appo_ID = Guid.NewGuid().ToString(),
                Appo_PatientID = patientID,
                Appo_PracticionnerID = prac.Prac_ID,
                Appo_UpdatedBy = prac.Prac_ID,
                Appo_UpdatedDate = DateTime.Now,
                Appo_StartDate = start,
                Appo_Duration = 30,
                Appo_Subject = "Semelles",
                Appo_TypeID = "followup",
                Appo_Room = "none",
                Appo_Status = "new",
            };
        }

        [Fact]
        public void SaveAppointment_InsertsThenUpdatesAndDeleteRemovesIt()
        {
            var app = NewAppointment("P1", today.AddHours(9));
            // The first save of this Appo_ID inserts the row.
            Assert.Equal("success", PodosatDataProvider.SaveAppointment(app, "FR"));

            app.Appo_Room = "room2";
            app.Appo_Status = "arrived";
            app.Appo_Subject = "Contrôle";
            // Saving the same Appo_ID again updates it, so the list below still holds a single
            // row.
            Assert.Equal("success", PodosatDataProvider.SaveAppointment(app, "FR"));

            // From yesterday to the day after tomorrow; the empty patient filter and the "none"
            // status keep every appointment of the practitioner.
            var list = PodosatDataProvider.GetAppointmentList(today.AddDays(-1), today.AddDays(2), prac.Prac_ID, "", "none");
            var read = Assert.Single(list);
            Assert.Equal("Contrôle", read.Appo_Subject);
            Assert.Equal("room2", read.RoomID);
            Assert.Equal("arrived", read.StatusID);
            Assert.Equal(today.AddHours(9), PodosatDataProvider.GetVAppointmentByID(app.Appo_ID).Appo_StartDate);

            // Deleting needs only the ID.
            Assert.Equal("success", PodosatDataProvider.DeleteAppointment(new Appointment() { Appo_ID = app.Appo_ID }, "FR"));
            Assert.Empty(PodosatDataProvider.GetAppointmentList(today.AddDays(-1), today.AddDays(2), prac.Prac_ID, "", "none"));
        }

        [Fact]
        public void SaveAppointment_OfAnUnknownPatientGivesTheErrorCaption()
        {
            // No patient P9 is in the base, so the save fails and answers with the English
            // caption.
            Assert.Equal("Saving failed.", PodosatDataProvider.SaveAppointment(NewAppointment("P9", today.AddHours(9)), "EN"));
        }

        [Fact]
        public void GetAppointmentList_KeepsTheRangeThePractitionerAndTheFilters()
        {
            // Four appointments: P1 at 9:00 and P2 at 10:00 today, P1 in three days, and the
            // colleague's P1 at 11:00.
            PodosatDataProvider.SaveAppointment(NewAppointment("P1", today.AddHours(9)), "FR");
            var other = NewAppointment("P2", today.AddHours(10));
            other.Appo_Status = "done";
            PodosatDataProvider.SaveAppointment(other, "FR");
            PodosatDataProvider.SaveAppointment(NewAppointment("P1", today.AddDays(3)), "FR");
            var colleague = PractitionerTests.CreatePractitioner("paul@example.fr", "secret", "Petit");
            var hisApp = NewAppointment("P1", today.AddHours(11));
            hisApp.Appo_PracticionnerID = colleague.Prac_ID;
            PodosatDataProvider.SaveAppointment(hisApp, "FR");

            var day = PodosatDataProvider.GetAppointmentList(today.AddDays(-1), today.AddDays(1), prac.Prac_ID, "", "none");

            // The window drops the one in three days and the colleague's; P1 then P2 is also their
            // start order.
            Assert.Equal(new[] { "P1", "P2" }, day.Select(ro => ro.Appo_PatientID));
            // A patient filter keeps only that patient; a status filter keeps only rows with that
            // status, here "done".
            Assert.Equal("P2", PodosatDataProvider.GetAppointmentList(today, today.AddDays(1), prac.Prac_ID, "P2", "none").Single().Appo_PatientID);
            Assert.Equal("P2", PodosatDataProvider.GetAppointmentList(today, today.AddDays(1), prac.Prac_ID, "", "done").Single().Appo_PatientID);
        }

        [Fact]
        public void GetAppoinmentTypes_StartsWithThePlaceholderAndTagsTheDurations()
        {
            var types = PodosatDataProvider.GetAppoinmentTypes("FR");

            // The first entry is the "none" placeholder, the same value the list calls take for no
            // status filter.
            Assert.Equal("none", types[0].Value);
            Assert.Equal("-- Motif --", types[0].Display);
            var followup = types.Single(ro => ro.Value == "followup");
            Assert.Equal("Consultation de suivi", followup.Display);
            // The tag holds the type's duration in minutes as text.
            Assert.Equal("30", followup.Tag);
        }

        [Fact]
        public void GetPatientsByFilter_FindsByLastOrFirstName()
        {
            // Matching ignores case and takes a part anywhere in a name: "ar" finds both patients.
            Assert.Equal(new[] { "P1" }, PodosatDataProvider.GetPatientsByFilter("march").Select(ro => ro.Pati_ID));
            // Two words match the first name and the start of the last name; the display puts the
            // last name first, then the birth date.
            Assert.Equal("Marchand Jean (02/04/1960)", PodosatDataProvider.GetPatientsByFilter("jean mar").Single().Display);
            Assert.Equal(2, PodosatDataProvider.GetPatientsByFilter("ar").Count);
            // The foot size comes back as a decimal.
            Assert.Equal(42.5m, PodosatDataProvider.GetPatientByID("P1").Pati_FootSize);
        }

        [Fact]
        public void GetOtherPCSelection_LeavesThisPcOutAndFillsPatientAndAppointment()
        {
            var app = NewAppointment("P1", today.AddHours(9));
            PodosatDataProvider.SaveAppointment(app, "FR");
            // Columns by position: computer, practitioner, patient, appointment, location; PC3
            // belongs to another practitioner.
            Sql("insert into currentselection values ('PC1', @prac, 'P2', null, 0), ('PC2', @prac, 'P1', @app, 2), ('PC3', 'someone else', 'P1', null, 2)",
                new { prac = prac.Prac_ID, app = app.Appo_ID });

            // PC1 is the asking computer and PC3 another practitioner's, so only PC2 remains.
            var selection = Assert.Single(PodosatDataProvider.GetOtherPCSelection("PC1", prac.Prac_ID));

            Assert.Equal("PC2", selection.Select_PCName);
            Assert.Equal(2, selection.Select_Location);
            Assert.Equal("Marchand", selection.Patient.Pati_LastName);
            Assert.Equal(app.Appo_ID, selection.Appointment.Appo_ID);
            // Asked from PC2, PC1's row comes back, and its null appointment gives a null
            // Appointment.
            Assert.Null(PodosatDataProvider.GetOtherPCSelection("PC2", prac.Prac_ID).Single().Appointment);
        }
    }
}
