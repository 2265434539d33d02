/*
 * Holds the editable state of a schedule form for data binding: a type index, a frequency, a never
 * flag, a time and one flag per weekday. Each setter stores its value and passes the property name
 * to Update. The only coupling between properties is that setting SelectedFrequency also sets
 * Weekly. The Cancel and Save commands only write debug trace lines.
 */
using System;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using System.Diagnostics;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SchedulerViewModel : ViewModel
    {
        /// <summary>
        /// Starts at 1 while _weekly starts false, and Weekly is brought in line only when the
        /// SelectedFrequency setter runs.
        /// </summary>
        private int _selectedFrequency = 1;
        private bool _never = true;
        /// <summary>
        /// Captured once, in local time, when the view model is constructed.
        /// </summary>
        private DateTime _schedulerTime = DateTime.Now;
        private int _typeIndex;
        private bool _weekly;
        /// <summary>
        /// The weekday flags are independent: nothing here requires at least one to be set or ties
        /// them to Weekly.
        /// </summary>
        private bool _monday;
        private bool _tuesday;
        private bool _wednesday;
        private bool _thursday;
        private bool _friday;
        private bool _saturday;
        private bool _sunday;

        public dynamic Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
        }

        #region Binding properties

        /// <summary>
        /// The index for Scheduler type
        /// </summary>
        public int TypeIndex
        {
            get { return _typeIndex; }
            set
            {
                _typeIndex = value;
                Update("TypeIndex");
            }
        }

        public int SelectedFrequency
        {
            get { return _selectedFrequency; }
            set
            {
                _selectedFrequency = value;
                Update("SelectedFrequency");
                // Weekly is true exactly for frequency 1, so setting 1 gives true while 0 or 2
                // gives false. Weekly is reported after SelectedFrequency itself, and the value is
                // not range-checked.
                if(value == 1) Weekly = true;
                else Weekly = false;
            }
        }

        public bool Never
        {
            get { return _never; }
            set
            {
                _never = value;
                Update("Never");
            }
        }

        public bool Weekly
        {
            get { return _weekly; }
            set
            {
                _weekly = value;
                Update("Weekly");
            }
        }

        public DateTime SchedulerTime
        {
            get { return _schedulerTime; }
            set
            {
                _schedulerTime = value;
                Update("SchedulerTime");
            }
        }


        public bool Monday
        {
            get { return _monday; }
            set
            {
                _monday = value;
                Update("Monday");
            }
        }

        public bool Tuesday
        {
            get { return _tuesday; }
            set
            {
                _tuesday = value;
                Update("Tuesday");
            }
        }

        public bool Wednesday
        {
            get { return _wednesday; }
            set
            {
                _wednesday = value;
                Update("Wednesday");
            }
        }

        public bool Thursday
        {
            get { return _thursday; }
            set
            {
                _thursday = value;
                Update("Thursday");
            }
        }

        public bool Friday
        {
            get { return _friday; }
            set
            {
                _friday = value;
                Update("Friday");
            }
        }

        public bool Saturday
        {
            get { return _saturday; }
            set
            {
                _saturday = value;
                Update("Saturday");
            }
        }

        public bool Sunday
        {
            get { return _sunday; }
            set
            {
                _sunday = value;
                Update("Sunday");
            }
        }

        #endregion
        #region Binding commands

        /// <summary>
        /// Each access calls GetCommand with the fixed key "CancelScheduler".
        /// </summary>
        public ICommand Cancel
        {
            // Debug.WriteLine is conditional on the DEBUG symbol, so in builds without it the
            // action does nothing.
            get { return GetCommand("CancelScheduler", () => Debug.WriteLine("SchedulerViewModel.Cancel_clicked")); }
        }

        public ICommand Save
        {
            // Like Cancel, this only writes a trace line, and no schedule property is read.
            get { return GetCommand("SaveScheduler", () => Debug.WriteLine("SchedulerViewModel.Save_clicked")); }
        }

        #endregion
    }
}
