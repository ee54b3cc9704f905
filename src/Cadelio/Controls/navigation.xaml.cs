/*
 * Hosts the main screen. Each horizontal-menu entry swaps the page inside grdContainer, and an
 * overlay holds an agenda scheduler beside a side form for booking, editing, deleting or starting
 * a consultation from an appointment. The Loaded handler shows the home page, loads the
 * appointment-type IDs and runs InitPage once, guarded by the initiated flag. The scheduler
 * selection, save, delete and start-consultation handlers all share currentAppointment; when it is
 * null, a save creates a new record. Patient lookup in the editable combo box waits until typing
 * has paused for one second: key-down stops a DispatcherTimer, key-up restarts it, and its tick
 * runs StartSearch. The follow button reads what other PCs have selected for this practitioner and
 * copies that patient, appointment and possibly page here.
 */
using P7DataCenter;
using P7DataCenter.CustomClasses;
using PodosatControls;
using PodosatLogManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using PodosatPatients;
using PodosatHome;
using PodosatAgenda;
using PodosatConsultations;
using PodosatStatistics;
using PodosatAgenda.Model;

namespace Cadelio.Controls
{
    /// <summary>
    /// Main navigation page of the application.
    /// </summary>
    public partial class Navigation : UserControl
    {
        #region LogOffEvent

        /// <summary>
        /// Represents the method that will handle the logoff event
        /// </summary>
        /// <param name="sender"></param>
        public delegate void LogOffEventHandler(object sender);

        /// <summary>
        /// Occurs when the user logs off.
        /// </summary>
        public event LogOffEventHandler LogOff;

        #endregion

        /// <summary>
        /// Holds off the patient search until typing pauses. Each key-down stops it and each
        /// qualifying key-up starts it again, so StartSearch runs only after a full second with no
        /// key released.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;
        private Storyboard sbExpand;
        private Storyboard sbcollapse;
        /// <summary>
        /// Set in InitPage's finally block, so InitPage never runs twice, even when its first run
        /// failed partway.
        /// </summary>
        private bool initiated = false;
        /// <summary>
        /// Values of the appointment types, passed to every MeetingAppointment conversion. Null
        /// until LoadMotifs succeeds.
        /// </summary>
        private List<string> motifIDs;
        /// <summary>
        /// Appointment shown in the side form. When it is null, SaveAppointment creates a new
        /// appointment with a fresh GUID instead of updating one.
        /// </summary>
        private VAppointment currentAppointment;
        private Visibility updateVisibility;
        /// <summary>
        /// Setting this also pushes the value to the menu's update button, so both stay in step.
        /// </summary>
        public Visibility UpdateVisibility
        {
            get { return updateVisibility; }
            set
            {
                updateVisibility = value;
                phmMenu.UpdateButtonVisibility = value;
            }
        }
        /// <summary>
        /// Results of the last patient search. Key-up checks it for an exact display-text match so
        /// it can skip a new query.
        /// </summary>
        List<PatientVM> patientSource = new List<PatientVM>();
        /// <summary>
        /// Background for appointments that are not selected. ClearControls applies it to all of
        /// them, and the selection handler then paints the chosen one green.
        /// </summary>
        private SolidColorBrush grayColor = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush greenColor = new SolidColorBrush(Colors.LightGreen);



        /// <summary>
        /// The collapse storyboard's Completed handler hides the popup only after the animation
        /// ends, so the collapse stays visible while it runs.
        /// </summary>
        public Navigation()
        {
            InitializeComponent();
            sbExpand = (Storyboard)TryFindResource("sbExpand");
            sbcollapse = (Storyboard)TryFindResource("sbCollapse");
            sbcollapse.Completed += Sbcollapse_Completed;
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {

            // The tick posts its work at Background priority and stops the timer before searching,
            // so one start of the timer gives exactly one search.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    timer.Stop();
                    prgWait.Visibility = Visibility.Collapsed;
                    StartSearch();
                }));
        }


        /// <summary>
        /// Fills the form's combo boxes and the practitioner list, then picks a practitioner.
        /// Errors are logged, and initiated is still set.
        /// </summary>
        private void InitPage()
        {
            try
            {

                PodosatControls.MultiLanguageHelper.InitialiseUserInterface(Layoutroot, this.GetType().Name);
                PodosatControls.MultiLanguageHelper.FillCombobox(cmbSalle, "Appo_Room", "none", true, false);
                PodosatControls.MultiLanguageHelper.FillCombobox(cmbStatus, "Appo_Status", "new", true, false);
                cmbPractitioner.ItemsSource = PodosatDataProvider.GetPractitioners(Tools.CurrentPrat.Prac_AgencyID, Tools.CurrentLanguage);
                // A practitioner sees their own agenda straight away, because selecting their ID
                // fires the selection handler, which loads appointments. Other users get index 0,
                // which the handlers treat as "no practitioner", and an explicitly empty agenda.
                if (Tools.CurrentPrat.Prac_Type == "practitioner")
                {
                    cmbPractitioner.SelectedValue = Tools.CurrentPrat.Prac_ID;
                }
                else
                {
                    cmbPractitioner.SelectedIndex = 0;
                    schAgenda.AppointmentsSource = MeetingAppointment.AppointmentListToMeetingAppointmentList(new List<VAppointment>(), motifIDs);
                    schAgenda.SelectedAppointment = null;

                }
                // Index 0 of the appointment-type combo is a placeholder; SaveAppointment refuses
                // to save while it is selected.
                cmbMotif.ItemsSource = PodosatDataProvider.GetAppoinmentTypes(Tools.CurrentLanguage);
                cmbMotif.SelectedIndex = 0;


            }
            catch (Exception ex)
            {

                LogManager.ParseError(ex, "InitialiseConsultations", false);
            }
            finally
            {
                initiated = true;
            }
        }

        private void Sbcollapse_Completed(object sender, EventArgs e)
        {
            grdPopup.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Compares the menu's ActiveMenu string with each known key; a matching branch replaces
        /// the content of grdContainer. An unknown key leaves the page as it is, but the follow
        /// button's visibility is still refreshed at the end.
        /// </summary>
        private void PodosatHorizontalMenu_Click(object sender)
        {
            if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "patients")
            {
                grdContainer.Children.Clear();
                grdContainer.Children.Add(new PatientsMain(phmMenu));
            }
            else if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "home")
            {
                grdContainer.Children.Clear();
                ucHome uh = new ucHome();
                uh.AgendaClicked += Home_AgendaClicked;
                grdContainer.Children.Add(uh);
            }
            else if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "print")
            {
                grdContainer.Children.Clear();
                grdContainer.Children.Add(new UnderConstruction());
            }
            else if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "consultation")
            {
                // A consultation page needs both a current appointment and a current patient.
                // Without them the consultation-list overlay opens so an appointment can be picked
                // or created.
                if (Tools.CurrentAppointment != null && Tools.CurrentPatient != null)
                {
                    grdContainer.Children.Clear();
                    ConsultationTray ct = new ConsultationTray(Tools.Location.Consultations);
                    grdContainer.Children.Add(ct);
                }
                else
                {
                    // Going to index 0 first and then back to the user's own ID makes the
                    // selection change twice. The second change reloads the appointments even when
                    // the user's ID was already selected.
                    cmbPractitioner.SelectedIndex = 0;
                    grdConsultationList.Visibility = Visibility.Visible;
                    cmbPractitioner.SelectedValue = Tools.CurrentPrat.Prac_ID;
                }
            }
            else if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "statistics")
            {
                grdContainer.Children.Clear();
                StatisticsMain sm = new StatisticsMain();
                grdContainer.Children.Add(sm);
            }
            else if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "settings")
            {
                grdContainer.Children.Clear();
                Settings set = new Settings();
                grdContainer.Children.Add(set);
            }
            else if ((sender as PodosatControls.PodosatHorizontalMenu).ActiveMenu == "workshop")
            {
                LoadWorkshopPage();
            }

            CheckOtherPCs();
        }

        /// <summary>
        /// Replaces the current page with a fresh cart page each time; nothing from an earlier
        /// visit is kept.
        /// </summary>
        private void LoadWorkshopPage()
        {
            grdContainer.Children.Clear();
            var page = new PodosatAtelier.Cart.Cart();
            grdContainer.Children.Add(page);
        }

        /// <summary>
        /// Loads the consultation tray with a user control coming from another page.
        /// </summary>
        /// <param name="uc">The uc.</param>
        public void LoadConsultationsFromExternalPage(UserControl uc)
        {
            grdContainer.Children.Clear();
            // The tray is opened with the NewConsultationFromBarcode location, and the given
            // control goes in before the tray is shown. ActivateConsultation then keeps the menu's
            // highlighted entry in step with the page.
            ConsultationTray ct = new ConsultationTray(Tools.Location.NewConsultationFromBarcode);
            ct.AddUserControlFromExternalPage(uc);

            grdContainer.Children.Add(ct);

            phmMenu.ActivateConsultation();
        }

        /// <summary>
        /// The follow button appears only when at least one other PC has a selection recorded for
        /// this PC and the current practitioner.
        /// </summary>
        private void CheckOtherPCs()
        {
            if (PodosatDataProvider.GetOtherPCSelection(Tools.PCName, Tools.CurrentPrat.Prac_ID).Count > 0)
            {
                grdFollow.Visibility = Visibility.Visible;
            }
            else
            {
                grdFollow.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The home and agenda pages lead to each other through their events. Each new page gets
        /// its handler attached again, because the old instance is thrown away. ResetMenu clears
        /// the menu's highlight, since the agenda is not one of its entries.
        /// </summary>
        private void Home_AgendaClicked(object sender)
        {
            grdContainer.Children.Clear();
            ucAgenda uag = new ucAgenda();
            uag.HomeClicked += Agenda_HomeClicked;
            grdContainer.Children.Add(uag);
            phmMenu.ResetMenu();
        }

        private void Agenda_HomeClicked(object sender)
        {
            grdContainer.Children.Clear();
            ucHome uh = new ucHome();
            uh.AgendaClicked += Home_AgendaClicked;
            grdContainer.Children.Add(uh);
        }

        /// <summary>
        /// WPF can raise Loaded again each time the control re-enters the visual tree. The home
        /// page, the appointment-type IDs and the header text are refreshed every time, but
        /// InitPage and the first follow check run only once.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            grdContainer.Children.Clear();
            // Runs before InitPage, so motifIDs is already filled when InitPage builds its empty
            // agenda.
            LoadMotifs();
            ucHome uh = new ucHome();
            uh.AgendaClicked += Home_AgendaClicked;
            grdContainer.Children.Add(uh);
            // Registers this instance globally, so other pages can reach it, for example to call
            // LoadConsultationsFromExternalPage.
            Tools.NavigationPage = this;
            tbCurrentUser.Text = Tools.CurrentPrat.Prac_FullName;
            tbCurrentUser1.Text = Tools.CurrentPrat.Prac_FullName;
            tbProfession.Text = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "speciality", Tools.CurrentPrat.Prac_Speciality);
            if (!initiated)
            {
                InitPage();
                CheckOtherPCs();
            }
        }

        private void SetCurrentPatient(Patient patient)
        {
            // A missing foot size becomes 0 in the new PatientVM.
            Tools.CurrentPatient = new PatientVM(patient.Pati_Gender, patient.Pati_FootSize.HasValue ? Convert.ToInt32(patient.Pati_FootSize) : 0)
            {
                Pati_FirstName = patient.Pati_FirstName,
                Pati_LastName = patient.Pati_LastName,
                Pati_BirthDate = patient.Pati_BirthDate,
                Pati_ID = patient.Pati_ID
            };
        }

        /// <summary>
        /// Loads the appointment types and keeps only their values. On failure the error is logged
        /// and motifIDs keeps whatever it held before.
        /// </summary>
        private void LoadMotifs()
        {
            try
            {
                List<CustomItem> list = PodosatDataProvider.GetAppoinmentTypes(Tools.CurrentLanguage);
                motifIDs = list.Select(ro => ro.Value).ToList();
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "LoadMotifs", false);

            }
        }

        /// <summary>
        /// Toggles the user-options popup. Opening makes it visible before the expand animation
        /// starts; closing starts the collapse animation, whose Completed handler hides it.
        /// </summary>
        private void btnUserOptions_Click(object sender, RoutedEventArgs e)
        {
            if (grdPopup.Visibility == Visibility.Visible)
            {
                sbcollapse.Begin();
            }
            else
            {
                grdPopup.Visibility = Visibility.Visible;
                sbExpand.Begin();
            }
        }

        private void btnLogOff_Click(object sender, RoutedEventArgs e)
        {
            sbcollapse.Begin();
            string title = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "display", "make-your-choice");
            string message = PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "display", "want-to-logoff");
            MessageBoxResult result = LogManager.ShowMessageBox(title, message, true);
            // The current patient and practitioner are cleared only after the user confirms, and
            // before LogOff is raised, so listeners see no logged-in user. Nothing happens if no
            // handler is attached.
            if (result == MessageBoxResult.Yes)
            {
                Tools.CurrentPatient = null;
                Tools.CurrentPrat = null;
                LogOff?.Invoke(this);
            }
        }

        /// <summary>
        /// Opens the settings page from the user popup and clears the menu highlight, since the
        /// page was not reached through the menu.
        /// </summary>
        private void btnEditProfil_Click(object sender, RoutedEventArgs e)
        {
            sbcollapse.Begin();
            grdContainer.Children.Clear();
            grdContainer.Children.Add(new Settings());
            phmMenu.ResetMenu();
        }

        /// <summary>
        /// The form is reset on every change. Index 0 is the "none" entry, so choosing it loads
        /// nothing.
        /// </summary>
        private void cmbPractitioner_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ClearControls();
            if (cmbPractitioner.SelectedIndex > 0)
            {
                string pracID = (cmbPractitioner.SelectedItem as CustomItem).Value;
                LoadAppointments(pracID);
            }
        }

        private void LoadAppointments(string pracID)
        {
            // The query covers one day more on each side of the visible range. For example, a
            // visible range from day 10 to day 16 fetches appointments from day 9 to day 17. The
            // two empty arguments are passed through unchanged.
            List<VAppointment> list = PodosatDataProvider.GetAppointmentList(schAgenda.VisibleRange.Start.AddDays(-1), schAgenda.VisibleRange.End.AddDays(1), pracID, "", "none");
            schAgenda.AppointmentsSource = MeetingAppointment.AppointmentListToMeetingAppointmentList(list, motifIDs);
            schAgenda.SelectedAppointment = null;
            // Scrolls the time ruler to the current hour and then resets the form, which also
            // paints every freshly loaded appointment gray.
            schAgenda.ScrollTimeRuler(TimeSpan.FromHours(DateTime.Now.Hour), true);
            ClearControls();
        }

        /// <summary>
        /// Puts the side form back to its defaults: today's date, the current time, placeholder
        /// type and room, status "new" and a 15-minute duration. It also empties the patient list
        /// and paints every appointment in the scheduler's list gray.
        /// </summary>
        private void ClearControls()
        {
            dtAppointmentDate.SelectedDate = DateTime.Now;
            rtiTime.SelectedValue = DateTime.Now;
            txtComment.Text = "";
            cmbMotif.SelectedIndex = 0;
            cmbSalle.SelectedIndex = 0;
            cmbStatus.SelectedValue = "new";
            nuDuration.Value = 15;
            cmbPatient.ItemsSource = null;
            if (schAgenda.AppointmentsSource != null)
            {
                foreach (MeetingAppointment app in schAgenda.AppointmentsSource as List<MeetingAppointment>)
                {
                    app.BgColor = grayColor;
                }
            }
        }


        private void grdConsultationList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closes only when the click landed on the overlay grid itself, the dim backdrop, not
            // on any control inside it.
            if (e.OriginalSource is Grid grid && grid.Name == "grdConsultationList")
            {
                grdConsultationList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cancels the scheduler's own creation. Instead it prepares the side form for a new
        /// appointment: the date comes from the start of the visible range, the time from the slot
        /// that was clicked, and the patient box is unlocked so a patient can be searched.
        /// </summary>
        private void schAgenda_AppointmentCreating(object sender, AppointmentCreatingEventArgs e)
        {
            cmbPatient.ItemsSource = null;
            cmbPatient.IsEnabled = true;
            dtAppointmentDate.SelectedDate = schAgenda.VisibleRange.Start;
            rtiTime.SelectedValue = e.Appointment.Start;
            cmbMotif.SelectedIndex = 0;
            cmbSalle.SelectedIndex = 0;
            txtComment.Text = "";
            cmbStatus.SelectedIndex = 0;
            btnDelete.Visibility = Visibility.Collapsed;
            btnSave.Visibility = Visibility.Visible;
            btnStartConsultation.Visibility = Visibility.Visible;
            spButtons.Visibility = Visibility.Visible;
            e.Cancel = true;
        }

        /// <summary>
        /// Cancelled so that changes go through the side form and SaveAppointment, never through
        /// the scheduler's built-in editing.
        /// </summary>
        private void schAgenda_AppointmentEditing(object sender, AppointmentEditingEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Suppresses the scheduler's built-in dialog; the side form takes its place.
        /// </summary>
        private void schAgenda_ShowDialog(object sender, ShowDialogEventArgs e)
        {
            e.Cancel = true;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes by ID only, after confirmation, then reloads the agenda for the practitioner
            // currently selected. The delete button is shown only after an appointment has been
            // selected, which sets currentAppointment.
            if (LogManager.ShowMessageBox(Tools.DeleteItemMessage, "Cadélio", true) == MessageBoxResult.Yes)
            {
                Appointment app = new Appointment() { Appo_ID = currentAppointment.Appo_ID };
                PodosatDataProvider.DeleteAppointment(app, Tools.CurrentPrat.Prac_Language);
                ClearControls();
                string pracID = cmbPractitioner.SelectedValue.ToString();
                LoadAppointments(pracID);
            }
        }

        /// <summary>
        /// Saves the appointment.
        /// </summary>
        private string SaveAppointment()
        {
            try
            {
                // Resets all five borders first, so highlights left over from an earlier failed
                // attempt disappear.
                cmbPatient.BorderBrush = Tools.ControlBorderBrush;
                dtAppointmentDate.BorderBrush = Tools.ControlBorderBrush;
                brdTime.BorderBrush = Tools.ControlBorderBrush;
                cmbMotif.BorderBrush = Tools.ControlBorderBrush;
                cmbPractitioner.BorderBrush = Tools.ControlBorderBrush;

                if (dtAppointmentDate.SelectedDate != null)
                {
                    // A save needs a date, a time, a real appointment type, a real practitioner
                    // (index 0 is a placeholder in both) and any patient entry.
                    if (rtiTime.SelectedValue != null && cmbMotif.SelectedIndex > 0 && cmbPractitioner.SelectedIndex > 0 && cmbPatient.SelectedIndex >= 0)
                    {
                        Appointment APP = new Appointment();
                        cmbPatient.BorderBrush = dtAppointmentDate.BorderBrush = brdTime.BorderBrush = cmbMotif.BorderBrush = cmbPractitioner.BorderBrush = Tools.BorderInactiveBrush;

                        // An update keeps the stored patient and practitioner, so the combo boxes
                        // cannot move an existing appointment. A new appointment takes them from
                        // the combo boxes.
                        if (currentAppointment != null)
                        {
                            APP.Appo_ID = currentAppointment.Appo_ID;
                            APP.Appo_PatientID = currentAppointment.Appo_PatientID;
                            APP.Appo_PracticionnerID = currentAppointment.Appo_PracticionnerID;
                        }
                        else
                        {
                            APP.Appo_ID = Guid.NewGuid().ToString();
                            APP.Appo_PatientID = cmbPatient.SelectedValue.ToString();
                            APP.Appo_PracticionnerID = cmbPractitioner.SelectedValue.ToString();
                        }

                        APP.Appo_UpdatedBy = Tools.CurrentPrat.Prac_ID;
                        APP.Appo_UpdatedDate = DateTime.Now;
                        // Takes the selected day at midnight and adds the picked hours and
                        // minutes. For example, a time of 14:30 adds 14 hours and then 30 minutes.
                        // Seconds are dropped.
                        APP.Appo_StartDate = dtAppointmentDate.SelectedDate.Value.Date.AddHours(rtiTime.SelectedTime.Value.Hours).AddMinutes(rtiTime.SelectedTime.Value.Minutes);
                        APP.Appo_Duration = Convert.ToInt32(nuDuration.Value);
                        APP.Appo_Subject = txtComment.Text;
                        APP.Appo_TypeID = (cmbMotif.SelectedItem as CustomItem).Value;
                        // When nothing is selected, the room and the status are both saved as
                        // null.
                        if (cmbSalle.SelectedItem != null)
                        {
                            APP.Appo_Room = (cmbSalle.SelectedItem as CaptionVM).Code;
                        }
                        else
                        {
                            APP.Appo_Room = null;
                        }

                        if (cmbStatus.SelectedItem != null)
                        {
                            APP.Appo_Status = (cmbStatus.SelectedItem as CaptionVM).Code;
                        }
                        else
                        {
                            APP.Appo_Status = null;
                        }


                        string mess = PodosatDataProvider.SaveAppointment(APP, Tools.CurrentLanguage);
                        // Reloads the saved record, so the next save updates it rather than
                        // creating a copy, and so start consultation can read the patient and ID.
                        currentAppointment = PodosatDataProvider.GetVAppointmentByID(APP.Appo_ID);

                        return mess;
                    }
                }
                // All checks run, so every missing field is highlighted at once. A date that is
                // set but incomplete in other fields also ends up here.
                if (cmbPatient.SelectedIndex == -1)
                {
                    cmbPatient.BorderBrush = Tools.BorderActiveBrush;
                }
                if (dtAppointmentDate.SelectedDate == null)
                {
                    dtAppointmentDate.BorderBrush = Tools.BorderActiveBrush;
                }
                if (rtiTime.SelectedValue == null)
                {
                    brdTime.BorderBrush = Tools.BorderActiveBrush;
                }
                if (cmbMotif.SelectedIndex == 0)
                {
                    cmbMotif.BorderBrush = Tools.BorderActiveBrush;
                }
                if (cmbPractitioner.SelectedIndex == 0)
                {
                    cmbPractitioner.BorderBrush = Tools.BorderActiveBrush;
                }
                return PodosatDataProvider.GetCaptionByFamilyAndCode(Tools.CurrentLanguage, "message", "empty-fields");
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "SaveAppointmentFromNavigation", false);
                return "error";
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string mess = SaveAppointment();
            // On success the agenda is reloaded. Any other text, the empty-fields caption or
            // "error", is shown to the user.
            if (mess == "success")
            {
                LoadAppointments(cmbPractitioner.SelectedValue.ToString());
            }
            else
            {
                LogManager.ShowMessageBox(mess, Tools.ProductName, false);
            }
        }

        private void btnStartConsultation_Click(object sender, RoutedEventArgs e)
        {
            // The appointment is saved first. Only on success do the current patient and
            // appointment come from the stored record and the consultation tray open; otherwise
            // nothing is shown.
            string mess = SaveAppointment();
            if (mess == "success")
            {
                grdConsultationList.Visibility = Visibility.Collapsed;
                var p = PodosatDataProvider.GetPatientByID(currentAppointment.Appo_PatientID);
                Tools.CurrentPatient = new PatientVM(p.Pati_Gender, p.Pati_FootSize.HasValue ? Convert.ToInt32(p.Pati_FootSize) : 0)
                {
                    Pati_FirstName = p.Pati_FirstName,
                    Pati_LastName = p.Pati_LastName,
                    Pati_BirthDate = p.Pati_BirthDate,
                    Pati_ID = p.Pati_ID
                };
                Tools.CurrentAppointment = PodosatDataProvider.GetVAppointmentByID(currentAppointment.Appo_ID);
                grdContainer.Children.Clear();
                ConsultationTray ct = new ConsultationTray(Tools.Location.Consultations);
                grdContainer.Children.Add(ct);
            }
        }

        private void cmbMotif_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Tag of an appointment type holds its default length in minutes. Selecting a type
            // with a Tag of "30" sets the duration to 30. A Tag that is not an integer, or the
            // placeholder at index 0, leaves the duration unchanged.
            if (cmbMotif.SelectedIndex > 0)
            {
                string tag = (cmbMotif.SelectedItem as CustomItem).Tag;
                int duration = 5;
                if (int.TryParse(tag, out duration))
                {
                    nuDuration.Value = duration;
                }
            }
        }

        private void schAgenda_AppointmentSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ClearControls first paints every appointment gray and resets the form; only then is
            // the selected one painted green and its values loaded.
            ClearControls();
            if (schAgenda.SelectedAppointment != null)
            {
                MeetingAppointment meetingApp = schAgenda.SelectedAppointment as MeetingAppointment;
                meetingApp.BgColor = greenColor;
                currentAppointment = PodosatDataProvider.GetVAppointmentByID(meetingApp.AppoID);
                dtAppointmentDate.SelectedDate = currentAppointment.Appo_StartDate;
                rtiTime.SelectedValue = currentAppointment.Appo_StartDate;
                cmbMotif.SelectedValue = currentAppointment.Appo_TypeID;
                nuDuration.Value = currentAppointment.Appo_Duration;

                // The room and status are applied only when present, so the defaults set by
                // ClearControls remain otherwise.
                if (currentAppointment.RoomID != null)
                {
                    cmbSalle.SelectedValue = currentAppointment.RoomID;
                }
                if (currentAppointment.StatusID != null)
                {
                    cmbStatus.SelectedValue = currentAppointment.StatusID;
                }

                Patient p = PodosatDataProvider.GetPatientByID(currentAppointment.Appo_PatientID);
                // The patient box gets a single entry for the appointment's patient and is then
                // disabled, so the patient of an existing appointment cannot be changed here.
                List<PatientVM> source =
                    new List<PatientVM>()
                    {
                        new PatientVM(){Pati_ID=p.Pati_ID, Pati_FirstName=p.Pati_FirstName, Pati_LastName=p.Pati_LastName, Pati_BirthDate=p.Pati_BirthDate}
                    };
                cmbPatient.ItemsSource = source;
                cmbPatient.SelectedIndex = 0;
                cmbPatient.IsEnabled = false;
                txtComment.Text = currentAppointment.Appo_Subject;
                spButtons.Visibility = Visibility.Visible;
                // This must come after SelectedIndex is set: setting it fires
                // cmbPatient_SelectionChanged, which hides the delete button.
                btnDelete.Visibility = Visibility.Visible;
            }
            else
            {
                // A null selection forgets the current appointment, so the next save creates a new
                // one.
                currentAppointment = null;
                spButtons.Visibility = Visibility.Collapsed;
                cmbPatient.IsEnabled = true;
            }
        }

        private void btnFollow_Click(object sender, RoutedEventArgs e)
        {
            // A second click closes the list. Otherwise the list is rebuilt: one other PC is
            // followed directly, several are listed for choice, and none does nothing.
            if (brdFollow.Visibility == Visibility.Visible)
            {
                brdFollow.Visibility = Visibility.Collapsed;
                return;
            }
            spFollow.Children.Clear();
            var items = PodosatDataProvider.GetOtherPCSelection(Tools.PCName, Tools.CurrentPrat.Prac_ID);
            if (items.Count == 1)
            {
                Follow(items[0]);
                return;
            }
            if (items.Count > 1)
            {
                brdFollow.Visibility = Visibility.Visible;
                foreach (var item in items)
                {
                    // Each entry keeps its selection in Tag, so Li_Clicked can pass it to Follow.
                    ListItem li = new ListItem(item.Select_PCName);
                    li.Clicked += Li_Clicked;
                    li.Tag = item;
                    spFollow.Children.Add(li);
                }

            }
        }

        private void Li_Clicked(object sender, RoutedEventArgs e)
        {
            brdFollow.Visibility = Visibility.Collapsed;
            Follow((sender as ListItem).Tag as CurrentSelection);
        }

        /// <summary>
        /// Queries the selections again and takes the first entry with the same PC name, so the
        /// other PC's latest state is used. Any exception, including one from First when that PC
        /// has no entry any more, is caught and ignored.
        /// </summary>
        private void Follow(CurrentSelection item)
        {
            try
            {
                Tools.FollowedPC = item.Select_PCName;
                var link = PodosatDataProvider.GetOtherPCSelection(Tools.PCName, Tools.CurrentPrat.Prac_ID).First(ro => ro.Select_PCName == item.Select_PCName);
                // Nothing changes unless the other PC has a location. Then the patient, and the
                // appointment when one is linked, become current.
                if (link.Select_Location.HasValue)
                {
                    SetCurrentPatient(link.Patient);
                    if (link.Appointment != null)
                    {
                        Tools.CurrentAppointment = PodosatDataProvider.GetVAppointmentByID(link.Appointment.Appo_ID);
                    }
                    // Only the ExternalConsultations location changes the page here; any other
                    // location updates only the current patient and appointment.
                    switch ((Tools.Location)link.Select_Location)
                    {
                        case Tools.Location.ExternalConsultations:
                            grdContainer.Children.Clear();
                            ConsultationTray ct = new ConsultationTray(Tools.Location.ExternalConsultations);
                            grdContainer.Children.Add(ct);
                            break;
                        default:
                            break;
                    }

                }
            }
            catch (Exception)
            {

            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            sbcollapse.Begin();
        }

        /// <summary>
        /// Any selected patient shows the save and start buttons and hides delete. This covers both
        /// a new booking and the programmatic selection made when an appointment is picked.
        /// </summary>
        private void cmbPatient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPatient.SelectedIndex >= 0)
            {
                spButtons.Visibility = Visibility.Visible;
                btnSave.Visibility = Visibility.Visible;
                btnStartConsultation.Visibility = Visibility.Visible;
                btnDelete.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stopping on key-down, and starting again on key-up, means the one-second wait restarts
        /// with each key.
        /// </summary>
        private void cmbPatient_KeyDown(object sender, KeyEventArgs e)
        {
            timer.Stop();
        }

        private void cmbPatient_KeyUp(object sender, KeyEventArgs e)
        {
            // Searches only from three characters on: "ab" stops the timer and hides the progress
            // bar, "abc" starts it. An exact match on the display text in the last results is
            // selected at once, with no new query.
            if (cmbPatient.Text.Length > 2)
            {
                var exist = patientSource.FirstOrDefault(ro => ro.Display == cmbPatient.Text);
                if (exist != null)
                {
                    cmbPatient.SelectedItem = exist;
                    prgWait.Visibility = Visibility.Collapsed;
                    timer.Stop();
                }
                else
                {
                    prgWait.Visibility = Visibility.Visible;
                    timer.Start();
                }
            }
            else
            {
                timer.Stop();
                prgWait.Visibility = Visibility.Collapsed;
            }
        }

        private void StartSearch()
        {
            try
            {
                // The length is checked again because the text may have changed since the timer
                // started. Text shorter than three characters closes and empties the drop-down.
                if (cmbPatient.Text.Length > 2)
                {
                    patientSource = PodosatDataProvider.GetPatientsByFilter(cmbPatient.Text);

                    cmbPatient.ItemsSource = patientSource;
                    cmbPatient.IsDropDownOpen = true;
                    // PART_EditableTextBox is the text box inside the editable ComboBox template.
                    // Moving its caret to the end lets typing continue after the text once the
                    // drop-down has opened.
                    TextBox tb = (TextBox)cmbPatient.Template.FindName("PART_EditableTextBox", cmbPatient);

                    if (tb != null && tb.Text.Length > 0)
                    {
                        tb.CaretIndex = tb.Text.Length;
                    }
                }
                else
                {
                    cmbPatient.IsDropDownOpen = false;
                    cmbPatient.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.ParseError(ex, "PatientKeyup", false);
            }
        }

        /// <summary>
        /// Closes the consultation-list overlay without changing its form or the selected
        /// appointment.
        /// </summary>
        private void imgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            grdConsultationList.Visibility = Visibility.Collapsed;
        }




    }
}
