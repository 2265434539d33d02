using System.ComponentModel;
using System.Windows;
using System.Reflection;
using System.Windows.Input;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// ListItem - the class used for every row in a ListView
    /// </summary>
    public class ListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// IsHeadline
        /// </summary>
        public bool IsHeadline { get; set; }
        
        /// <summary>
        /// IsItem
        /// </summary>
        public bool IsItem { get; set; }
        
        /// <summary>
        /// IsSelected
        /// </summary>
        public bool IsSelected { get; set; }

        private bool _hasIcon;

        /// <summary>
        /// HasIcon
        /// </summary>
        public bool HasIcon 
        {
            get 
            { 
                return _hasIcon; 
            }
            set 
            { 
                _hasIcon = value; 
                // The offset is 54 with an icon and 30 without.
                HeadlineMargin = _hasIcon? new Thickness( -54, 0, 0, 0 ) : new Thickness( -30, 0, 0, 0 ); 
            }
        }

        /// <summary>
        /// Caption
        /// </summary>
        public string Caption { get; set; }
        
        /// <summary>
        /// Size
        /// </summary>
        public long Size { get; set; }
        
        /// <summary>
        /// Null means "never set". The getter reports it as false, but both setters treat it as
        /// different from false and from true.
        /// </summary>
        private bool? _checked = null;

        /// <summary>
        /// Checked
        /// </summary>
        public bool Checked
        {
            get
            {
                return _checked == true;
            }
            set
            {
                // Compares the nullable field with a plain bool, so while the field is still null,
                // even a first assignment of false counts as a change and raises both
                // notifications.
                if ( _checked != value )
                {
                    _checked = value;

                    // OnChecked is static, so the same handlers receive the change from every
                    // ListItem instance. They run before PropertyChanged fires.
                    if ( OnChecked != null )
                    {
                        OnChecked( this );
                    }

                    if ( PropertyChanged != null )
                    {
                        PropertyChanged( this, new PropertyChangedEventArgs( "Checked" ) );
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value for Checked
        /// </summary>
        /// <param name="value"></param>
        public void Check_NoDBUpdate( bool value )
        {
            // Same null-versus-false rule as the Checked setter, but the static OnChecked handlers
            // are never raised here.
            if ( _checked != value )
            {
                _checked = value;

                // Only checking the item fills Selected up to All, so SelectedEqualsAll becomes
                // true. Unchecking leaves Selected as it was.
                if ( _checked == true && Selected != All )
                {
                    Selected = All;
                    // Selected and All are plain auto-properties that raise nothing themselves, so
                    // bindings on them and on the derived SelectedEqualsAll must be refreshed by
                    // hand.
                    Update( "Selected" );
                    Update( "SelectedEqualsAll" );
                }

                if ( PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "Checked" ) );
                }
            }           
        }

        /// <summary>
        /// Forces a binding refresh
        /// </summary>
        /// <param name="propertyName"></param>
	    public void Update( string propertyName )
	    {
            if ( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }	    
	    }

        /// <summary>
        /// Forces a binding refresh
        /// </summary>
        public void Update()
        {
            // Raises one notification per public property, including Checked and the commands,
            // without changing any value.
            foreach ( PropertyInfo p in this.GetType().GetProperties() )
            {
                if ( PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( p.Name ) );
                }
            }
        }

        /// <summary>
        /// CheckCommand
        /// </summary>
	    public ICommand CheckCommand { set; get; }

        /// <summary>
        /// Details
        /// </summary>
        public string Details { set; get; }

        /// <summary>
        /// EditCommand
        /// </summary>
        public ICommand EditCommand { get; set; }

        /// <summary>
        /// Selected
        /// </summary>
        public long Selected { get; set; }
        
        /// <summary>
        /// All
        /// </summary>
        public long All { get; set; }

        /// <summary>
        /// SelectedEqualsAll
        /// </summary>
        public bool SelectedEqualsAll
        {
            get 
            { 
                // True when both counts are zero.
                return Selected == All; 
            }
        }

        /// <summary>
        /// HeadlineMargin
        /// </summary>
        public Thickness HeadlineMargin { get; set; }

        /// <summary>
        /// IconGlyph
        /// </summary>
        public string IconGlyph { get; set; }
        
        /// <summary>
        /// IconCommand
        /// </summary>
        public ICommand IconCommand { get; set; }
        
        /// <summary>
        /// IconHint
        /// </summary>
        public string IconHint { get; set; }
        
        /// <summary>
        /// IconColor
        /// </summary>
        public string IconColor { get; set; }
        
        /// <summary>
        /// DefaultChecked
        /// </summary>
        public bool DefaultChecked { get; set; }

        /// <summary>
        /// CheckedWarning
        /// </summary>
        public string CheckedWarning { get; set; }

        /// <summary>
        /// The event triggered when the item is checked / unchecked
        /// </summary>
        public static event ListItemCheckedHandler OnChecked;

        /// <summary>
        /// The event triggered when a property of this instance changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    

        /// <summary>
        /// Constructor
        /// </summary>
        public ListItem()
        {            
            IconColor = "#FFFFFFFF";
            // Matches the margin that HasIcon = false would set.
            HeadlineMargin = new Thickness( -30, 0, 0, 0 );
            DefaultChecked = true;
        }
    }
}
