/*
 * Holds a patient's name, birth date, gender and foot size, and builds the label that patient
 * lists show.
 */
using System;

namespace P7DataCenter.CustomClasses
{
    /// <summary>
    /// A patient as the lists and the current selection show him.
    /// </summary>
    public class PatientVM
    {
        public PatientVM()
        {
        }

        /// <summary>
        /// Sets only gender and foot size; the ID and names stay null.
        /// </summary>
        public PatientVM(string gender, int footSize)
        {
            Pati_Gender = gender;
            Pati_FootSize = footSize;
        }

        public string Pati_ID { get; set; }
        public string Pati_FirstName { get; set; }
        public string Pati_LastName { get; set; }
        public DateTime? Pati_BirthDate { get; set; }
        public string Pati_Gender { get; set; }
        public int Pati_FootSize { get; set; }

        public string Display
        {
            // Gives "Last First (05/03/1980)", with the birth date part only when it is set.
            get { return Pati_LastName + " " + Pati_FirstName + (Pati_BirthDate.HasValue ? " (" + Pati_BirthDate.Value.ToString("dd/MM/yyyy") + ")" : ""); }
        }
    }
}
