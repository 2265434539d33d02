/*
 * Bindable data for one benefit entry: a title, a subtitle, a value and a series of points over
 * time, plus a title and command for the case with no data. Each setter of the notifying
 * properties stores the value and raises PropertyChanged with the property's name, even when the
 * value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.OneClickFix
{
    public class BenefitsItem : INotifyPropertyChanged
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private string _subtitle;

        public string Subtitle
        {
            get { return _subtitle; }
            set
            {
                _subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }

        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Each point pairs a long amount with its time. Only assigning a new list raises a notice;
        /// adding to or removing from the current list does not.
        /// </summary>
        private List<Tuple<long, DateTime>> _points;

        public List<Tuple<long, DateTime>> Points
        {
            get { return _points; }
            set
            {
                _points = value;
                OnPropertyChanged(nameof(Points));
            }
        }

        private string _noDataTitle;

        public string NoDataTitle
        {
            get => _noDataTitle;
            set
            {
                _noDataTitle = value;
                OnPropertyChanged(nameof(NoDataTitle));
            }
        }

        private ICommand _noDataCommand;

        public ICommand NoDataCommand
        {
            get => _noDataCommand;
            set
            {
                _noDataCommand = value;
                OnPropertyChanged(nameof(NoDataCommand));
            }
        }

        /// <summary>
        /// These four are plain auto-properties with no change notice, so a bound view only sees
        /// the values they hold when it reads them.
        /// </summary>
        public int BenefitType { get; set; }

        public string LineColor { get; set; }

        public string Margin { get; set; }

        public string PointInfoFormat { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
