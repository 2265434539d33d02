// Replacement for the Prism 4 library (Microsoft.Practices.Prism): base of bindable objects.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.Practices.Prism.ViewModel
{
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames) RaisePropertyChanged(name);
        }

        /// <summary>Raises for the property named by an expression such as () => Name.</summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // A null expression gives ArgumentException here, while Prism throws
            // ArgumentNullException, and a static property is not rejected.
            var member = propertyExpression?.Body as MemberExpression;
            var property = member?.Member as PropertyInfo;
            if (property == null) throw new ArgumentException("The expression is not a property access.", nameof(propertyExpression));
            RaisePropertyChanged(property.Name);
        }
    }
}
