/*
 * A results control whose DataContext comes from Unity injection, and which on each resize pushes
 * its button panel left with a right margin whenever the size control plus a 60-unit gap would
 * reach past half the free width.
 */
#region using directives

using Dalrotia.SystemSpeedup.UI.Common;
using System;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for AdvancedCleanerResults.xaml
    /// </summary>
    public partial class AdvancedCleanerResults : UserControl, IHasDataContext
    {
        #region Constructor

        /// <summary>
        /// Unity calls this setter on injection; there is no getter, and the container is only
        /// passed to SetDataContext.
        /// </summary>
        [Dependency]
        public IUnityContainer Container
        {
            set { this.SetDataContext(value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AdvancedCleanerResults()
        {
            InitializeComponent();
        }
        #endregion

        private void OnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            try
            {
                // Example: width 1000, margins 20 and 20, and a 200-wide button panel give 380; a
                // 350-wide size control needs 410, so the panel gets a right margin of 30.
                double halfScreen = (ActualWidth - Margin.Left - Margin.Right - pnlButtons.ActualWidth) / 2.0;

                if ((sizeControl.ActualWidth + 60) > halfScreen)
                {
                    pnlButtons.Margin = new Thickness(0, 0, (sizeControl.ActualWidth + 60) - halfScreen, 0);
                }
                else
                {
                    pnlButtons.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            catch (Exception )
            {
                // not essential -- in this case button labels might overlay on size summary label
            }
        }

    }
}
