/*
 * Animates a background of character particles: the constructor makes one item per character,
 * Loaded starts a background loop that about every 40 ms has the UI thread move each item, and
 * Unloaded signals that loop to stop. Size changes pass half the control's size to static fields
 * shared by all items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Dalrotia.PrivacyPal.UI.Views.Pages.DigitalTraces.UserControls
{
    public partial class ParticleBackground : UserControl
    {
        private List<char> _chars = new List<char>()
        {
            '\ue001', '\ue002', '\ue007', '\ue012', '\ue013', '\ue014','\ue015', '\ue016', '\ue017'
        };

        private System.Threading.Tasks.Task _animationTask = null;
        /// <summary>
        /// Starts unsignaled so the loop keeps running after Loaded until Unloaded sets it.
        /// </summary>
        private System.Threading.ManualResetEvent _ev = new System.Threading.ManualResetEvent(false);

        private ObservableCollection<BackroundAnimationItem> _items = new ObservableCollection<BackroundAnimationItem>();

        public ParticleBackground()
        {
            InitializeComponent();

            this.SizeChanged += ParticleBackground_SizeChanged;

            this.Loaded += ParticleBackground_Loaded;
            this.Unloaded += ParticleBackground_Unloaded;

            // Lets the XAML bind to Items on this control.
            this.DataContext = this;

            // Gets the same collection reference, so the items added below are seen there too.
            BackroundAnimationItem.AllItems = Items;
            foreach (var item in _chars)
            {
                BackroundAnimationItem i = new BackroundAnimationItem
                {
                    Icon = item.ToString()
                };

                _items.Add(i);
            }
        }

        void ParticleBackground_Unloaded(object sender, RoutedEventArgs e)
        {
            _ev.Set();
        }

        void ParticleBackground_Loaded(object sender, RoutedEventArgs e)
        {
            _animationTask = Task.Factory.StartNew(() =>
            {
                // A 40 ms timeout returns false and acts as the frame delay, while a set event
                // returns true and ends the loop.
                while (!_ev.WaitOne(40))
                {
                    foreach(var item in _items)
                    {
                        // Invoke waits until the UI thread has run Move, so items move one at a
                        // time.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            item.Move();
                        }), new object[0]);
                    }
                }

                // Resetting lets a later Loaded start a new loop instead of exiting at once.
                _ev.Reset();
            });
        }

        void ParticleBackground_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, an 800 by 600 control gives 400 and 300.
            BackroundAnimationItem.AreaRadiusX = e.NewSize.Width / 2;
            BackroundAnimationItem.AreaRadiusY = e.NewSize.Height / 2;
        }

        public ObservableCollection<BackroundAnimationItem> Items
        {
            get { return _items; }
        }
    }
}
