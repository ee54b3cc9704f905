// Part of the stand-in for the agenda module (see Pages.cs): the appointments that the schedule view shows.
using P7DataCenter;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace PodosatAgenda.Model
{
    public class MeetingAppointment : Telerik.Windows.Controls.ScheduleView.Appointment
    {
        public string AppoID { get; set; }
        public Brush BgColor { get; set; }

        /// <summary>
        /// The schedule view's appointments for the appointments of the known types.
        /// </summary>
        public static List<MeetingAppointment> AppointmentListToMeetingAppointmentList(List<VAppointment> list, List<string> motifIDs)
        {
            return list.Where(ro => motifIDs.Contains(ro.Appo_TypeID)).Select(ro => new MeetingAppointment()
            {
                AppoID = ro.Appo_ID,
                Start = ro.Appo_StartDate,
                End = ro.Appo_StartDate.AddMinutes(ro.Appo_Duration),
                Subject = ro.Appo_Subject,
            }).ToList();
        }
    }
}
