/*
 * Base for view models. It raises PropertyChanged, checks in debug builds that a property name
 * exists, re-announces every public property on Refresh, and lets derived classes clean up through
 * OnDispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace MVVM
{
    public abstract class Base_VM : INotifyPropertyChanged, IDisposable
    {
        protected Base_VM()
        {

        }

        public virtual string DisplayName { get; protected set; }

        /// <summary>
        /// Because of [Conditional("DEBUG")], calls to this method are removed from builds without
        /// DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // It throws only if a derived class overrides ThrowOnInvalidPropertyName to return
                // true, because the property defaults to false.
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The delegate is copied first, so a handler removed on another thread after the check
            // cannot leave a null to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// The property list comes from inObject's type but the events are raised on this object.
        /// Refresh passes this, so every public property of the view model, including inherited
        /// ones, is announced.
        /// </summary>
        protected virtual void NotifyPropertyChangedAll(object inObject)
        {
            foreach (var x in inObject.GetType().GetProperties())
                NotifyPropertyChanged(x.Name);
        }

        protected void RaisePropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public virtual void Refresh()
        {
            NotifyPropertyChangedAll(this);
        }

        #region IDisposable Members
        /// <summary>
        /// Dispose only forwards to OnDispose, and there is no finalizer, so cleanup runs only when
        /// a caller disposes explicitly.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
        #endregion

    }
}
