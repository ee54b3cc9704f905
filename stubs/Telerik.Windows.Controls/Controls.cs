// Stand-in for Telerik UI for WPF, which is not served here: the busy indicator, the schedule view,
// the time picker and the arc shape that Cadélio's windows use, with the members they call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Controls.ScheduleView;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows a running bar while IsBusy is set.
    /// </summary>
    public class RadBusyIndicator : ProgressBar
    {
        /// <summary>
        /// Setting IsBusy here only switches this bar between indeterminate and idle, and the
        /// control has no content, unlike Telerik's RadBusyIndicator, which is a content control
        /// that shows its busy overlay over the content it wraps.
        /// </summary>
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator),
            new PropertyMetadata(false, (d, e) => ((RadBusyIndicator)d).IsIndeterminate = (bool)e.NewValue));

        public RadBusyIndicator()
        {
            Height = 10;
            VerticalAlignment = VerticalAlignment.Center;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }

    /// <summary>
    /// A time typed as hours and minutes.
    /// </summary>
    public class RadTimePicker : TextBox
    {
        public DateTime? SelectedValue
        {
            get { return DateTime.TryParse(Text, out DateTime time) ? time : (DateTime?)null; }
            set { Text = value.HasValue ? value.Value.ToString("HH:mm") : ""; }
        }

        public TimeSpan? SelectedTime
        {
            // Here SelectedTime can only be read, as the time of day parsed from the text, whereas
            // Telerik's RadTimePicker also lets SelectedTime be set.
            get { return SelectedValue?.TimeOfDay; }
        }
    }

    /// <summary>
    /// This definition has no members, and adding it to ViewDefinitions changes nothing here, since
    /// the view always shows the single day of VisibleRange, whereas in Telerik the view
    /// definitions choose the views the schedule shows.
    /// </summary>
    public class DayViewDefinition
    {
    }

    public class AppointmentCreatingEventArgs : CancelEventArgs
    {
        public AppointmentCreatingEventArgs(Appointment appointment)
        {
            Appointment = appointment;
        }

        public Appointment Appointment { get; }
    }

    public class AppointmentEditingEventArgs : AppointmentCreatingEventArgs
    {
        public AppointmentEditingEventArgs(Appointment appointment) : base(appointment)
        {
        }
    }

    public class ShowDialogEventArgs : CancelEventArgs
    {
    }

    /// <summary>
    /// The day of VisibleRange in quarter-hour slots, with the appointments of that day among them.
    /// Selecting an appointment raises AppointmentSelectionChanged; a double click on a slot raises
    /// AppointmentCreating at its time, on an appointment AppointmentEditing; ShowDialog follows where they are not cancelled.
    /// </summary>
    public class RadScheduleView : ListBox
    {
        private IEnumerable appointmentsSource;

        public RadScheduleView()
        {
            VisibleRange = new DateSpan(DateTime.Today, DateTime.Today.AddDays(1));
            ItemStringFormat = "{0:HH:mm}";
            Fill();
        }

        public event EventHandler<AppointmentCreatingEventArgs> AppointmentCreating;
        public event EventHandler<AppointmentEditingEventArgs> AppointmentEditing;
        public event EventHandler<ShowDialogEventArgs> ShowDialog;
        public event SelectionChangedEventHandler AppointmentSelectionChanged;

        public List<DayViewDefinition> ViewDefinitions { get; } = new List<DayViewDefinition>();

        public DateSpan VisibleRange { get; }

        public IEnumerable AppointmentsSource
        {
            get { return appointmentsSource; }
            set
            {
                appointmentsSource = value;
                Fill();
            }
        }

        public Appointment SelectedAppointment
        {
            get { return SelectedItem as Appointment; }
            set { SelectedItem = value; }
        }

        private void Fill()
        {
            var slots = Enumerable.Range(0, 96).Select(i => (object)VisibleRange.Start.AddMinutes(15 * i));
            var appointments = (appointmentsSource ?? new object[0]).OfType<Appointment>().Where(ro => ro.Start >= VisibleRange.Start && ro.Start < VisibleRange.End);
            ItemsSource = slots.Concat(appointments).OrderBy(ro => ro is Appointment app ? app.Start : (DateTime)ro).ToList();
        }

        /// <summary>
        /// Here toTop is ignored: the quarter-hour slot at or before the time is only brought into
        /// view wherever it lands, whereas Telerik can scroll the ruler so that the time sits at
        /// the top.
        /// </summary>
        public void ScrollTimeRuler(TimeSpan time, bool toTop)
        {
            ScrollIntoView(VisibleRange.Start.AddMinutes(Math.Floor(time.TotalMinutes / 15) * 15));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            AppointmentSelectionChanged?.Invoke(this, e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            CancelEventArgs args;
            if (SelectedItem is DateTime slot)
            {
                var creating = new AppointmentCreatingEventArgs(new Appointment() { Start = slot, End = slot.AddMinutes(15) });
                AppointmentCreating?.Invoke(this, creating);
                args = creating;
            }
            else if (SelectedAppointment != null)
            {
                var editing = new AppointmentEditingEventArgs(SelectedAppointment);
                AppointmentEditing?.Invoke(this, editing);
                args = editing;
            }
            else
            {
                return;
            }
            if (!args.Cancel)
            {
                ShowDialog?.Invoke(this, new ShowDialogEventArgs());
            }
        }
    }
}

namespace Telerik.Windows.Controls.ScheduleView
{
    public class DateSpan
    {
        public DateSpan(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }
        public DateTime End { get; }
    }

    /// <summary>
    /// An appointment of the schedule view.
    /// </summary>
    public class Appointment
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }

        public override string ToString()
        {
            return Start.ToString("HH:mm") + " - " + End.ToString("HH:mm") + "  " + Subject;
        }
    }
}

namespace Telerik.Windows.Shapes
{
    /// <summary>
    /// The arc of the ellipse that fills the shape, clockwise from StartAngle to EndAngle (degrees, 0 at the top).
    /// </summary>
    public class Arc : System.Windows.Shapes.Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var radius = new Size(Math.Max(0, (ActualWidth - StrokeThickness) / 2), Math.Max(0, (ActualHeight - StrokeThickness) / 2));
                var center = new Point(ActualWidth / 2, ActualHeight / 2);
                double sweep = EndAngle - StartAngle;
                if (Math.Abs(sweep) >= 360)
                {
                    return new EllipseGeometry(center, radius.Width, radius.Height);
                }
                Func<double, Point> at = angle => new Point(center.X + radius.Width * Math.Sin(angle * Math.PI / 180), center.Y - radius.Height * Math.Cos(angle * Math.PI / 180));
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(at(StartAngle), false, false);
                    context.ArcTo(at(EndAngle), radius, 0, Math.Abs(sweep) > 180, sweep > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise, true, false);
                }
                return geometry;
            }
        }
    }
}
