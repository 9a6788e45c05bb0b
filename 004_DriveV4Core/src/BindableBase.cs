/*
 * Base for bindable objects: SetProperty stores a changed value and raises PropertyChanging and
 * then PropertyChanged, each sent through UiDispatcher.Invoke.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DriveV4.Core
{
    public abstract class BindableBase : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public event PropertyChangingEventHandler? PropertyChanging;

        protected virtual bool SetProperty<T>(
            ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            // An equal value returns false and raises no events.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            // The outer null check skips dispatching when no one listens; the ?. inside checks
            // again because handlers may be removed before the dispatched delegate runs.
            if (PropertyChanging is not null)
            {
                UiDispatcher.Invoke(_ =>
                {
                    PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
                });
            }

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            if (PropertyChanged is not null)
            {
                UiDispatcher.Invoke(_ =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
            }
        }
    }
}
