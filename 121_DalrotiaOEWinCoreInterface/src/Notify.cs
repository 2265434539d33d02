/*
 * Provides change tracking for property setters. A setter routes writes through SetValue, which
 * ignores writes that leave the value unchanged. On a real change it bumps a revision counter and
 * can raise an event for HTML UI bindings. The attribute is only a marker with no logic of its
 * own.
 */
using System;
using System.ComponentModel;

namespace Dalrotia.OE.WinCore.Interface
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NoNotifyPropertyChanged : Attribute
    {
    }

    public class PropertyChangedNotifier
    {
        public event PropertyChangedEventHandler HtmlUiPropertyChanged;

        /// <summary>
        /// Goes up by one on every write that changes a value, so a subclass can compare revisions
        /// to see whether anything changed.
        /// </summary>
        protected int Revision { get; private set; }

        public void SetValue<T>(ref T field, T value, string propertyName, bool isHtmlUiProperty = false)
        {
            // An equal value returns early, with no revision bump and no event.
            if (ExtendedEqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            Revision++;
            field = value;

            if (isHtmlUiProperty)
            {
                FireHtmlUiPropertyChanged(propertyName);
            }
        }

        public void FireHtmlUiPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber that detaches after the null
            // check cannot cause a null call.
            var updatePropertyChanged = HtmlUiPropertyChanged;
            if (updatePropertyChanged != null)
            {
                updatePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
