// Stands in for the host framework's view classes (see README): Aurora.View,
// AuroraDeviceCommon.Views and AuroraUIComponent.Chart, as far as the module's panels call them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Aurora;
using Aurora.Api;

namespace Aurora.View
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public DelegateCommand(Action<object> execute)
        {
            this._execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this._execute(parameter);
        }
    }
}

namespace AuroraDeviceCommon.Views
{
    /// <summary>
    /// A device panel's view model; the host calls VisibleChanged with the panel's visibility.
    /// </summary>
    public class BaseDeviceViewModel : INotifyPropertyChanged
    {
        protected Device _Device;

        public event PropertyChangedEventHandler PropertyChanged;

        public BaseDeviceViewModel(IAuroraEnvironment aurora, Device device)
        {
            this._Device = device;
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected virtual void VisibleChanged(object obj)
        {
        }
    }
}

namespace AuroraUIComponent.Chart
{
    /// <summary>
    /// A plain stand-in for the host's line chart: it draws nothing and keeps the points it is given.
    /// </summary>
    public class UCLineChartViewModel
    {
        public List<double> Points { get; } = new List<double>();

        public UCLineChartViewModel(IAuroraEnvironment aurora)
        {
        }

        public void SetChart(string title, string unit, int size, int option = 0)
        {
        }

        public void SetChartLine(string name, int size)
        {
        }

        public void SetChartLineRange(bool isFixed, int step, int minimum, int maximum)
        {
        }

        public void InitChart()
        {
            this.Points.Clear();
        }

        public void AddPoint(double value)
        {
            this.Points.Add(value);
        }
    }
}
