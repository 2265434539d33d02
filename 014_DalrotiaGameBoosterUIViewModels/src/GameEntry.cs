/*
 * Wraps a `Game` for list binding. It adds a `BoostClicked` flag that raises `PropertyChanged`
 * only when the value actually changes, and a `SupportedForRamDisk` flag that raises no
 * notification.
 */
using Dalrotia.GameBooster.Core.Contracts;
using System;
using System.ComponentModel;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class GameEntry : INotifyPropertyChanged
    {
        public Game Game { get; private set; }

        private bool _boostClicked;
        public bool BoostClicked
        {
            get
            {
                return _boostClicked;
            }
            set
            {
                // Assigning the current value returns early, so no redundant change event is
                // raised.
                if (_boostClicked == value)
                    return;

                _boostClicked = value;
                Update("BoostClicked");
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(String prop)
        {
            // With no subscribers the event is null and nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public bool SupportedForRamDisk { get; set; }

        public GameEntry(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// The parameterless constructor creates a new `Game`, so `Game` is non-null unless a
        /// caller passes null to the other constructor.
        /// </summary>
        public GameEntry()
        {
            Game = new Game();
        }
    }
}
