/*
 * Base for bindable objects: NotifyPropertyChanged raises PropertyChanged with the given property
 * name and does nothing when nobody subscribes.
 */
using System.ComponentModel;

namespace ZenteVel.GUI
{
    public class ViewBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
