/*
 * Declares a drive list control whose look is set through dependency properties. ColumnOneContent
 * selects Checkboxes, Progress, Checkmarks or None for the first column, and ColumnTwoContent
 * selects LastDefragmentation or Fragmentation for the second. The read-only Show* properties turn
 * those two enum values into booleans. Titles, the second column's width, the Items source and the
 * checked state are stored as dependency properties too, each with its own default.
 */
using System;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;

namespace Dalrotia.SystemSpeedup.UI.Views.Pages.Tools
{
    /// <summary>
    /// Chooses what the first column holds; None makes ShowCheckboxes, ShowProgress and
    /// ShowCheckmarks all false.
    /// </summary>
    public enum DefragmenterDrivesListColumnOneContent
    {
        Checkboxes,
        Progress,
        Checkmarks,
        None,
    }

    /// <summary>
    /// Chooses the second column's content; only Fragmentation turns ShowFragmentation on.
    /// </summary>
    public enum DefragmenterDrivesListColumnTwoContent
    {
        LastDefragmentation,
        Fragmentation,
    }

    public partial class DefragmenterDrivesList
    {
        /// <summary>
        /// All nine registrations in this class name the same ChangedProperty callback; the string
        /// properties default to empty rather than null.
        /// </summary>
        public static readonly DependencyProperty ObjectNameProperty =
            DependencyProperty.Register(nameof(ObjectName), typeof(string), typeof(DefragmenterDrivesList),
                new PropertyMetadata("", ChangedProperty));

        /// <summary>
        /// Second column width as an int, 200 until set.
        /// </summary>
        public static readonly DependencyProperty ColumnTwoWidthProperty =
            DependencyProperty.Register(nameof(ColumnTwoWidth), typeof(int), typeof(DefragmenterDrivesList),
                new PropertyMetadata(200, ChangedProperty));

        public static readonly DependencyProperty ColumnTwoTitleProperty =
            DependencyProperty.Register(nameof(ColumnTwoTitle), typeof(string), typeof(DefragmenterDrivesList),
                new PropertyMetadata("", ChangedProperty));

        /// <summary>
        /// Typed as object, so any collection or value is accepted and the getter returns it
        /// uncast; null by default.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(nameof(Items), typeof(object), typeof(DefragmenterDrivesList),
                new PropertyMetadata(null, ChangedProperty));

        public static readonly DependencyProperty ShowColumnOneTitleProperty =
            DependencyProperty.Register(nameof(ShowColumnOneTitle), typeof(bool), typeof(DefragmenterDrivesList),
                new PropertyMetadata(true, ChangedProperty));

        public static readonly DependencyProperty ColumnOneTitleProperty =
            DependencyProperty.Register(nameof(ColumnOneTitle), typeof(string), typeof(DefragmenterDrivesList),
                new PropertyMetadata("", ChangedProperty));

        /// <summary>
        /// The only property here that binds two-way by default, so a binding on ColumnOneChecked
        /// writes changes back to its source without asking for TwoWay mode.
        /// </summary>
        public static readonly DependencyProperty ColumnOneCheckedProperty =
            DependencyProperty.Register(nameof(ColumnOneChecked), typeof(bool), typeof(DefragmenterDrivesList),
                new FrameworkPropertyMetadata(default(bool), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    ChangedProperty));

        /// <summary>
        /// Defaults to Checkboxes, so ShowCheckboxes is true for a list that never sets it.
        /// </summary>
        public static readonly DependencyProperty ColumnOneContentProperty =
            DependencyProperty.Register(nameof(ColumnOneContent), typeof(DefragmenterDrivesListColumnOneContent),
                typeof(DefragmenterDrivesList),
                new PropertyMetadata(DefragmenterDrivesListColumnOneContent.Checkboxes, ChangedProperty));

        /// <summary>
        /// Defaults to LastDefragmentation, which leaves ShowFragmentation false until
        /// Fragmentation is set.
        /// </summary>
        public static readonly DependencyProperty ColumnTwoContentProperty =
            DependencyProperty.Register(nameof(ColumnTwoContent), typeof(DefragmenterDrivesListColumnTwoContent),
                typeof(DefragmenterDrivesList),
                new PropertyMetadata(DefragmenterDrivesListColumnTwoContent.LastDefragmentation, ChangedProperty));

        public DefragmenterDrivesList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recomputed from ColumnOneContent on every read; for example, setting ColumnOneContent to
        /// Progress makes ShowProgress true and ShowCheckboxes and ShowCheckmarks false.
        /// </summary>
        public bool ShowCheckboxes =>
            ColumnOneContent  == DefragmenterDrivesListColumnOneContent.Checkboxes;

        public bool ShowFragmentation =>
            ColumnTwoContent  == DefragmenterDrivesListColumnTwoContent.Fragmentation;

        public bool ShowProgress =>
            ColumnOneContent  == DefragmenterDrivesListColumnOneContent.Progress;

        public bool ShowCheckmarks =>
            ColumnOneContent == DefragmenterDrivesListColumnOneContent.Checkmarks;

        public string ObjectName
        {
            get => (string) GetValue(ObjectNameProperty);
            set => SetValue(ObjectNameProperty, value);
        }

        public int ColumnTwoWidth
        {
            get => (int) GetValue(ColumnTwoWidthProperty);
            set => SetValue(ColumnTwoWidthProperty, value);
        }

        public string ColumnTwoTitle
        {
            get => (string) GetValue(ColumnTwoTitleProperty);
            set => SetValue(ColumnTwoTitleProperty, value);
        }

        public object Items
        {
            get => GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public bool ShowColumnOneTitle
        {
            get => (bool) GetValue(ShowColumnOneTitleProperty);
            set => SetValue(ShowColumnOneTitleProperty, value);
        }

        public string ColumnOneTitle
        {
            get => (string) GetValue(ColumnOneTitleProperty);
            set => SetValue(ColumnOneTitleProperty, value);
        }

        public bool ColumnOneChecked
        {
            get => (bool) GetValue(ColumnOneCheckedProperty);
            set => SetValue(ColumnOneCheckedProperty, value);
        }

        public DefragmenterDrivesListColumnOneContent ColumnOneContent
        {
            get => (DefragmenterDrivesListColumnOneContent) GetValue(ColumnOneContentProperty);
            set => SetValue(ColumnOneContentProperty, value);
        }

        public DefragmenterDrivesListColumnTwoContent ColumnTwoContent
        {
            get => (DefragmenterDrivesListColumnTwoContent) GetValue(ColumnTwoContentProperty);
            set => SetValue(ColumnTwoContentProperty, value);
        }

        /// <summary>
        /// Static change callback passed to all nine registrations; WPF calls it with the control
        /// and the old and new values whenever one of those properties changes.
        /// </summary>
        public static void ChangedProperty(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
